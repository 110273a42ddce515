/*
 * Sends email notifications when a service desk ticket changes hands: when its person or group
 * solver changes, when it is returned to operators, and when it is moved to another section. Both
 * public methods load the act and its ticket and always forward the event to
 * teamsNotificationService. They then stop unless email sending is configured. Recipients come
 * from ticketService, the repositories and the section notification settings, with the acting
 * person dropped. The thread language is switched to a recipient's or the section's culture, and
 * helper builds plain-text and HTML content. Where ComposeCustomNotification is tried, a custom
 * template it produces replaces the built-in body.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Service;
using Mimerex.API.Utils;
using Mimerex.Global;
using NLog;
using Rebex.Mail;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Attachment = Mimerex.API.Common.Model.Attachment;

namespace Mimerex.API.SD.Service.Implementation
{
    /// <summary>
    /// Holds the repositories and services that the notification methods query for acts, tickets,
    /// sections, persons and roles, resolve culture and time zone with, and build and send mail
    /// through.
    /// </summary>
    public class NotificationService : ServiceBase, INotificationService
    {
        private readonly ISmtpService smtpService;
        private readonly IActRepository actRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly ISectionRepository sectionRepository;
        private readonly ITicketService ticketService;
        private readonly IPersonRepository personRepository;
        private readonly INotificationHelperService helper;
        private readonly ISectionService sectionService;
        private readonly IPersonService personService;
        private readonly IRoleRepository roleRepository;
        private readonly ITeamsNotificationService teamsNotificationService;
        private readonly IProfileValueService profileValueService;
        
        /// <summary>
        /// Notifies the old person solver or old group, and the new solver or operators, after a
        /// ticket changes hands. Person and group ids use 0 for none, and a null actingPersonId
        /// falls back to the act's author.
        /// </summary>
        public void NotifyOnTicketPassed(int actId, int oldSolverPersonId, int newSolverPersonId, int oldSolverGroupId, int newSolverGroupId, string message, string htmlMessage, int? actingPersonId = null)
        {
            Log.Trace("{ActId} {OldSolverPersonId} {NewSolverPersonId} {OldSolverGroupId} {NewSolverGroupId} {Message}", actId, oldSolverPersonId, newSolverPersonId, oldSolverGroupId, newSolverGroupId, message);
            
            // Get act
            tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist, nameof(actId));
            // Get ticket
            tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId ?? 0) ?? throw new ArgumentException(Resources.Localization.TicketDoesNotExist);

            // Always check teams notification
            teamsNotificationService.NotifyOnTicketPassed(act, ticket, oldSolverPersonId, newSolverPersonId, oldSolverGroupId, newSolverGroupId, actingPersonId);

            // If smtp not configured or "Send emails" unchecked
            if ((oldSolverPersonId == newSolverPersonId && oldSolverGroupId == newSolverGroupId) || !smtpService.IsSendingEmailsConfigured())
            {
                // This return also happens when neither the person nor the group solver changed,
                // for example old and new person 5 with old and new group 0. The
                // teamsNotificationService call above has already run by then.
                return;
            }

            int ticketId = ticket.iHdTicketId;
            int ticketSectionId = ticket.liHdTicketHdSectionId;

            // Get section
            tHdSection ticketSection = sectionRepository.GetById(ticketSectionId);

            // Get attachments
            IEnumerable<tDocument> documents = helper.GetActDocuments(actId);

            // Solvers (existing) who should be notified
            IEnumerable<tPerson> solverRecipients = new List<tPerson>();

            // Solvers (non-existing) who should be notified
            IEnumerable<tPerson> groupRecipients = new List<tPerson>();

            // Three possible situations
            bool assigningPersonSolver = oldSolverPersonId > 0;
            // Each flag compares raw ids, where 0 means none. For old person 5, new person 7 and
            // both groups 0, the two person flags are true and the group flags and
            // returningToOperators are false. For old person 5 to 0 and group 3 to 0,
            // returningToOperators and assigningGroupSolver are true and both new-solver flags are
            // false.
            bool assigningNewPersonSolver = newSolverPersonId > 0 && oldSolverPersonId != newSolverPersonId;
            bool assigningGroupSolver = oldSolverGroupId > 0;
            bool assigningNewGroupSolver = newSolverGroupId > 0 && oldSolverGroupId != newSolverGroupId;
            bool returningToOperators = newSolverPersonId == 0 && newSolverGroupId == 0;

            // Get solvers or operators (depending on situation)
            if (assigningNewPersonSolver || assigningNewGroupSolver)
            {
                // The filter string names which section-person setting must be set for a solver or
                // operator to be included. If no new solver is set and the ticket is not returned,
                // for example person 5 cleared while group 3 stays, solverRecipients stays empty
                // and no new-solver mail follows.
                solverRecipients = ticketService.GetTicketSolverOrOperators("bHdSectionPersonNotifySolverOnHdTicketPassed = 1", actId);
            }
            else if (returningToOperators)
            {
                solverRecipients = ticketService.GetTicketSolverOrOperators("bNotifySolverOnHdTicketReturnedToOperators = 1", actId);
            }

            // Get old person solver
            tPerson oldSolver = assigningPersonSolver ? personRepository.GetById(oldSolverPersonId) : null;

            // Get original message
            tAct originalMessageAct = actRepository.GetLastProcessFromRequester(ticketId);

            // Ignore acting person
            actingPersonId ??= act.liActFromPersonId ?? 0;
            // Resolved once from the ticket's current section and, when not null, used as the From
            // address of both messages below.
            var sectionEmail = helper.TryMailAddress(ticketSection.sHdSectionEmail);

            // Get persons who assigns old group solver
            if (assigningGroupSolver && oldSolverGroupId != newSolverGroupId)
            {
                // Members of the old group with passed notification enabled for this section. They
                // are fetched only when the ticket had a group and the group changed; otherwise
                // groupRecipients stays empty.
                groupRecipients = roleRepository.GetMembersWithPassedNotificationEnabled(oldSolverGroupId, ticketSectionId);                
            }
            // The acting person defaults to the act's author, or 0 when there is none, so whoever
            // made the change is filtered out. These Where calls are deferred, so the filters run
            // every time Any, First or GetRecipients enumerates the sequences.
            solverRecipients = solverRecipients.Where(p => p.iPersonId != actingPersonId);
            // Old group members are also excluded when they are the new person solver, so that
            // person does not receive the old-group notice.
            groupRecipients = groupRecipients.Where(p => p.iPersonId != actingPersonId && p.iPersonId != newSolverPersonId);

            MailMessage oldSolverMessage = null;
            // Section-level notification settings; when no row is found, both settings below come
            // out false.
            var notifyOnHdTicketPassedSetting = sectionRepository.GetFirstNotificationSettings(ticketSectionId);
            
            var settingNotifyOldSolverOnPassed = notifyOnHdTicketPassedSetting?.bHdSectionPersonNotifySolverOnHdTicketPassed ?? false;
            // The lifted comparison gives false for a missing settings row or a null value, and
            // treats any value above 0 as enabled.
            var settingNotifyOldSolverOnReturning = notifyOnHdTicketPassedSetting?.bNotifySolverOnHdTicketReturnedToOperators > 0;

            // The old person is mailed only if there was one, they are neither the new solver nor
            // the acting person, and the matching setting is on. That is the passed setting when a
            // new person takes over, or the returning setting when the person is cleared. Example:
            // old 5, new 0, acting 9 with returning on gives true even if a group remains.
            bool sendNotificationToOldPersonSolver = assigningPersonSolver &&
                oldSolverPersonId != newSolverPersonId &&
                oldSolverPersonId != actingPersonId &&
                (
                    (assigningNewPersonSolver && settingNotifyOldSolverOnPassed) ||
                    (newSolverPersonId == 0 && settingNotifyOldSolverOnReturning)
                );

            // Create and send email to old person solver
            bool sendNotificationToOldGroupSolver = assigningGroupSolver && !assigningPersonSolver && groupRecipients.Any();
            // The old group is mailed only when the ticket had no person solver. So at most one
            // old-solver message is built, and a person solver takes precedence even if the group
            // changed too.
            if (sendNotificationToOldPersonSolver || sendNotificationToOldGroupSolver)
            {
                CultureInfo culture;
                string timeZone;

                // Fill in the data for the appropriate culture
                if (sendNotificationToOldPersonSolver)
                {
                    // Culture and time zone follow the old person when they are the single
                    // recipient. Otherwise they follow the ticket section's default language and
                    // time zone, because several group members share one message.
                    culture = helper.GetCultureInfo(oldSolver.iPersonLocaleId); // User culture                 
                    timeZone = personService.GetTimeZoneWithFallback(oldSolver);
                }
                else
                {
                    culture = helper.GetCultureInfo(ticketSection.DefaultLanguageId); // Section culture
                    timeZone = sectionService.GetTimeZoneWithFallback(ticketSection);
                }

                // Resource strings read inside this block resolve in the chosen culture for as
                // long as the block runs.
                using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                {
                    oldSolverMessage = new MailMessage();
                    string body;

                    // Stays true on the person path and is overwritten by GetRecipients on the
                    // group path. Its negation is passed as the last argument of both ticket table
                    // helpers.
                    bool settingChooseRecipientsByPerson = true;

                    var mainSolvers = ticketRepository.GetMainSolvers(ticket.iHdTicketId, "bHdSectionPersonNotifySolverOnHdTicketPassed = 1").ToList();

                    if (sectionEmail != null)
                    {
                        oldSolverMessage.From = sectionEmail;
                    }

                    if (sendNotificationToOldPersonSolver)
                    {
                        // A stored value of 0 opts the person out. A missing value becomes -1 and,
                        // like any other non-zero value, allows sending.
                        int? sendNotificationByEmail = profileValueService.Get(oldSolver.iPersonId, "Software\\ALC\\Service Desk\\SendNotificationByEmail", false)?.IntValue;
                        bool doNotSendNotification = (sendNotificationByEmail ?? -1) == 0;

                        // Only a person solver or a single person in operator role can receive the email
                        // Recipient should not be removed nor disabled and has set "send notification by email" (is null) or "Send emails" option                   
                        if (!oldSolver.dPersonRemoved.HasValue && !oldSolver.bHidden && !oldSolver.bPersonAccountDisabled && !doNotSendNotification)
                        {
                            // Reached only if the person is not removed, hidden or disabled and
                            // has not opted out. When TryMailAddress returns null, no To address
                            // is added.
                            var mailAddressOldSolver = helper.TryMailAddress(oldSolver.sPersonEmail, oldSolver.sPerson);

                            if (mailAddressOldSolver != null)
                            {
                                oldSolverMessage.To.Add(mailAddressOldSolver);                                
                            }
                        }
                    }
                    else
                    {
                        // For old group members, GetRecipients fills the message's recipient lists
                        // itself and sets settingChooseRecipientsByPerson through its out
                        // parameter.
                        helper.GetRecipients(groupRecipients, sectionEmail,  ref oldSolverMessage, out settingChooseRecipientsByPerson);                        
                    }

                    oldSolverMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                    // Get body
                    body = helper.GetClearHtmlHead();

                    string plainText;

                    // The old-solver notice states the outcome in order of precedence: a new
                    // person, then a new group, otherwise a return to operators.
                    if (assigningNewPersonSolver)
                    {
                        plainText = Resources.Localization.TheRequestWasPassedToSomeoneElseDot;
                        body += helper.GetHtmlFriendly(Resources.Localization.TheRequestWasPassedToSomeoneElseDot);
                    }
                    else if (assigningNewGroupSolver)
                    {
                        plainText = Resources.Localization.TheRequestWasPassedToAnotherSolverGroup;
                        body += helper.GetHtmlFriendly(Resources.Localization.TheRequestWasPassedToAnotherSolverGroup);
                    }
                    else
                    {
                        plainText = Resources.Localization.TheRequestWasReturnedToOperatorDot;
                        body += helper.GetHtmlFriendly(Resources.Localization.TheRequestWasReturnedToOperatorDot);
                    }

                    // Ticket fields are loaded for the chosen culture's LCID, the same culture the
                    // thread language was switched to.
                    NotificationModel ticketInfo = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);

                    plainText += Environment.NewLine;
                    plainText += helper.GetTicketTable(ticketInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !settingChooseRecipientsByPerson);

                    body += helper.GetHtmlTicketTable(ticketInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !settingChooseRecipientsByPerson);

                    body += "<br /><br /></td></tr></table></body></html>";
                    // Runs after the closing tags are appended, so every CRLF anywhere in the HTML
                    // body, including the ticket table, becomes a line break.
                    body = body.Replace("\r\n", "<br />");
                    helper.AddContentToEmail(ref oldSolverMessage, plainText, body);
                    helper.AddXMimerexMessageIdHeader(ref oldSolverMessage);
                    // The old-solver message carries no attachments or act documents, only the
                    // notice and the ticket table.
                    helper.SendEmail(oldSolverMessage);
                }
            }

            // Create and send email to new solver person(s)            
            bool skipNewSolverNotification = !returningToOperators &&
                (newSolverPersonId == actingPersonId || newSolverPersonId == oldSolverPersonId) &&
                (!assigningNewGroupSolver || newSolverPersonId != 0);
            // skipNewSolverNotification is true when the new person is the acting or the old
            // person. Returning to operators, or setting a new group with no person, overrides it.
            // Example: person 5 moves a ticket from group 3 to group 4 with no person, so new 0
            // equals old 0, but the group clause keeps the mail. Person 7 passing it from 5 to
            // themselves is skipped.
            if (!skipNewSolverNotification && solverRecipients.Any())
            {
                // Only one new person solver
                tPerson newSolver = solverRecipients.First();

                // newSolver is simply the first recipient. Its locale and time zone are used only
                // when a new person solver is set; otherwise the section's culture and time zone
                // apply.
                CultureInfo culture;
                string timeZone;

                // Fill in the data for the appropriate culture
                if (assigningNewPersonSolver)
                {
                    culture = helper.GetCultureInfo(newSolver.iPersonLocaleId); // User culture                 
                    timeZone = personService.GetTimeZoneWithFallback(newSolver);
                }
                else
                {
                    culture = helper.GetCultureInfo(ticketSection.DefaultLanguageId); // Section culture
                    timeZone = sectionService.GetTimeZoneWithFallback(ticketSection);
                }

                MailMessage newSolverMessage = new MailMessage();

                if (sectionEmail != null)
                {
                    newSolverMessage.From = sectionEmail;
                }

                // GetRecipients builds the To list from the filtered solvers. If the list ends up
                // empty, nothing is composed, sent or saved.
                helper.GetRecipients(solverRecipients, sectionEmail, ref newSolverMessage, out bool settingChooseRecipientsByPerson);

                if (newSolverMessage.To.Count > 0)
                {
                    using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                    {
                        List<Attachment> attachments = new List<Attachment>();
                        NotificationModel ticketInfo = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);

                        tAct startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0);
                        // ComposeCustomNotification is tried first, with a template key chosen by
                        // the situation and null message texts replaced by empty strings. When it
                        // returns true, the built-in subject, body and header below are skipped,
                        // and the message is sent as that call left it.
                        if(!ComposeCustomNotification(ref newSolverMessage, assigningNewPersonSolver || assigningNewGroupSolver ? "NotifySolverOnHdTicketPassed" : "NotifySolverOnHdTicketReturnedToOperators", message ?? "", htmlMessage ?? "", act, culture, ticketInfo, ticket, startingAct, timeZone))
                        {

                            newSolverMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                            string plainText;
                            string body = helper.GetClearHtmlHead();
                            
                            if (assigningNewPersonSolver)
                            {
                                plainText = Resources.Localization.TheRequestWasPassedToYouDot;
                                body += helper.GetHtmlFriendly(Resources.Localization.TheRequestWasPassedToYouDot);
                            }
                            else if (assigningNewGroupSolver)
                            {
                                tRole group = roleRepository.GetById(newSolverGroupId);
                                // The new group's name is formatted into the localized sentence,
                                // and the same text feeds both the plain and the HTML part.
                                plainText = string.Format(Resources.Localization.TheRequestWasPassedToSolverGroup, group.sRole);
                                body += helper.GetHtmlFriendly(string.Format(Resources.Localization.TheRequestWasPassedToSolverGroup, group.sRole));
                            }
                            else
                            {
                                plainText = Resources.Localization.TheRequestWasReturnedToOperatorDot;
                                body += helper.GetHtmlFriendly(Resources.Localization.TheRequestWasReturnedToOperatorDot);
                            }

                            if (assigningPersonSolver)
                            {
                                // When both changed, the previous person and the previous group
                                // are both appended after the sentence about the new owner.
                                plainText += string.Format(Resources.Localization.ThePreviousSolverWasParamDot + " ", oldSolver.sPerson);
                                body += helper.GetHtmlFriendly(string.Format(Resources.Localization.ThePreviousSolverWasParamDot + " ", oldSolver.sPerson));
                            }

                            if (assigningGroupSolver && oldSolverGroupId != newSolverGroupId)
                            {
                                tRole group = roleRepository.GetById(oldSolverGroupId);
                                plainText += string.Format(Resources.Localization.ThePreviousSolverGroupWasParamDot + " ", group.sRole);
                                body += helper.GetHtmlFriendly(string.Format(Resources.Localization.ThePreviousSolverGroupWasParamDot + " ", group.sRole));
                            }

                            // In the built-in path message is passed unchanged; a null message
                            // formats as an empty string here.
                            plainText += string.Format(Resources.Localization.BrBrMessageColonBrParamBrBr, message);
                            plainText += Environment.NewLine;
                            plainText += helper.GetTicketTable(ticketInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !settingChooseRecipientsByPerson);
                            plainText += helper.GetTicketUrl(ticketId);

                            body += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Resources.Localization.BrBrMessageColonBrBrBr) + "</span>";
                            // Appends the act's content, given as htmlMessage and message, and may
                            // add to attachments through the ref list. That list is later passed
                            // to AddContentToEmail together with the act documents.
                            body = helper.InsertHtmlIncludingPictures(body, htmlMessage, message, actId, ref attachments);
                            body += helper.GetHtmlTicketTable(ticketInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !settingChooseRecipientsByPerson);

                            // The last requester message, if any, is appended in both forms. Its
                            // HTML is cut down to the body content by ExtractBody, and that act's
                            // own id is passed instead of actId.
                            if (originalMessageAct != null)
                            {
                                plainText += Environment.NewLine;
                                plainText += helper.GetOriginalMessage(originalMessageAct, timeZone, culture.DateTimeFormat);
                                body += "<br />";
                                string originalMessageHtml = helper.GetOriginalMessageHtml(originalMessageAct, timeZone, culture.DateTimeFormat);
                                originalMessageHtml = StringLib.ExtractBody(originalMessageHtml);
                                body = helper.InsertHtmlIncludingPictures(body, originalMessageHtml, helper.GetOriginalMessage(originalMessageAct, timeZone, culture.DateTimeFormat), originalMessageAct.iActId, ref attachments);
                            }

                            body += "<br /><br /></td></tr></table></body></html>";
                            body = body.Replace("\r\n", "<br />");
                            helper.AddContentToEmail(ref newSolverMessage, plainText, body, attachments, documents);
                            helper.AddXMimerexMessageIdHeader(ref newSolverMessage);
                        }

                        // Send mail
                        helper.SendEmail(newSolverMessage);

                        // Only the return-to-operators notice is also saved against the ticket.
                        // This happens after sending, whether custom or built-in content was used.
                        if (returningToOperators)
                        {
                            helper.SaveMailMessageNotificationToDb(newSolverMessage, ticketId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notifies solvers or operators that a ticket was moved to another section. Unlike the
        /// reassignment method, it checks only the email configuration and has no early return for
        /// an unchanged section.
        /// </summary>
        public void NotifyOnTicketSectionChanged(int actId, int newSectionId, string message, string htmlMessage)
        {
            Log.Trace("{ActId} {NewSectionId} {Message}", actId, newSectionId, message);

            // Get act
            tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist, nameof(actId));
            // Get ticket
            tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId ?? 0) ?? throw new ArgumentException(Resources.Localization.TicketDoesNotExist);

            // Always check teams notification
            teamsNotificationService.NotifyOnTicketSectionChanged(act, ticket);

            // If smtp is not configured or the "Send emails" option is unchecked
            if (!smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            int ticketId = ticket.iHdTicketId;

            // Get new section
            tHdSection newSection = sectionRepository.GetById(newSectionId);

            // The act's stored HTML, passed through GetHtmlContent, is what the built-in body
            // uses; htmlMessage reaches only ComposeCustomNotification.
            string actHtmlEscaped = helper.GetHtmlContent(act.ActHtml);

            // Get solvers or operators            
            var notificationRecipients = ticketService.GetTicketSolverOrOperators(@" bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = 1 AND 
                    (HDT.liHdTicketSolverPersonId IS NULL OR HDT.liHdTicketSolverPersonId <> A.liActFromPersonId) ", actId)
                .ToList();

            // The ticketService query selects people with section-change notification enabled and
            // excludes the ticket's person solver when that solver wrote the act. The ticket's
            // main solvers with the same setting are merged in next, and they are not filtered by
            // the act's author.
            var mainSolvers = ticketRepository.GetMainSolvers(ticket.iHdTicketId, "bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = 1").ToList();

            notificationRecipients = helper.AddUniqueUsersToList(mainSolvers, notificationRecipients).ToList();

            if (notificationRecipients.Any())
            {
                MailMessage mailMessage = new MailMessage();

                // Only one new person solver
                tPerson newSolver = notificationRecipients.First();

                // A null solver id becomes 0, so culture follows the first recipient only when the
                // ticket has a person solver id above 0. Otherwise the new section's default
                // language and time zone are used.
                bool isPersonSolver = ticket.liHdTicketSolverPersonId.GetValueOrDefault(0) > 0;
                // The From address is taken from the new section, not the one the ticket left.
                var sectionEmail = helper.TryMailAddress(newSection.sHdSectionEmail);

                if (sectionEmail != null)
                {
                    mailMessage.From = sectionEmail;
                }

                helper.GetRecipients(notificationRecipients, sectionEmail, ref mailMessage, out bool settingChoosingByPerson);

                // An empty To list after GetRecipients means no mail is composed or sent.
                if (mailMessage.To.Count > 0)
                {
                    CultureInfo culture;
                    string timeZone;

                    // If person solver, use culture of the person
                    if (isPersonSolver)
                    {
                        culture = helper.GetCultureInfo(newSolver.iPersonLocaleId); // User culture                             
                        timeZone = personService.GetTimeZoneWithFallback(newSolver);
                    }
                    // Otherwise (operators) use culture of the section
                    else
                    {
                        culture = helper.GetCultureInfo(newSection.DefaultLanguageId); // Section culture
                        timeZone = sectionService.GetTimeZoneWithFallback(newSection);
                    }

                    using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                    {
                        tAct startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0);
                        NotificationModel ticketInfo = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
                        // If the custom template produces the message, the built-in content below
                        // is skipped, but the mail is still sent afterwards.
                        if(!ComposeCustomNotification(ref mailMessage, "NotifySolverOnHdTicketHdSectionChanged", message ?? "", htmlMessage ?? "", act, culture, ticketInfo, ticket, startingAct, timeZone))
                        {

                            string ticketXmlTable = helper.GetTicketTable(ticketInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !settingChoosingByPerson);
                            string ticketHtmlTable = helper.GetHtmlTicketTable(ticketInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !settingChoosingByPerson);

                            mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                            // The section name is looked up with the culture's LCID so the
                            // sentence names the new service in the same culture as the rest of
                            // the text.
                            Mimerex.API.Common.Model.Database.vHdSectionLoc sectionLoc = sectionRepository.GetByIdLocalized(newSectionId, culture.LCID);

                            // The plain text puts the moved-to sentence and the message block
                            // first. The ticket table and URL follow without an added newline,
                            // unlike the reassignment notice.
                            string plainText = string.Format(Resources.Localization.TheRequestWasMovedToTheServiceParamDot + " ", sectionLoc.LocalizedSection) + string.Format(Resources.Localization.BrBrMessageColonBrParamBrBr, message);
                            plainText += ticketXmlTable;
                            plainText += helper.GetTicketUrl(ticketId);

                            List<Attachment> attachments = new List<Attachment>();

                            string body = helper.GetClearHtmlHead();
                            body += helper.GetHtmlFriendly(string.Format(Resources.Localization.TheRequestWasMovedToTheServiceParamDot + " ", sectionLoc.LocalizedSection));
                            body += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Resources.Localization.BrBrMessageColonBrBrBr) + "</span>";
                            body = helper.InsertHtmlIncludingPictures(body, actHtmlEscaped, message, actId, ref attachments);
                            body += ticketHtmlTable;
                            body += "<br /><br /></td></tr></table></body></html>";
                            body = body.Replace("\r\n", "<br />");
                            // Only the attachments collected while inserting the act's HTML are
                            // passed; act documents are not added to this notice.
                            helper.AddContentToEmail(ref mailMessage, plainText, body, attachments);
                            helper.AddXMimerexMessageIdHeader(ref mailMessage);
                        }

                        helper.SendEmail(mailMessage);
                    }
                }
            }
        }
    }
}
