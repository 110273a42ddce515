/*
 * Applies the stored received-message rules to helpdesk tickets. Rules are read fresh from the
 * repository on every pass. A rule matches when each of its non-empty subject, body, sender and
 * recipient fragments appears, ignoring case, in the relevant text. Each pass stops at the first
 * matching rule that has a relevant action. ProcessMoveToSectionRules changes the section on a
 * NewTicketModel. ProcessRules works on a stored ticket's starting act and can resolve the ticket,
 * send an automatic reply recorded as an act, and remove it. Failures while sending or removing
 * are written to the tenant diagnostics log instead of being thrown.
 */
using System;
using static Mimerex.API.Common.Email;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Model.ReceivedMessageRule;
using Mimerex.API.SD.Repository;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class ReceivedMessageRuleService : ServiceBase, IReceivedMessageRuleService
    {
        /// <summary>
        /// Maximum length of an automatic reply's subject; longer subjects are cut down to this
        /// many characters.
        /// </summary>
        private const int MessageLengthLimit = 150;

        private readonly IReceivedMessageRuleRepository receivedMessageRuleRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly IActRepository actRepository;
        private readonly IPersonRepository personRepository;
        private readonly IResolveTicketService resolveTicketService;
        private readonly IRemoveTicketService removeTicketService;
        private readonly ISectionService sectionService; 
        private readonly IMailQueueService mailQueueService;
        private readonly IActService actService;
        private readonly ITenantLogService tenantLogService;

        public ReceivedMessageRuleService(
            IReceivedMessageRuleRepository receivedMessageRuleRepository,
            ITicketRepository ticketRepository,
            IActRepository actRepository,
            IPersonRepository personRepository,
            IResolveTicketService resolveTicketService,
            IRemoveTicketService removeTicketService,
            ISectionService sectionService,
            IMailQueueService mailQueueService,
            IActService actService,
            ITenantLogService tenantLogService)
        {
            this.receivedMessageRuleRepository = receivedMessageRuleRepository;
            this.ticketRepository = ticketRepository;
            this.actRepository = actRepository;
            this.personRepository = personRepository;
            this.resolveTicketService = resolveTicketService;
            this.removeTicketService = removeTicketService;
            this.sectionService = sectionService;
            this.mailQueueService = mailQueueService;
            this.actService = actService;
            this.tenantLogService = tenantLogService;
        }


        /// <summary>
        /// Builds a new section on each call, keying the rules by position from 0 in the order
        /// GetAllOrdered returns them, so rule order decides which rule wins.
        /// </summary>
        private RulesConfigurationSection GetRules()
        {
            RulesConfigurationSection section = new RulesConfigurationSection();
            var rules = receivedMessageRuleRepository.GetAllOrdered();

            int i = 0;
            foreach (var rule in rules)
                section.Rules.Add(i++, rule);

            return section;
        }

        /// <summary>
        /// Only rules with ChangeSection set take part. An empty fragment places no condition, and
        /// the first rule that passes every check sets the section and ends the loop.
        /// </summary>
        public void ProcessMoveToSectionRules(NewTicketModel newTicketModel)
        {
            Log.Trace(string.Empty);

            foreach (RuleSection rule in GetRules().Rules)
            {
                if (!rule.ChangeSection)
                    continue;

                if (rule.SubjectFragment.Length > 0 && !newTicketModel.Ticket.sHdTicket.ToLower().Contains(rule.SubjectFragment.ToLower()))
                    continue;
                if (rule.BodyFragment.Length > 0 && !newTicketModel.Description.Plaintext.ToLower().Contains(rule.BodyFragment.ToLower()))
                    continue;
                // The sender check is skipped when the sender is blank, so a rule with a
                // FromFragment can still match a message that has no sender.
                if (rule.FromFragment.Length > 0 && !string.IsNullOrWhiteSpace(newTicketModel.IncommingMessageSender) && !newTicketModel.IncommingMessageSender.ToLower().Contains(rule.FromFragment.ToLower()))
                    continue;
                if (rule.ToFragment.Length > 0)
                {
                    // Null To and Cc values are treated as empty, so a recipient rule can only
                    // match through whichever field is present.
                    string actTo = newTicketModel.InitialActModel.ActTo ?? string.Empty;
                    string actCc = newTicketModel.InitialActModel.ActCc ?? string.Empty;
                    if (!actTo.ToLower().Contains(rule.ToFragment.ToLower()) && !actCc.ToLower().Contains(rule.ToFragment.ToLower()))
                        continue;
                }

                Log.Info("Applying rule " + rule.Name + ": Section changed to " + rule.ChangeSectionFullName);
                // Assumes that a rule with ChangeSection also carries a target section id.
                newTicketModel.Ticket.liHdTicketHdSectionId = rule.ChangeSectionId.Value;
                break;
            }
        }

        public void ProcessRules(tHdTicket ticket, tAct act = null)
        {
            if (ticket == null)
                throw new ArgumentException(Localization.TicketDoesNotExist, nameof(ticket));

            // Rules apply only to a ticket's starting act: with no act given, that act is loaded;
            // if another act is passed, the method returns without doing anything.
            if (act == null)
                act = actRepository.GetById(ticket.liHdTicketStartingActId.Value);
            else if (act.iActId != ticket.liHdTicketStartingActId.Value)
                return;

            Log.Info("Processing rules on ticket: {TicketId}", ticket.iHdTicketId);

            foreach (RuleSection rule in GetRules().Rules)
            {
                // A rule must have at least one of close, send or remove; rules that only change
                // the section are handled in ProcessMoveToSectionRules.
                if (!rule.CloseHdTicket && !rule.SendMessage && !rule.RemoveHdTicket)
                    continue;

                if (rule.SubjectFragment.Length > 0 && !act.sAct.ToLower().Contains(rule.SubjectFragment.ToLower()))
                    continue;
                if (rule.BodyFragment.Length > 0 && !act.mActNotice.ToLower().Contains(rule.BodyFragment.ToLower()))
                    continue;
                // The sender fragment matches either the sender's display name or the sender's
                // email address.
                if (rule.FromFragment.Length > 0 && !act.sActFrom.ToLower().Contains(rule.FromFragment.ToLower()) && !act.sActFromEmail.ToLower().Contains(rule.FromFragment.ToLower()))
                    continue;
                if (rule.ToFragment.Length > 0)
                {
                    // The recipient fragment can match To, the To email or Cc, with null values
                    // read as empty.
                    string actTo = act.sActTo ?? string.Empty;
                    string actToEmail = act.sActToEmail ?? string.Empty;
                    string actCc = act.sActCc ?? string.Empty;
                    if (!actTo.ToLower().Contains(rule.ToFragment.ToLower()) && !actToEmail.ToLower().Contains(rule.ToFragment.ToLower()) && !actCc.ToLower().Contains(rule.ToFragment.ToLower()))
                        continue;
                }

                Log.Info("Applying rule: {RuleName}", rule.Name);

                // A matching rule runs its actions in this order: resolve, send, remove. For
                // example, with rule A (subject "invoice", close) ahead of rule B (no fragments,
                // send), the subject "Invoice 42" lowercases to contain "invoice", so the ticket
                // is resolved by A and B is never checked.
                if (rule.CloseHdTicket)
                    ResolveTicket(ticket.iHdTicketId);

                if (rule.SendMessage)
                    SendMessage(rule, ticket, act.iActId);

                if (rule.RemoveHdTicket)
                    RemoveTicket(ticket.iHdTicketId, rule);
                    
                break;
            }
        }

        /// <summary>
        /// Resolves the ticket as the system person with empty text and ignores rights. Nothing
        /// here catches exceptions, so a failure propagates out of ProcessRules, unlike failures
        /// while sending or removing.
        /// </summary>
        private void ResolveTicket(int ticketId)
        {
            Log.Info("Resolving ticket: {TicketId}", ticketId);

            int personId = personRepository.GetSystem().iPersonId;

            resolveTicketService.Resolve(ticketId, personId, new Common.Model.HtmlTextModel(), flags: Ticket.ResolveFlags.IgnoreRights);
        }

        /// <summary>
        /// Removes the ticket as the system person, ignoring rights. Any exception is logged with
        /// the rule name and ticket id and is not rethrown.
        /// </summary>
        private void RemoveTicket(int ticketId, RuleSection RuleSection)
        {
            Log.Info("Remove ticket: {TicketId}", ticketId);

            try
            {
                int personId = personRepository.GetSystem().iPersonId;

                removeTicketService.Remove(ticketId, personId, flags: Ticket.RemoveFlags.IgnoreRights);
            }
            catch (Exception e)
            {
                tenantLogService.GetDiagnosticsLogger().Error(e, "Processing rule '{RuleName}' - removing request #{TicketId} ends with error.", RuleSection.Name, ticketId);
            }
        }

        /// <summary>
        /// Sends the rule's reply from the mailbox of the ticket's current section, then records
        /// the message as an Email act on the ticket.
        /// </summary>
        private void SendMessage(RuleSection ruleSection, tHdTicket ticket, int actId)
        {
            Log.Info("Sending message (rule: {RuleName})", ruleSection.Name);

            try
            {
                var section = sectionService.GetById(ticket.liHdTicketHdSectionId);

                var message = new Rebex.Mail.MailMessage
                {
                    From = new Rebex.Mime.Headers.MailAddress(section.sHdSectionEmail)
                };

                // Recipients may be separated by ';' or ','. Blank entries are skipped, and a
                // "<requester>" entry in any letter case is replaced by the ticket's user email.
                foreach (var recipient in ruleSection.SendMessageTo.Split(';', ','))
                {
                    string recipientTrimmed = recipient.Trim();
                    if (recipientTrimmed.Length == 0)
                        continue;

                    if (recipientTrimmed.ToLower() == "<requester>")
                        recipientTrimmed = ticket.sHdTicketUserEmail;

                    try
                    {
                        // Addresses that belong to a section are left out, so the reply is not
                        // sent back to a section mailbox.
                        if (!sectionService.IsSectionEmail(recipientTrimmed))
                            message.To.Add(new Rebex.Mime.Headers.MailAddress(recipientTrimmed));
                    }
                    catch
                    {
                        tenantLogService.GetDiagnosticsLogger().Error("Invalid email '{Email}' in rule '{RuleName}'", recipientTrimmed, ruleSection.Name);
                        // An invalid address is logged and the exception rethrown; the outer catch
                        // logs it again and drops the whole message.
                        throw;
                    }
                }

                // When no usable recipient remains, nothing is queued and no act is created.
                if (message.To.Count == 0)
                    return;

                message.Subject = ruleSection.SendMessageSubject;
                // For example, a 200-character subject keeps its first 150 characters, and this
                // shortened subject is also used as the act's subject.
                message.Subject = message.Subject.Length > MessageLengthLimit ? message.Subject.Remove(MessageLengthLimit) : message.Subject;
                message.BodyText = ruleSection.SendMessageBody;
                message.Headers.Add("Auto-Submitted", "auto-generated");
                message.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");

                // The mail is queued before the act is created, so if creating the act fails, the
                // mail remains queued and only the error is logged.
                mailQueueService.Queue(message, priority: MailQueuePriority.Standard);

                var htmlModel = new Common.Model.HtmlTextModel(message.BodyText);

                // The act's values are read back from the built message. The Auto-Submitted value
                // falls back to the X-Mimerex header, and the spam headers come from this message,
                // which never sets them.
                var actCreate = new ActCreateSettings
                {
                    ActCreated = DateTime.UtcNow,
                    MessageId = message.MessageId?.ToString(),
                    ActTo = message.To.ToString(),
                    ActAutoSubmitted = message.Headers["Auto-Submitted"]?.ToString() ?? message.Headers["X-Mimerex-Auto-Submitted"]?.ToString(),
                    ActSpamLevel = message.Headers["X-Spam-Level"]?.ToString(),
                    ActSpamStatus = message.Headers["X-Spam-Status"]?.ToString(),
                    IgnoreRights = true,
                    ActCreatedByMachine = Environment.MachineName,
                    RemoveServiceMail = false,
                    ActCreatedByProcessId = System.Diagnostics.Process.GetCurrentProcess().Id,
                };

                actService.Create(ticket.iHdTicketId, message.Subject, htmlModel, personRepository.GetSystem().iPersonId, actKind: Common.Model.Database.tActKind.ActKind.Email, settings: actCreate);
            }
            catch (Exception e)
            {
                tenantLogService.GetDiagnosticsLogger().Error(e, "Processing rule '{RuleName}' - sending message about request #{TicketId} ends with error.", ruleSection.Name, ticket.iHdTicketId);
            }
        }
    }
}
