/*
 * Applies stored received-message rules to incoming requests. ProcessMoveToSectionRules picks a
 * section for a new ticket. ProcessRules runs on a ticket's starting act and can resolve the
 * ticket, send a rule-defined email and remove the ticket. In both, fragments match
 * case-insensitively as substrings, an empty fragment matches anything, and only the first
 * matching rule is applied. Actions run as the system person with rights ignored; send and remove
 * failures are logged instead of thrown.
 */
using static Mimerex.API.Common.Email;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Model.ReceivedMessageRule;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Resources;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;

namespace Mimerex.API.SD.Service;

internal class ReceivedMessageRuleService(IReceivedMessageRuleRepository receivedMessageRuleRepository,
    ITicketRepository ticketRepository,
    IActRepository actRepository,
    IPersonRepository personRepository,
    IResolveTicketService resolveTicketService,
    IRemoveTicketService removeTicketService,
    ISectionService sectionService,
    IMailQueueService mailQueueService,
    IActService actService,
    ITenantLogService tenantLogService) : ServiceBase, IReceivedMessageRuleService
{
    /// <summary>
    /// Maximum subject length for rule emails; longer subjects are cut to this many characters.
    /// </summary>
    private const int MessageLengthLimit = 150;

    /// <summary>
    /// Keys the rules 0, 1, 2 and so on, in the order the repository returns them.
    /// </summary>
    private RulesConfigurationSection GetRules()
    {
        RulesConfigurationSection result = new();

        var rules = receivedMessageRuleRepository.GetAllOrdered();

        int i = 0;
        foreach (var rule in rules)
            result.Rules.Add(i++, rule);

        return result;
    }

    public void ProcessMoveToSectionRules(NewTicketModel newTicketModel)
    {
        Log.Trace("");

        var ticket = newTicketModel.Ticket;
        var initalActModel = newTicketModel.InitialActModel;
        var description = newTicketModel.Description;

        var rules = GetRules().Rules;

        // The first rule with ChangeSection set that passes every fragment check sets the section
        // and ends the method; later rules are not examined.
        foreach (RuleSection RuleSection in rules)
        {
            if (!RuleSection.ChangeSection) continue;
            // Example: the fragment "invoice" matches the subject "Re: INVOICE 42" because both
            // sides are lower-cased.
            if ((RuleSection.SubjectFragment.Length > 0 && !ticket.sHdTicket.ToLower().Contains(RuleSection.SubjectFragment.ToLower()))) continue;
            if (RuleSection.BodyFragment.Length > 0 && !description.Plaintext.ToLower().Contains(RuleSection.BodyFragment.ToLower())) continue;
            // When the sender is blank the From fragment is not checked, so the rule can still
            // match.
            if (RuleSection.FromFragment.Length > 0 && !string.IsNullOrWhiteSpace(newTicketModel.IncommingMessageSender) && !newTicketModel.IncommingMessageSender.ToLower().Contains(RuleSection.FromFragment.ToLower())) continue;
            // The To fragment matches if it appears in either the To or the Cc list of the initial
            // act.
            if (RuleSection.ToFragment.Length > 0 &&
                !((initalActModel.ActTo ?? string.Empty).ToLower().Contains(RuleSection.ToFragment.ToLower())
                    || (initalActModel.ActCc ?? string.Empty).ToLower().Contains(RuleSection.ToFragment.ToLower()))) continue;

            Log.Info("Applying rule " + RuleSection.Name + ": Section changed to " + RuleSection.ChangeSectionFullName);
            // This relies on ChangeSectionId having a value whenever ChangeSection is set.
            ticket.liHdTicketHdSectionId = RuleSection.ChangeSectionId!.Value;
            return;
        }
    }

    public void ProcessRules(tHdTicket ticket, tAct? act = null)
    {
        if (ticket == null)
            throw new ArgumentException(Localization.TicketDoesNotExist, nameof(ticket));

        // Rules only apply to the starting act: with no act given it is loaded, and any other act
        // returns without action.
        if (act == null)
            act = actRepository.GetById(ticket.liHdTicketStartingActId!.Value);
        else if (act.iActId != ticket.liHdTicketStartingActId!.Value)
            return;

        Log.Info("Processing rules on ticket: {TicketId}", ticket.iHdTicketId);

        var rules = GetRules().Rules;

        foreach (RuleSection ruleSection in rules)
        {
            // Rules with none of these actions, such as move-only rules, are skipped here.
            if (!ruleSection.CloseHdTicket && !ruleSection.SendMessage && !ruleSection.RemoveHdTicket)
                continue;

            if (ruleSection.SubjectFragment.Length > 0 && !act.sAct.ToLower().Contains(ruleSection.SubjectFragment.ToLower()))
                continue;

            if (ruleSection.BodyFragment.Length > 0 && !act.mActNotice.ToLower().Contains(ruleSection.BodyFragment.ToLower()))
                continue;

            // From matches either the sender's display name or the sender's email address.
            if (ruleSection.FromFragment.Length > 0 &&
                    !act.sActFrom.ToLower().Contains(ruleSection.FromFragment.ToLower()) &&
                    !act.sActFromEmail.ToLower().Contains(ruleSection.FromFragment.ToLower()))
                continue;

            // To matches the To names, the To email addresses or the Cc list.
            if (ruleSection.ToFragment.Length > 0 &&
                     !(act.sActTo ?? string.Empty).ToLower().Contains(ruleSection.ToFragment.ToLower())
                    && !(act.sActToEmail ?? string.Empty).ToLower().Contains(ruleSection.ToFragment.ToLower())
                    && !(act.sActCc ?? string.Empty).ToLower().Contains(ruleSection.ToFragment.ToLower()))
                continue;


            Log.Info("Applying rule: {RuleName}", ruleSection.Name);

            // Every action enabled on the matching rule runs, in the order resolve, send, remove,
            // so the message is queued and recorded before removal.
            if (ruleSection.CloseHdTicket)
                ResolveTicket(ticket.iHdTicketId);

            if (ruleSection.SendMessage)
                SendMessage(ruleSection, ticket, act.iActId);

            if (ruleSection.RemoveHdTicket)
                RemoveTicket(ticket.iHdTicketId, ruleSection);

            return;
        }
    }

    private void ResolveTicket(int ticketId)
    {
        Log.Info("Resolving ticket: {TicketId}", ticketId);

        // Resolution is recorded as the system person with empty text and rights ignored.
        var systemId = personRepository.GetSystem().iPersonId;

        resolveTicketService.Resolve(ticketId, systemId, new HtmlTextModel(), null, null, Ticket.ResolveFlags.IgnoreRights);
    }

    private void RemoveTicket(int ticketId, RuleSection RuleSection)
    {
        Log.Info("Remove ticket: {TicketId}", ticketId);

        // A failed removal is only logged, so the rule run still completes.
        try
        {
            var systemId = personRepository.GetSystem().iPersonId;

            removeTicketService.Remove(ticketId, systemId, Ticket.RemoveFlags.IgnoreRights);
        }

        catch (Exception exception)
        {
            tenantLogService.GetDiagnosticsLogger().Error(exception, "Processing rule '{RuleName}' - removing request #{TicketId} ends with error.", RuleSection.Name, ticketId);
        }
    }

    private void SendMessage(RuleSection ruleSection, tHdTicket ticket, int actId)
    {
        Log.Info("Sending message (rule: {RuleName})", ruleSection.Name);

        try
        {
            var section = sectionService.GetById(ticket.liHdTicketHdSectionId);

            var mailMessage = new MailMessage { From = new MailAddress(section.sHdSectionEmail) };

            // Recipients may be separated by semicolons or commas; blank entries from doubled
            // separators are skipped.
            string[] recipients = ruleSection.SendMessageTo.Split(new char[] { ';', ',' });
            foreach (string address in recipients)
            {
                string recipient = address.Trim();
                if (recipient.Length == 0)
                    continue;

                // The <requester> placeholder, in any letter case, becomes the ticket's user
                // email.
                if (recipient.ToLower() == "<requester>")
                    recipient = ticket.sHdTicketUserEmail;

                try
                {
                    // Addresses that belong to a section are left out of the recipients.
                    if (!sectionService.IsSectionEmail(recipient))
                        mailMessage.To.Add(new MailAddress(recipient));
                }

                catch
                {
                    // An invalid address is logged and rethrown, and the outer catch then abandons
                    // the whole message, so no recipient gets it.
                    tenantLogService.GetDiagnosticsLogger().Error("Invalid email '{Email}' in rule '{RuleName}'", recipient, ruleSection.Name);
                    throw;
                }
            }

            // If every entry was blank or a section address, nothing is queued or recorded.
            if (mailMessage.To.Count == 0)
                return;

            mailMessage.Subject = ruleSection.SendMessageSubject;
            // Example: a 200-character subject keeps its first 150 characters.
            mailMessage.Subject = mailMessage.Subject.Length > MessageLengthLimit ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;
            mailMessage.BodyText = ruleSection.SendMessageBody;
            mailMessage.Headers.Add("Auto-Submitted", "auto-generated");
            mailMessage.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");

            // The message is queued rather than sent here, then stored as an email act on the
            // ticket under the system person.
            mailQueueService.Queue(mailMessage, MailQueuePriority.Standard);

            var actText = new HtmlTextModel(mailMessage.BodyText);
            var actCreateSettings = new ActCreateSettings()
            {
                ActCreated = DateTime.UtcNow,
                MessageId = mailMessage.MessageId?.ToString(),
                ActTo = mailMessage.To.ToString(),
                ActAutoSubmitted = mailMessage.Headers["Auto-Submitted"]?.ToString() ?? mailMessage.Headers["X-Mimerex-Auto-Submitted"]?.ToString(),
                ActSpamLevel = mailMessage.Headers["X-Spam-Level"]?.ToString(),
                ActSpamStatus = mailMessage.Headers["X-Spam-Status"]?.ToString(),
                IgnoreRights = true,
                ActCreatedByMachine = Environment.MachineName,
                RemoveServiceMail = false,
                ActCreatedByProcessId = System.Diagnostics.Process.GetCurrentProcess().Id,
            };

            actService.Create(ticket.iHdTicketId, mailMessage.Subject, actText, personRepository.GetSystem().iPersonId, null, actKind: Common.Model.Database.tActKind.ActKind.Email, settings: actCreateSettings);
        }

        catch (Exception exception)
        {
            // Any failure, including an invalid recipient, is logged with the rule name and ticket
            // id instead of propagating.
            tenantLogService.GetDiagnosticsLogger().Error(exception, "Processing rule '{RuleName}' - sending message about request #{TicketId} ends with error.", ruleSection.Name, ticket.iHdTicketId);
        }
    }
}
