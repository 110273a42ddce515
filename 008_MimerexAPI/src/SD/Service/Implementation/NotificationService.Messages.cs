/*
 * Sends service-desk e-mail notices about messages (acts) on tickets: a notice to the original
 * sender when a reply arrives, and, when a message is sent, one combined notice to approvers, the
 * requester and solvers, followed by separate notices to ticket subscribers. Each path loads the
 * act, ticket and section through repositories and stops early when e-mail is not configured or no
 * sender or recipient address resolves. Localized texts are built while the thread language is
 * switched to a chosen culture. The bodies are composed by ComposeSystemNotification or
 * ComposeCustomNotification and handed to the helper for sending.
 */
using Mimerex.API.Common.EmailPlaceholders;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Service.Helpers;
using Mimerex.API.Utils;
using Mimerex.Global;
using Rebex.Mail;
using Rebex.Mime.Headers;


namespace Mimerex.API.SD.Service.Implementation
{
    public partial class NotificationService : ServiceBase, INotificationService
    {
        #region public methods
        /// <summary>
        /// The person checked and addressed is the sender of the original act, not of the reply; a
        /// null sender id is checked as 0.
        /// </summary>
        public void NotifyOnReplyReceived(int originalActId, int replyActId)
        {
            Log.Trace("{OriginalActId} {ReplyActId}", originalActId, replyActId);
            if (smtpService.IsSendingEmailsConfigured() == false)
                return;

            // Missing acts throw ArgumentException only after the SMTP check, so nothing is loaded
            // when e-mail sending is not configured.
            tAct replyAct = actRepository.GetById(replyActId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(replyActId));
            tAct originalAct = actRepository.GetById(originalActId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(originalActId));
            int replyActPersonId = originalAct.liActFromPersonId ?? 0;
            // The ticket comes from the reply act; a null ticket id is looked up as 0, and a
            // missing ticket throws.
            tHdTicket ticket = ticketRepository.GetById(replyAct.liActHdTicketId ?? 0) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
            // The notice goes only to a person who is not an approval authority on the ticket and
            // holds at least one of the solver or reader roles. The roles are OR-ed into one flags
            // value. The role check uses the original act's ticket id, while the approval check
            // uses the reply's ticket.
            if (personRightsService.IsTicketApprovalAuthority(replyActPersonId, ticket.iHdTicketId)
                || !personRightsService.HaveTicketRole(replyActPersonId, originalAct.liActHdTicketId, null, PersonRights.TicketRoles.TicketSolver | personRightsService.SectionSolverTeamRoles() | PersonRights.TicketRoles.SectionReader | PersonRights.TicketRoles.TicketSolverGroupMember)) return;
            tPerson? replyPerson = personRepository.GetById(replyActPersonId);
            tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            MailMessage message = new();
            var attachments = helper.GetActDocuments(replyActId);
            message.To.Add(originalAct.sActFromEmail);
            // Stops when the recipient list ended up empty, so no mail without a recipient is
            // composed.
            if (!message.To.Any()) return;
            // Prefers the recipient's own locale and falls back to the section's default language
            // when the person record is missing.
            var personLocale = replyPerson?.iPersonLocaleId ?? section.DefaultLanguageId;
            var timezone = sectionService.GetTimeZoneWithFallback(section);
            var address = helper.TryMailAddress(section.sHdSectionEmail);
            // Without a usable section address there is no sender, so nothing is sent.
            if (address == null) return;
            message.From = address;
            var culture = helper.GetCultureInfo(personLocale);
            // The changed language lasts until the method returns, so the subject, body and
            // quoted-message texts below all resolve in the recipient's language.
            using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(culture);
            var origin = replyAct.ActHtml;
            var quoteMessage = helper.GetOriginalMessage(replyAct, timezone, culture.DateTimeFormat, includeDocuments: true);
            var url = propertyRepository.WebAppUrl.Value;
            // The subject uses the plain format string with the ticket tag and the localized word
            // for reply. The HTML body uses the same format made HTML-friendly, with links: for
            // ticket 42 the first link targets WebAppUrl + "/Ticket/42", and the second targets
            // the reply act's page.
            string subject = string.Format(Localization.ReplyReceivedNotification, ticket.sHdTicketMessageTag, Localization.Reply);
            string message2 = string.Format(helper.GetHtmlFriendly(Localization.ReplyReceivedNotification), StringLib.CreateHtmlLink(url + "/Ticket/" + ticket.iHdTicketId, ticket.sHdTicketMessageTag), StringLib.CreateHtmlLink(url + "/Act/Index/" + replyActId, Localization.Reply));
            // ComposeSystemNotification returns the message to send, which replaces the local one.
            message = ComposeSystemNotification(replyAct, ticket, attachments, message, quoteMessage, message2, subject, timezone, culture);
            message.Headers.Add("Auto-Submitted", "auto-generated"); // do not save xDocAddReply tag
            message.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated"); // do not save to ticket
            // Passed by ref, so the helper may replace the message instance before it is sent.
            helper.AddXMimerexMessageIdHeader(ref message);
            helper.SendEmail(message);
        }

        /// <summary>
        /// sendNewMessageNotification steers the flow: int.MinValue disables every notice, -1 from
        /// the ticket solver routes the mail to the requester and skips solvers, and -2 widens the
        /// solver query to all solvers or operators.
        /// </summary>
        public void NotifyOnMessageSent(int actId, int sendNewMessageNotification)
        {
            Log.Trace("{ActId} {SendNewMessageNotification}", actId, sendNewMessageNotification);
            if (sendNewMessageNotification == int.MinValue)
                return;

            tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(actId));
            if (act.liActFromPersonId == null)
                return; // do not broadcast acts imported from desk archive

            tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId ?? 0) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
            // Teams is notified before the SMTP check, so it runs even when e-mail sending is off.
            teamsNotificationService.NotifyOnMessageSent(ticket, act, sendNewMessageNotification);
            if (smtpService.IsSendingEmailsConfigured() == false)
                return;

            tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            var person = personRepository.GetById(ticket.liHdTicketUserPersonId);
            var attachments = helper.GetActDocuments(actId);
            var sectionAddress = helper.TryMailAddress(section.sHdSectionEmail);
            if (sectionAddress == null) return;
            MailMessage message = new() { From = sectionAddress };
            // Each field prefers the e-mail-only column and falls back to the display column when
            // it is empty.
            var actTo = act.sActToEmail ?? ""; if (actTo.Length == 0) actTo = act.sActTo;
            var actCc = act.sActCc;
            var actFrom = act.sActFromEmail ?? ""; if (actFrom.Length == 0) actFrom = act.sActFrom;
            var fromPersonId = act.CreatedByPersonId ?? 0;
            // Anyone in this combined list already received the message itself, so the approver,
            // solver and subscriber loops skip them.
            var mailAddressList = helper.CombineMailAddressList(actTo, actCc, actFrom);
            // liActFromPersonId is non-null here because of the earlier return.
            bool isApprovalAuthority = personRightsService.IsTicketApprovalAuthority(act.liActFromPersonId.Value, ticket.iHdTicketId);

            //approval authority
            if (ticket.ApprovalId is not null && !isApprovalAuthority)
            {
                // Approvers are added only when the ticket is under approval and the sender is not
                // one of them. Each approver is skipped when the address is invalid, is a section
                // mailbox, is already on the act, or belongs to the act's creator
                // (CreatedByPersonId, not the sender).
                IEnumerable<tPerson> approvalAuthorities = ticketRepository.GetApprovalAuthorities(ticket.iHdTicketId, false);
                foreach (var approver in approvalAuthorities)
                {
                    var approverAddress = helper.TryMailAddress(approver.sPersonEmail, approver.sPerson);
                    if (approverAddress != null && !sectionService.IsSectionEmail(approverAddress.Address) && !helper.ContainsMailAddress(mailAddressList, approverAddress.Address) && fromPersonId != approver.iPersonId)
                    {
                        message.To.Add(approverAddress);
                    }
                }
            }

            //ticket solver
            if (act.liActFromPersonId == ticket.liHdTicketSolverPersonId || (ticket.ApprovalId is not null && isApprovalAuthority))
            {
                // Direct forwarding to the requester needs the setting, a valid requester address
                // and an act addressed to the section mailbox. Because of the ?? false, a missing
                // person record blocks it just like a disabled account.
                if (propertyRepository.ServiceDesk_ForwardMessagesToRequester.Value)
                {
                    var userAddress = helper.TryMailAddress(ticket.sHdTicketUserEmail, ticket.sHdTicketUser);
                    if (userAddress != null && helper.ContainsMailAddress(actTo, sectionAddress.Address)) // only act "from section" is forwarded directly to ticket requester
                        if (!person?.bPersonAccountDisabled ?? false)
                        {
                            // The membership test is a case-insensitive substring match on the raw
                            // To and Cc texts.
                            var sActTo = act.sActTo?.ToLower() ?? "";
                            var sActCc = act.sActCc?.ToLower() ?? "";
                            if (!sActTo.Contains(userAddress.Address.ToLower()) && !sActCc.Contains(userAddress.Address.ToLower()))
                            {
                                message.To.Add(userAddress);
                                string value;
                                // A display name such as Team "B" becomes "Team ""B""" followed by
                                // the address in angle brackets; without a name only the bare
                                // address is used.
                                if (userAddress.DisplayName != null && userAddress.DisplayName.Length > 0) value = string.Format("\"{0}\" <{1}>", userAddress.DisplayName.Replace("\"", "\"\""), userAddress.Address); else value = userAddress.Address;
                                // The stored To text becomes the lowercased original plus "; " and
                                // the requester, so an empty To yields a leading separator.
                                act.sActTo = sActTo + "; " + value;
                                actRepository.Update(act); // suppress sending the same e-mail from MSGraph API after message is enqueued to Graph API
                            }
                        }
                }
            }

            // This second requester path applies only to the solver in mode -1. Since the first
            // path already appended the requester to act.sActTo, the To check below sees it and
            // the requester is not added twice.
            var notifySolvers = true;
            if (act.liActFromPersonId == ticket.liHdTicketSolverPersonId && sendNewMessageNotification == -1)
            {
                var userAddress = helper.TryMailAddress(ticket.sHdTicketUserEmail, ticket.sHdTicketUser);
                if (userAddress != null)
                    if (propertyRepository.ServiceDesk_ForwardMessagesToRequester.Value)
                    {
                        if (!person?.bPersonAccountDisabled ?? false)
                        {
                            var sActTo = act.sActTo?.ToLower() ?? "";
                            var sActCc = act.sActCc?.ToLower() ?? "";
                            var addCCaddress = true;
                            var sUserEmail = userAddress.Address.Trim();
                            var sFromEmail = (act.sActFromEmail ?? "").Trim();
                            // The requester is not added when they are the act's sender or already
                            // in To or Cc, and never when their address is a section mailbox.
                            if (sUserEmail.ToLower() == sFromEmail.ToLower()) addCCaddress = false; //to act from (system directly can send email to person)
                            if ((sActTo.Contains(sUserEmail.ToLower()) || sActCc.Contains(sUserEmail.ToLower()))) addCCaddress = false; // in To or Copy address list from FE
                            if ((!sectionService.IsSectionEmail(userAddress.Address) && addCCaddress))
                            {
                                message.To.Add(userAddress);
                            }
                            // Solvers are skipped whenever the requester exists with an enabled
                            // account, even if the requester was not added; a missing person
                            // record, a disabled account or the setting being off lets solvers be
                            // notified.
                            notifySolvers = false;
                        }
                    }
            }

            if (notifySolvers)
            {
                // The condition is raw SQL text passed to the ticket service. By default only
                // people with the per-section notify flag qualify, and -2 replaces it with an
                // always-true condition.
                string sqlCondition = "bHdSectionPersonNotifySolverOnNewMessageReceived = 1";
                if (sendNewMessageNotification == -2) sqlCondition = "1 = 1";
                IEnumerable<tPerson> solvers = ticketService.GetTicketSolverOrOperators(sqlCondition, actId);
                foreach (var solver in solvers)
                {
                    var solverAddress = helper.TryMailAddress(solver.sPersonEmail, solver.sPerson);
                    // Uses the same skip rules as the approver loop: invalid address, already on
                    // the act, the act's creator, or a section mailbox.
                    if (solverAddress != null && !helper.ContainsMailAddress(mailAddressList, solverAddress.Address) && fromPersonId != solver.iPersonId && !sectionService.IsSectionEmail(solverAddress.Address))
                    {
                        message.To.Add(solverAddress);
                    }
                }
            }
            
            // With no recipients the main mail is skipped, but subscribers are still notified.
            if (message.To.Count == 0)
            { 
                NotifySubscribersOnMessageSent(act, ticket, section, attachments);                
                return;
            }
            var timezone = sectionService.GetTimeZoneWithFallback(section);
            // Here the language is the section default, not a recipient's locale, because one mail
            // goes to many people.
            var culture = helper.GetCultureInfo(section.DefaultLanguageId);
            using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(culture);
            var htmlBody = act.ActHtml;
            var quoteMessage = helper.GetOriginalMessage(act, timezone, culture.DateTimeFormat, includeDocuments: true);
            // The ticket's starting act must exist; otherwise this throws only after all
            // recipients have been collected.
            var startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0) ?? throw new ArgumentException(Localization.ActDoesNotExist);
            var notificationModel = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
            // The custom template named NotifySolverOnNewMessageReceived is tried first. A false
            // result means it was not applied, and the default text with a ticket link is used
            // instead. Null quote or body text is passed as empty.
            if (!ComposeCustomNotification(ref message, "NotifySolverOnNewMessageReceived", quoteMessage ?? "", htmlBody ?? "", act, culture, notificationModel, ticket, startingAct, timezone))
            {
                // send default mail message
                var plainText = string.Format(Localization.ForwardMessage, ticket.sHdTicketMessageTag);
                string htmlText = string.Format(helper.GetHtmlFriendly(Localization.ForwardMessage), StringLib.CreateHtmlLink(propertyRepository.WebAppUrl.Value + "/Ticket/" + ticket.iHdTicketId.ToString(), ticket.sHdTicketMessageTag));
                message = ComposeSystemNotification(act, ticket, attachments, message, quoteMessage, htmlText, plainText, timezone, culture);
            }
            message.Headers.Add("Auto-Submitted", "auto-generated"); // do not save xDocAddReply tag
            message.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated"); // do not save to ticket
            helper.AddXMimerexMessageIdHeader(ref message);
            helper.SendEmail(message);
            // Subscribers are notified after the main mail, so they get a notice on both the
            // sending path and the early-return path.
            NotifySubscribersOnMessageSent(act, ticket, section, attachments);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Builds one message per subscriber in that subscriber's own language and time zone, and
        /// sends all of them in one SendEmails call at the end. The dictionary is keyed by address,
        /// so a subscriber listed twice gets a single message. Approvers of an approval ticket and
        /// people already on the act are skipped.
        /// </summary>
        private void NotifySubscribersOnMessageSent(tAct act, tHdTicket ticket, tHdSection section, IEnumerable<tDocument> documents)
        {
            var actTo = act.sActToEmail ?? ""; if (actTo.Length == 0) actTo = act.sActTo;
            var actCc = act.sActCc;
            var actFrom = act.sActFromEmail ?? ""; if (actFrom.Length == 0) actFrom = act.sActFrom;
            var mailAddressList = helper.CombineMailAddressList(actTo, actCc, actFrom);
            var url = propertyRepository.WebAppUrl.Value;
            var allSubscribers = subscriberRepository.GetForAct(act.iActId, false);
            var messages = new Dictionary<string, MailMessage>();
            // Approvers are loaded once and checked per subscriber by person id.
            var allApprovers = ticketRepository.GetApprovalAuthorities(ticket.iHdTicketId, false);

            foreach (var user in allSubscribers)
            {
                var timezone = personService.GetTimeZoneWithFallback(user);
                var culture = helper.GetCultureInfo(user.iPersonLocaleId);
                if (ticket.ApprovalId == null || !allApprovers.Any(x => x.iPersonId == user.iPersonId)) //don't send email to approver of ticket - he has potentialy approved ticket
                    using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                    {
                        var message = new MailMessage();
                        var address = helper.TryMailAddress(section.sHdSectionEmail);
                        // Unlike the public methods, an invalid section address does not stop
                        // sending; the From field is simply left unset.
                        if (address != null) message.From = address;
                        var personTo = helper.TryMailAddress(user.PersonEmail, user.sPerson);
                        if (personTo != null && !messages.ContainsKey(personTo.Address) && !helper.ContainsMailAddress(mailAddressList, personTo.Address))
                            //if user is in "to" or "cc", don't send him email notification
                        {
                            message.To.Add(personTo);
                            var htmlText = "";
                            message.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                            // The plain-text body uses the link built with true, and the HTML body
                            // uses the one built with false.
                            var cancelTicketSubscriptionEmail = helper.CreateCancelNotificationsLink(user.iPersonId, ticket.iHdTicketId, false);
                            var cancelTicketSubscriptionEmailLink = helper.CreateCancelNotificationsLink(user.iPersonId, ticket.iHdTicketId, true);

                            var extractedBodyHtml = helper.GetOriginalMessageHtml(act, timezone, culture.DateTimeFormat, includeDocuments: true);
                            var messageInPlaintext = act.mActNotice;

                            // When no HTML can be extracted from the act, its plain notice text is
                            // used as the body to insert.
                            if (string.IsNullOrEmpty(extractedBodyHtml))
                                extractedBodyHtml = messageInPlaintext;

                            // Filled through ref by InsertHtmlIncludingPictures with the pictures
                            // it embeds, then passed to AddContentToEmail together with the act's
                            // documents.
                            var attachments = new List<Common.Model.Attachment>();
                            // The plain-text body is the intro line with the ticket tag, the act
                            // notice and the subscription note, separated by newlines.
                            htmlText = string.Format(Localization.SubscribeMessageWasSent, ticket.sHdTicketMessageTag);
                            htmlText += Environment.NewLine;
                            htmlText += messageInPlaintext;
                            htmlText += Environment.NewLine;
                            htmlText += string.Format(Localization.SubscribeWhyAmIGettingThis, cancelTicketSubscriptionEmailLink);

                            // The HTML body runs: head, intro with the ticket link, the act body,
                            // a rule, the italic subscription note, and the closing markup.
                            string bodyHtml = helper.GetClearHtmlHead();
                            bodyHtml += string.Format(helper.GetHtmlFriendly(Localization.SubscribeMessageWasSent), StringLib.CreateHtmlLink(url + "/Ticket/" + ticket.iHdTicketId.ToString(), ticket.sHdTicketMessageTag));

                            bodyHtml = helper.InsertHtmlIncludingPictures(bodyHtml, StringLib.ExtractBody(extractedBodyHtml), messageInPlaintext,
                                act.iActId, ref attachments, true);

                            bodyHtml += "<br /><hr noshade class=\"quoted_message_line\"><i>";
                            bodyHtml += string.Format(Localization.SubscribeWhyAmIGettingThis, cancelTicketSubscriptionEmail);
                            bodyHtml += "</i>";
                            bodyHtml += helper.GetHtmlEnd();
                            helper.AddContentToEmail(ref message, htmlText, bodyHtml, attachments, documents);
                            helper.AddXMimerexMessageIdHeader(ref message);

                            // The ContainsKey check above keeps Add from throwing on a repeated
                            // address.
                            messages.Add(personTo.Address, message);
                        }
                    }
            }

            // With no eligible subscribers the dictionary is empty and nothing is queued.
            helper.SendEmails(messages);
        }
        #endregion
    }
}
