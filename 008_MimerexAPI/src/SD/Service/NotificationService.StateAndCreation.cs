/*
 * Sends email notifications for three ticket events: a state change, the resolution of a ticket
 * linked to others by relation type 2 or 4, and the creation of a ticket. Each public method loads
 * the ticket and passes the event to teamsNotificationService. It then stops unless smtpService
 * reports that email sending is configured. Each mail is built under a thread culture switched to
 * the recipient's locale, so localized strings follow that person. The shared helper fills the
 * sender, the bodies, the attachments and the X-Mimerex message-id header. For new tickets, the
 * requester's mail goes through NotifyRequester, which also stores the sent mail as a new act on
 * the ticket.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
using Rebex.Security.Certificates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using Mimerex.API.SD.Exceptions;
using QRCoder;
using Mimerex.API.SD.Repository;
using Mimerex.Global;

namespace Mimerex.API.SD.Service
{
    public partial class NotificationService : ServiceBase, INotificationService
    {
        public void NotifyOnTicketStateChange(int ticketId, int? actId = null, bool isAfterApproval = false, int? stateId = null)
        {
            Log.Trace("{TicketId} {ActId} {IsAfterApproval} {StateId}", ticketId, actId, isAfterApproval, stateId);

            // An actId of 0 counts as absent, so activityId holds either null or a real act id for
            // the template, the attachments and the database update below.
            if (actId == 0) actId = null;
            int? activityId = actId;

            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            // A null or 0 stateId falls back to the ticket's current state. For example, stateId 0
            // on a ticket in state 5 renders the template for state 5.
            if (stateId == null || stateId.Value == 0) {
                stateId = ticket.TicketStateId;
            }
            var state = ticketStateService.GetById(stateId.Value);   
            // A state that is missing, or whose SendNotificationForRequester is false, ends the
            // call before any notification, including the Teams one.
            if (!(state?.SendNotificationForRequester ?? false)) return;

            // The Teams notification goes out before the SMTP check, so it is still sent when
            // email is not configured.
            teamsNotificationService.NotifyOnTicketStateChange(ticket);

            if (!smtpService.IsSendingEmailsConfigured()) return;

            actId ??= ticket.liHdTicketStartingActId;
            // The recipients are the ticket's subscribers. The requester is added only when no
            // subscriber has the same iPersonId, so the requester gets a single mail. A guest
            // person is used when the requester has no person record but the ticket has a guest
            // requester.
            var receivers = subscriberRepository.GetForTicket(ticketId).ToList();
            var requester = personRepository.GetByIdForNotification(ticket.liHdTicketUserPersonId, false);
            if (requester == null && ticketRequesterUrlService.IsGuestRequester(ticketId))
                requester = personRepository.GetGuest();
            if (requester != null && receivers.All(u => u.iPersonId != requester.iPersonId))
                receivers.Add(requester);
            // The module activation check runs once, before the loop, and is reused for every
            // receiver.
            var isEnabledCsatModule = activationKeyService.IsModuleActivated(2290);

            foreach (var receiver in receivers)
            {
                // Disposing the using variable at the end of each iteration restores the thread
                // language, so the next receiver starts from the original culture.
                var culture = helper.GetCultureInfo(receiver?.iPersonLocaleId);
                using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(culture);
                var mail = new MailMessage
                {
                    Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag),
                };
                // From is set only when the section email parses into an address; otherwise the
                // message keeps its default sender.
                if (helper.TryMailAddress(section.sHdSectionEmail, null) is { } sectionMailAddress) {
                    mail.From = sectionMailAddress;
                }
                var attachments = new List<Common.Model.Attachment>();
                var head = helper.GetClearHtmlHead();
                string standardizedStateBody;

                // The template is rendered per receiver with that receiver's culture LCID, so each
                // person gets the text in their own language.
                var html = ticketService.GetChangeStateTemplate(ticketId, stateId.Value, culture.LCID, true, null, isAfterApproval, activityId);
                // Activities referenced inside the rendered HTML contribute their attachments,
                // together with those of activityId.
                var activityIds = helper.GetDataActIdsFromMessage(html);

                // This combined head plus HTML, with CRLF turned into <br />, is used only for the
                // feedback placeholder removal and for the database update of an existing
                // notification.
                var content = head; // head + html
                content += html;
                content = content.Replace("\r\n", "<br />");

                if (activityId != null) {
                    helper.SetAttachments(mail, activityId.Value);
                }

                foreach (int id in activityIds)
                {
                    helper.SetAttachments(mail, id);
                }
                {
                    // Embedded pictures are encoded from a copy of the HTML and appended to head,
                    // which from here on holds the HTML body. The plain-text body is stripped from
                    // it before the CRLF replacement, so the text version keeps its line breaks.
                    var refinedHtml = html;
                    head += helper.EncodeEmbeddedPictures(ref refinedHtml, ref attachments);
                    standardizedStateBody = Utils.HtmlUtils.StripHtml(head);
                    head = head.Replace("\r\n", "<br />");
                }

                LinkedResource? fbImage1 = null;
                LinkedResource? fbImage2 = null;
                var fbFormCompleted = false;

                // The satisfaction feedback part is added only to the mail of the ticket's
                // requester, and only when the module checked above is active.
                var isRequester = receiver.iPersonId == ticket.liHdTicketUserPersonId;
                if (isRequester && isEnabledCsatModule)
                {
                    (fbImage1, fbImage2) = helper.SatisfactionFeedbackHelper();
                    // ProcessFeedback edits both bodies by reference and reports whether the form
                    // was added. The two image content ids are passed so the HTML can reference
                    // the linked images.
                    helper.ProcessFeedback(ticketId, ref standardizedStateBody, ref head, out fbFormCompleted, fbImage1.ContentId.Id, fbImage2.ContentId.Id);
                    content = content.Replace(TemplateExtensions.Wrap("FeedbackGeneralForm"), "");
                }

                helper.AddContentToEmail(ref mail, standardizedStateBody, head, attachments);
                helper.AddXMimerexMessageIdHeader(ref mail);

                // The linked feedback images are attached only when the HTML body is non-empty and
                // ProcessFeedback reported the form as completed.
                if (!string.IsNullOrEmpty(head) && fbFormCompleted)
                {
                    mail.Resources.Add(fbImage1!);
                    mail.Resources.Add(fbImage2!);
                }

                // The requester's address is resolved through the ticket; everyone else's comes
                // from their person record.
                var address = isRequester
                    ? helper.TryGetRequesterMailAddressForNotification(ticketId)
                    : helper.TryMailAddress(receiver.PersonEmail, receiver.sPerson);
                // An address that matches a section mailbox is skipped, so the desk never mails
                // its own section address.
                if (address != null && !sectionService.IsSectionEmail(address.Address))
                {
                    mail.To.Add(address);
                    if (isRequester)
                    {
                        // Participants other than the requester are added to the To list of the
                        // requester's mail only, not to the subscribers' mails.
                        foreach (var participant in ticketParticipantRepository.GetExceptRequester(ticketId))
                        {
                            if (helper.TryMailAddress(participant.PersonEmail, participant.sPerson) is { } participantMailAddress)
                            {
                                mail.To.Add(participantMailAddress);
                            }
                        }

                        // Without an activity id, a new notification record is saved. With one,
                        // the existing record for that act is updated with the rendered content
                        // and the recipient list.
                        if (activityId is null)
                        {
                            helper.SaveMailMessageNotificationToDb(mail, ticketId, true);
                        }
                        else
                        {
                            // With a single recipient, only the display name is stored. With
                            // several, each becomes "Name <address>" and they are joined by "; ",
                            // for example "A <a@x>; B <b@x>". The contained ';' then sets the
                            // multi-recipient flag to true.
                            var recipients = mail.To.Count == 1 ? mail.To.First().DisplayName : string.Join("; ", mail.To.Select(x => x.DisplayName + " <" + x.Address + ">"));
                            helper.UpdateMailNotificationInDb(activityId.Value, content, recipients, recipients.Contains(';'), mail);
                        } 
                    }
                    helper.SendEmail(mail);
                }
            }
        }

        public void NotifyOnChildOrBlocksResolvedTicket(int resolvedTicketId)
        {
            Log.Trace("{ResolvedTicketId}", resolvedTicketId);

            var resolvedTicket = ticketRepository.GetById(resolvedTicketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
            // The Teams notification is sent before the SMTP check, so it does not depend on email
            // being configured.
            teamsNotificationService.NotifyOnChildOrBlocksResolvedTicket(resolvedTicket);

            if (!smtpService.IsSendingEmailsConfigured()) return;

            var section = sectionRepository.GetById(resolvedTicket.liHdTicketHdSectionId);
            // These values are declared outside the loop and are overwritten only for relation
            // types 2 and 4.
            int descendantTicketId = 0;
            string descendantIdMessage = string.Empty;

            foreach (ResolvedTicketRelationsModel ticketRelation in ticketRelationRepository.GetTicketChildAndBlocksRelations(resolvedTicketId))
            {
                int relationTypeId = ticketRelation.RelationTypeId;
                string relationRequestId = ticketRelation.ResolvedTicketMessageTag;
                string relationTitle = ticketRelation.ResolvedTicketName;

                // For relation type 2, the ticket to notify about is BeginTicketId. For type 4, it
                // is EndTicketId. In both cases its message tag is taken from
                // RelatedTicketMessageTag.
                switch (relationTypeId)
                {
                    case 2:
                        descendantTicketId = ticketRelation.BeginTicketId;
                        descendantIdMessage = ticketRelation.RelatedTicketMessageTag;
                        break;
                    case 4:
                        descendantTicketId = ticketRelation.EndTicketId;
                        descendantIdMessage = ticketRelation.RelatedTicketMessageTag;
                        break;
                }

                if (relationTypeId != 2 && relationTypeId != 4)
                    continue;

                // A relation whose related ticket has no message tag produces no mail.
                if (string.IsNullOrEmpty(descendantIdMessage))
                    continue;

                var descendantTicket = ticketRepository.GetById(descendantTicketId);
                // These open child and blocked counts for the notified ticket are filled into the
                // localized sentence.
                int openChildTicketCount = ticketRelationRepository.GetOpenChildTicketCount(descendantTicketId);
                int openBlockedTicketCount = ticketRelationRepository.GetOpenBlockedTicketCount(descendantTicketId);
                // Both links are built from the web app URL: one to the resolved ticket, and one
                // to the relations tab of the notified ticket.
                string hrefResolvedTicketUrl = propertyRepository.WebAppUrl.Value + "/Ticket/" + resolvedTicketId;
                string hrefRelationTicketsUrl = propertyRepository.WebAppUrl.Value + "/Ticket/Index/" + descendantTicketId + "?tab=relations";
                // The recipients are the solvers or operators for the notified ticket's starting
                // act (0 when it has none), joined with that ticket's subscribers. Union drops
                // repeated elements by default equality.
                var solverAssignedTicketPersons = ticketService
                    .GetTicketSolverOrOperators("1 = 1", descendantTicket.liHdTicketStartingActId ?? 0, false)
                    .Union(subscriberRepository.GetForTicket(descendantTicketId));

                // The mails are keyed by address, so each address gets at most one mail per
                // relation, even if several persons share it.
                var mailsForRecipiens = new Dictionary<string, MailMessage>();

                foreach (var person in solverAssignedTicketPersons)
                {
                    using var changedCulture = LanguageUtil.ChangeThreadLanguageTemporarily(helper.GetCultureInfo(person?.iPersonLocaleId));
                    var mail = new MailMessage();

                    if (helper.TryMailAddress(section.sHdSectionEmail, null) is { } mailAddressSender)
                    {
                        mail.From = mailAddressSender;
                    }

                    // A mail object is created for every person, but it is kept only when the
                    // person's email parses and its address is not already keyed.
                    if (helper.TryMailAddress(person.sPersonEmail, person.sPerson) is { } mailAddress && !mailsForRecipiens.ContainsKey(mailAddress.Address))
                    {
                        mail.To.Add(mailAddress);
                        // The subject combines the related ticket's tag and name. When it is
                        // longer than MessageLengthLimit, only the first MessageLengthLimit
                        // characters are kept.
                        mail.Subject = string.Format(Localization.ParamParam, descendantIdMessage, ticketRelation.RelatedTicketName);
                        mail.Subject = mail.Subject.Length > MessageLengthLimit ? mail.Subject.Remove(MessageLengthLimit) : mail.Subject;
                        // The plain text shows the resolved ticket's request id in parentheses,
                        // followed by the two URLs on new lines. The HTML version below turns the
                        // same id and the word for relations into links instead.
                        string body = ticketRelation.RelationTypeId == 2
                            ? string.Format(Localization.NotifySolverOnParentTicketWhenChildHdTicketSubordinateResolved, relationTitle, "(" + relationRequestId + ")", openChildTicketCount, openBlockedTicketCount, Localization.Relations)
                            : string.Format(Localization.NotifySolverOnParentTicketWhenChildHdTicketBlockedResolved, relationTitle, "(" + relationRequestId + ")", openChildTicketCount, openBlockedTicketCount, Localization.Relations);
                        body += "\n" + hrefResolvedTicketUrl;
                        body += "\n" + hrefRelationTicketsUrl;
                        string htmlContent = helper.GetClearHtmlHead();
                        htmlContent += string.Format(helper.GetHtmlFriendly(ticketRelation.RelationTypeId == 2
                            ? Localization.NotifySolverOnParentTicketWhenChildHdTicketSubordinateResolved
                            : Localization.NotifySolverOnParentTicketWhenChildHdTicketBlockedResolved, true), relationTitle, "(" + StringLib.CreateHtmlLink(hrefResolvedTicketUrl, relationRequestId) + ")", openChildTicketCount, openBlockedTicketCount, StringLib.CreateHtmlLink(hrefRelationTicketsUrl, Localization.Relations));
                        // Closing tags end the HTML document that GetClearHtmlHead started.
                        htmlContent += "</td></tr></table></body></html>";
                        htmlContent = htmlContent.Replace("\r\n", "<br />");

                        helper.AddContentToEmail(ref mail, body, htmlContent);
                        helper.AddXMimerexMessageIdHeader(ref mail);
                        mailsForRecipiens.Add(mailAddress.Address, mail);
                    }
                }

                // All mails for one relation are sent together, after every recipient has been
                // processed.
                helper.SendEmails(mailsForRecipiens);
            }
        }

        public void NotifyOnTicketCreated(int actId, bool notifyUser, bool notifySolvers = true)
        {
            Log.Trace("{ActId} {NotifyUser} {NotifySolvers}", actId, notifyUser, notifySolvers);

            var act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(actId));
            var ticket = ticketRepository.GetById(act.liActHdTicketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
            
            // Only TeamsNotificationException is caught and logged here, so a Teams failure of
            // that type still lets the email notifications run. Other exceptions propagate.
            try
            {
                teamsNotificationService.NotifyOnTicketCreated(act, ticket, notifyUser, notifySolvers);
            }
            catch (TeamsNotificationException e)
            {
                Log.Error(e.Message);
            }
            // Email work is skipped when neither the user nor the solvers should be notified, or
            // when email sending is not configured.
            if ((!notifyUser && !notifySolvers) || !smtpService.IsSendingEmailsConfigured()) 
                return;

            // A ticket without a starting act is looked up with id 0. The call throws when that
            // lookup returns null.
            var startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0) ?? throw new ArgumentException(Localization.ActDoesNotExist);
            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            var sla = slaRepository.GetById(ticket.liHdTicketSlaId);

            if (notifyUser)
            {
                NotifyRequester(act, ticket, startingAct, section, sla);
            }
            if (notifySolvers)
            {
                // Solvers are mailed only when the ticket has no approval, no solver person and no
                // solver group role.
                if (ticket.ApprovalId == null && ticket.liHdTicketSolverPersonId == null && ticket.SolverGroupRoleId == null)
                {
                    if (act.liActFromPersonId != ticket.liHdTicketSolverPersonId)
                    {
                        NotifySolvers(act, ticket, startingAct, section, sla);
                    }
                }
            }
        }

        private void NotifyRequester(tAct act, tHdTicket ticket, tAct startingAct, tHdSection section, tSla sla)
        {
            int actId = act.iActId;
            int ticketId = ticket.iHdTicketId;
            int personId = ticket.liHdTicketUserPersonId;
            var person = personRepository.GetById(personId);
            var personSettings = sectionRepository.GetSettingsForPerson(ticket.liHdTicketHdSectionId, personId);

            // The requester is not mailed when the ticket has no user email, when the act's
            // Auto-Submitted value is non-empty and does not start with "no" in any letter case,
            // or when the person has no section settings or has creation notices turned off. The
            // mail is also skipped when the repository's count for the last day plus this ticket
            // exceeds 30. For example, 29 gives 30 and the mail is sent; 30 gives 31 and it is
            // skipped.
            if (string.IsNullOrWhiteSpace(ticket.sHdTicketUserEmail) ||
                (!string.IsNullOrWhiteSpace(act.sActAutoSubmitted) && !act.sActAutoSubmitted.ToLower().StartsWith("no")) ||
                (personSettings == null || !personSettings.bHdSectionPersonNotifyUserOnHdTicketCreated || ticketRepository.GetCreatedTicketCountByUserInLastDay(ticketId) + 1 > 30))
                return;

            var culture = helper.GetCultureInfo(person?.iPersonLocaleId);
            using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(culture);
            var languageCode = culture.LCID;
            var mail = new MailMessage();
            // A missing profile value becomes -1, so only an explicit 0 turns off the email.
            var notifyByEmailNumber = profileValueService.Get(person.iPersonId, "Software\\ALC\\Service Desk\\SendNotificationByEmail")?.IntValue ?? -1;
            if (helper.TryMailAddress(section.sHdSectionEmail, null) is { } sectionMailAddress) { mail.From = sectionMailAddress; }
            // Disabled accounts get no To address, which makes the check below return.
            if (!person.bPersonAccountDisabled && notifyByEmailNumber != 0)
            {
                if (helper.TryMailAddress(ticket.sHdTicketUserEmail, ticket.sHdTicketUser) is { } mailAddress
                     && !sectionService.IsSectionEmail(mailAddress.Address))
                {
                    mail.To.Add(mailAddress);
                }
            }

            // The cast gives access to Count. Without a requester address nothing is sent, and
            // participants are not mailed either.
            if (((HeaderValueCollection)mail.To).Count <= 0)
                return;

            {
                // Participants are added only when their section settings enable the creation
                // notice.
                foreach (var participant in ticketParticipantRepository.GetWithSectionSettings(ticketId).Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketCreated))
                {
                    if (helper.TryMailAddress(participant.PersonEmail, participant.Person.sPerson) is { } participantMailAddress)
                    {
                        mail.To.Add(participantMailAddress);
                    }
                }

                string body = "";
                string content = "";
                LinkedResource? feedbackImage1 = null;
                LinkedResource? feedbackImage2 = null;

                (feedbackImage1, feedbackImage2) = helper.SatisfactionFeedbackHelper(); // získá první a druhý obrázek z obrázků totožných do emailu
                var notificationModel = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, languageCode);
                var timeZone = personService.GetTimeZoneWithFallback(person);

                // A custom notification for "NotifyUserOnHdTicketCreated" is tried first. When it
                // returns true, its subject, text and HTML are used, and the HTML end is appended.
                // The feedback flag is set only by this call.
                if (CustomNotification(
                        notificationModel,
                        act,
                        startingAct,
                        ticket,
                        culture,
                        "NotifyUserOnHdTicketCreated",
                        null,
                        null,
                        out var subject,
                        out var bodyS,
                        out string contentS,
                        out bool fbFormCompleted,
                        out bool isStandardizedNotificationSent,
                        timeZone,
                        feedbackImage1.ContentId.Id,
                        feedbackImage2.ContentId.Id,
                        true))
                {
                    mail.Subject = subject;
                    mail.Subject = mail.Subject.Length > MessageLengthLimit ? mail.Subject.Remove(MessageLengthLimit) : mail.Subject;
                    body = bodyS;
                    content = contentS;
                    content += helper.GetHtmlEnd();
                }
                else
                {
                    // The built-in text is used when no custom notification applies. It gives the
                    // request id, then the request page link if one exists, then the SLA
                    // deadlines, the section signature and the quoted original message.
                    mail.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                    var dateTimeFormat = personService.GetLanguage(person).DateTimeFormat;
                    var ticketDetailUrl = ticketRequesterUrlService.GetTicketDetailUrlForRequesterNotification(ticket.iHdTicketId);

                    // The plain text shows the bare message tag, while the HTML links the tag to
                    // the ticket detail page.
                    body = string.Format(Localization.YourRequestWasRecordedDotTheRequestIdIsParamDot, ticket.sHdTicketMessageTag);
                    content = helper.GetClearHtmlHead();
                    content += string.Format(helper.GetHtmlFriendly(Localization.YourRequestWasRecordedDotTheRequestIdIsParamDot),
                        "<a href=\"" + ticketDetailUrl + "\">" + ticket.sHdTicketMessageTag + "</a>");
                    body += Localization.AdditionalInfoInReplyToEmail;
                    content += Localization.AdditionalInfoInReplyToEmail;
                    body += Environment.NewLine;
                    content += "<br>";

                    if (ticketDetailUrl != null)
                    {
                        body += string.Format(Localization.StatusAndProgressCanBeObservedOnRequestPage, string.Empty, ": " + ticketDetailUrl);
                        content += string.Format(Localization.StatusAndProgressCanBeObservedOnRequestPage, "<a href=\"" + ticketDetailUrl + "\">", "</a>.");
                        body += Environment.NewLine;
                        content += "<br>";
                    }

                    var ticketState = ticketStateRepository.GetSlaPausingStates(ticketId, languageCode);

                    // The reaction and resolution sentences are added only when none of the SLA
                    // pausing states returned for the ticket has behavior id 1.
                    if (!ticketState.Where(s => s.TicketStateBehaviorId == 1).Any())
                    {
                        // The reaction deadline is computed from the ticket date, the SLA reaction
                        // hours and the SLA opening hours. It needs both values to be present.
                        if (sla.nSlaReactionHours.HasValue)
                        {
                            if (ticket.dHdTicket.HasValue)
                            {
                                // An ArgumentNullException during the deadline calculation is
                                // swallowed. The line break added before it may then stay without
                                // any deadline text.
                                try
                                {
                                    body += Environment.NewLine;
                                    content += "<br>";
                                    var reactionDeadline = helper.GetContactDeadline(ticket.dHdTicket.Value, sla.nSlaReactionHours.Value, sla.liOpeningHoursId);
                                    body += string.Format(Localization.WeWillInformYouNoLaterDot, reactionDeadline.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dateTimeFormat, true));
                                    content += helper.GetHtmlFriendly(string.Format(Localization.WeWillInformYouNoLaterDot, reactionDeadline.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dateTimeFormat, true)));
                                    // A trailing line break is added here only when no resolution
                                    // deadline sentence will follow, since that block adds its own
                                    // breaks.
                                    if (ticket.dHdTicketDeadline == null)
                                    {
                                        body += Environment.NewLine;
                                        content += "<br>";
                                    }
                                }
                                catch (ArgumentNullException)
                                {
                                }
                            }
                        }

                        if (ticket.dHdTicketDeadline.HasValue)
                        {
                            body += Environment.NewLine;
                            content += "<br>";
                            // The stored deadline is treated as UTC and shown in the requester's
                            // time zone, using the language's date and time format.
                            body += string.Format(Localization.TheRequestWillBeSolvedUntilParamDot, ticket.dHdTicketDeadline.Value.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dateTimeFormat, true));
                            content += helper.GetHtmlFriendly(string.Format(Localization.TheRequestWillBeSolvedUntilParamDot, ticket.dHdTicketDeadline.Value.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dateTimeFormat, true)));

                            helper.AppendDeadlineCanVaryMessagePart(ticketId, ref body, ref content, ticketState);
                            body += Environment.NewLine;
                            content += "<br>";
                        }
                    }

                    body += string.Format(Localization.BrThankYouForUsingOurServiceDotBrBrParamBr, section.sHdSection);
                    content += helper.GetHtmlFriendly(string.Format(Localization.BrThankYouForUsingOurServiceDotBrBrParamBr, section.sHdSection));

                    if (!string.IsNullOrEmpty(section.sHdSectionPhone))
                    {
                        body += string.Format(Localization.PhoneColonParamBr, section.sHdSectionPhone);
                        content += helper.GetHtmlFriendly(string.Format(Localization.PhoneColonParamBr, section.sHdSectionPhone));
                    }

                    body += Environment.NewLine;
                    // The original message is quoted with indentation when the act's author is the
                    // requester.
                    bool isQuoteIndent = act.liActFromPersonId == personId;
                    
                    var attachmentNames = helper.GetAttachmentNames(actId);
                    body += helper.GetOriginalMessage(act, timeZone, culture.DateTimeFormat, true, isQuoteIndent, attachmentNames);
                    content = content + "<br>" + helper.GetOriginalMessageHtml(act, timeZone, culture.DateTimeFormat, true, isQuoteIndent, attachmentNames);

                    content += "<br><br></td></tr></table></body></html>";
                    content = content.Replace("\r\n", "<br>");
                }

                if (!string.IsNullOrEmpty(act.sActMessageId))
                {
                    mail.Headers.Add("In-Reply-To", act.sActMessageId);
                    mail.Headers.Add("Auto-Submitted", "auto-replied");
                    mail.Headers.Add("X-Mimerex-Auto-Submitted", "auto-replied");
                }
                else
                {
                    mail.Headers.Add("Auto-Submitted", "auto-generated");
                    mail.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");
                }

                var attachments = new List<Common.Model.Attachment>();
                // Embedded pictures are turned into attachments, and content is replaced by the
                // returned HTML that references them.
                content = helper.EncodeEmbeddedPictures(ref content, ref attachments);
                helper.AddContentToEmail(ref mail, body, content, attachments);

                // A fresh MessageId is set before sending, so the stored act below carries the
                // same id as the sent mail.
                var mailId = new MessageId();
                mail.MessageId = mailId;
                helper.AddXMimerexMessageIdHeader(ref mail);

                if (!string.IsNullOrEmpty(content) && fbFormCompleted)
                {
                    mail.Resources.Add(feedbackImage1!);
                    mail.Resources.Add(feedbackImage2!);
                }

                helper.SendEmail(mail);

                // The sent mail is recorded as a new act. sActTo holds the full To list when there
                // are several recipients; otherwise it holds the ticket user's name.
                var newAct = new tAct
                {
                    dAct = DateTime.UtcNow,
                    liActHdTicketId = ticketId,
                    liActKindId = 1,
                    sAct = mail.Subject,
                    mActNotice = body,
                    ActHtml = content,
                    sActTo = mail.To.Count > 1 ? mail.To.ToString() : ticket.sHdTicketUser,
                    bNoCharge = false,
                    liActToPersonId = personId,
                    sActMessageId = mailId.ToString(),
                };
                if (string.IsNullOrEmpty(act.sAct))
                {
                    act.sActToEmail = ticket.sHdTicketUserEmail;
                }
                // The act is inserted after SendEmail, so if sending throws, no act is stored.
                actRepository.Insert(newAct);
            }
        }
    }
}
