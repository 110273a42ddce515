/*
 * Sends service desk notification emails about ticket openings and about incoming messages that
 * were rejected. NotifyOnTicketSolverOpen loads the act, the ticket, the starting act, the section
 * and the participants, and passes the event to the Teams service. If SMTP sending is configured,
 * it builds a localized email for the requester and opted-in participants, sends it, and then
 * calls NotifySubscribersOnTicketOpen, which repeats the pattern for each subscriber. Each message
 * body comes either from a custom template via CustomNotification or from built-in localized text,
 * rendered as plain text and HTML. NotifyUserOnMessageRejected replies to a sender who may not use
 * the section, quotes their message and marks the reply as automatic.
 */
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
using System.Text.RegularExpressions;
using System.Linq;
using Mimerex.API.Utils;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service;

public partial class NotificationService : ServiceBase, INotificationService
{
    #region Tickets request notification

    /// <summary>
    /// Missing act, ticket or starting act throw ArgumentException, but section and person lookups
    /// are not checked. Teams is notified before the SMTP check. When email sending is not
    /// configured, the method returns early and NotifySubscribersOnTicketOpen at the end is never
    /// reached, so subscribers get no Teams notice from this path either.
    /// </summary>
    public void NotifyOnTicketSolverOpen(int actId, string message, string htmlMessage)
    {
        Log.Trace("{ActId} {Message}", actId, message);

        var act       = actRepository.GetById(actId)                                        ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist, nameof(actId));
        var ticket    = ticketRepository.GetById(act.liActHdTicketId)                       ?? throw new ArgumentException(Resources.Localization.TicketDoesNotExist);
        // A null starting act id is looked up as 0; a null result from that lookup throws.
        var startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0)        ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist);
        var section   = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
        var participants = ticketParticipantRepository.GetWithSectionSettings(ticket.iHdTicketId);

        var requester = personRepository.GetById(ticket.liHdTicketUserPersonId);
        var requesterSettings = sectionRepository.GetSettingsForPerson(ticket.liHdTicketHdSectionId, ticket.liHdTicketUserPersonId);

        teamsNotificationService.NotifyOnTicketSolverOpen(ticket, actId, requesterSettings);

        if (!smtpService.IsSendingEmailsConfigured())
            return;

        // Messages are keyed by recipient address so one address is mailed once; in this method at
        // most one entry, the requester's, is ever added.
        var toSolvers = new Dictionary<string, MailMessage>();

        // Notify requester
        if (requesterSettings is { bHdSectionPersonNotifyUserOnHdTicketSolverOpen: true })
        {
            // Time zone and culture come from the requester, and the thread language is switched
            // only inside the using block, so localized resources below render in the requester's
            // language.
            var requesterIanaTimeZone = personService.GetTimeZoneWithFallback(requester);
            var requesterCultureInfo = helper.GetCultureInfo(requester.iPersonLocaleId);
            using (LanguageUtil.ChangeThreadLanguageTemporarily(requesterCultureInfo))
            {
                var mailMessage = new MailMessage();

                // Reads the requester's profile setting for email notifications; a missing value
                // becomes -1 through the null-coalescing on the next line.
                var connectionType = profileValueService.Get(requester.iPersonId, 
                    "Software\\ALC\\Service Desk\\SendNotificationByEmail", 
                    false)?.IntValue;
                var notificationType = connectionType ?? -1;

                if (helper.TryMailAddress(section.sHdSectionEmail) is { } senderMailAddress)
                    mailMessage.From = senderMailAddress;
                // Mail is composed only when all of these hold: the account is enabled, the
                // profile type is not OS, a requester address resolves for the ticket, and that
                // address is not already queued.
                if (!requester.bPersonAccountDisabled && notificationType != (int)ProfileService.NotificationsType.OS
                    && helper.TryGetRequesterMailAddressForNotification(ticket.iHdTicketId) is { } personMailAddress
                    && !toSolvers.ContainsKey(personMailAddress.Address))
                {
                    mailMessage.To.Add(personMailAddress);
                    // requester was loaded by this same id, so the check holds whenever the
                    // repository returned that person; participants who opted into this
                    // notification are then added as extra To recipients on the same message.
                    if (requester.iPersonId == ticket.liHdTicketUserPersonId)
                    {
                        foreach (var requesterProxySettings in participants.Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen))
                        {
                            var requesterProxyMailAddress = helper.TryMailAddress(requesterProxySettings.PersonEmail, requesterProxySettings.Person.sPerson);
                            if(requesterProxyMailAddress != null)
                            {
                                mailMessage.To.Add(requesterProxyMailAddress);
                            }
                        }
                    }
                    
                    // Pictures embedded in the HTML are collected into this list by the helper
                    // calls below and passed to AddContentToEmail.
                    var attachments = new List<Common.Model.Attachment>();

                    LinkedResource satisfactionFeedbackPicture = null;
                    LinkedResource satisfactionNeutralFeedbackPicture = null;
                    bool containsSatisfaction = false;
                    (satisfactionFeedbackPicture, satisfactionNeutralFeedbackPicture) = helper.SatisfactionFeedbackHelper();
                    
                    var ticketNotificationModel = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, requesterCultureInfo.LCID);
                    // CustomNotification returns true when a custom template produced subject and
                    // bodies; the starting act is passed for both act parameters, and a null
                    // message becomes an empty string.
                    if (CustomNotification(ticketNotificationModel, startingAct, startingAct, ticket, requesterCultureInfo,
                            "NotifyUserOnHdTicketSolverOpen", message ?? "", htmlMessage ?? "", out var subject, out var plainTextMessage,
                            out var htmlEmailMessage, out containsSatisfaction, out _,
                            requesterIanaTimeZone, satisfactionFeedbackPicture.ContentId.Id,
                            satisfactionNeutralFeedbackPicture.ContentId.Id, processFeedback: true))
                    {
                        mailMessage.Subject = subject;
                        // Subjects longer than MessageLengthLimit are cut to exactly that many
                        // characters, so a subject one character over the limit loses its last
                        // character.
                        mailMessage.Subject = mailMessage.Subject.Length > MessageLengthLimit
                            ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;

                        // Embedded pictures are extracted before the closing HTML is appended, and
                        // the rewritten HTML replaces the original.
                        htmlEmailMessage = helper.EncodeEmbeddedPictures(ref htmlEmailMessage, ref attachments);
                        htmlEmailMessage += helper.GetHtmlEnd();
                        helper.AddContentToEmail(ref mailMessage, plainTextMessage, htmlEmailMessage, attachments);
                        // The pictures are added only with a non-empty HTML body, since only HTML
                        // can reference them by content id. In this branch the act's attachments
                        // and the X-Mimerex message id header are not added, unlike the fallback
                        // branch.
                        if (!string.IsNullOrEmpty(htmlEmailMessage) && containsSatisfaction)
                        {
                            mailMessage.Resources.Add(satisfactionFeedbackPicture);
                            mailMessage.Resources.Add(satisfactionNeutralFeedbackPicture);
                        }
                    }
                    else
                    {
                        // Fallback when no custom template applies: built-in localized text plus a
                        // ticket table and a requester link.
                        var ticketUrl = ticketRequesterUrlService.GetTicketDetailUrlForRequesterNotification(ticket.iHdTicketId);
                        var ticketUrlText = ticketRequesterUrlService.GetTicketUrlTextForRequesterNotification(ticket.iHdTicketId);
                        mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                        plainTextMessage = Resources.Localization.YourRequestWasOpenDot;
                        // string.Format renders a null message as empty text, so the plain body
                        // still gets the reason heading.
                        plainTextMessage += string.Format(Resources.Localization.BrBrReasonColonBrParamBrBr, message);
                        plainTextMessage += Environment.NewLine;
                        // The plain-text table shows only the fields the section lists for users.
                        plainTextMessage += helper.GetTicketTable(ticketNotificationModel, helper.GetTicketFields(section.sHdSectionUserShowFields), requesterIanaTimeZone, requesterCultureInfo.DateTimeFormat);
                        plainTextMessage += ticketUrlText;

                        htmlEmailMessage = helper.GetClearHtmlHead();
                        htmlEmailMessage += helper.GetHtmlFriendly(Resources.Localization.YourRequestWasOpenDot);

                        const string htmlReason = "<span class=\"title_font\">";
                        // The HTML reason heading takes no parameter; the reason itself is
                        // inserted by InsertHtmlIncludingPictures, which receives both the HTML
                        // and the plain message.
                        htmlEmailMessage += htmlReason + helper.GetHtmlFriendly(Resources.Localization.BrBrReasonColonBrBrBr) + "</span>";

                        htmlEmailMessage = helper.InsertHtmlIncludingPictures(htmlEmailMessage, htmlMessage, message, actId, ref attachments);
                        htmlEmailMessage += helper.GetHtmlTicketTable(ticketNotificationModel, helper.GetTicketFields(section.sHdSectionUserShowFields),
                            requesterIanaTimeZone, requesterCultureInfo.DateTimeFormat, false, ticketUrl);
                        // Appends closing markup for the table, body and html elements after the
                        // ticket table.
                        htmlEmailMessage += "<br /><br /></td></tr></table></body></html>";
                        // Runs last so every CRLF in the assembled document, including inserted
                        // content, becomes an HTML line break.
                        htmlEmailMessage = htmlEmailMessage.Replace("\r\n", "<br />");

                        helper.SetAttachments(mailMessage, actId);
                        helper.AddContentToEmail(ref mailMessage, plainTextMessage, htmlEmailMessage, attachments);
                        helper.AddXMimerexMessageIdHeader(ref mailMessage);
                    }

                    // Add would throw on a duplicate key; the ContainsKey check in the condition
                    // above rules that out.
                    toSolvers.Add(personMailAddress.Address, mailMessage);
                }
            }
        }

        // Called even when no message was queued.
        helper.SendEmails(toSolvers);

        NotifySubscribersOnTicketOpen(actId, message, htmlMessage);
    }

    /// <summary>
    /// Notifies every subscriber of the act, each with a separately localized message; it also runs
    /// as the final step of NotifyOnTicketSolverOpen. The Teams notice is sent before the SMTP
    /// check, so it goes out even when email is off.
    /// </summary>
    public void NotifySubscribersOnTicketOpen(int actId, string message, string htmlMessage)
    {
        Log.Trace("{ActId} {Message}", actId, message);

        var act    = actRepository.GetById(actId)                                  ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist, nameof(actId));
        var ticket = ticketRepository.GetById(act.liActHdTicketId)                 ?? throw new ArgumentException(Resources.Localization.TicketDoesNotExist);

        teamsNotificationService.NotifySubscribersOnTicketOpen(actId, ticket);
        
        if (!smtpService.IsSendingEmailsConfigured())
            return;

        // GetValueOrDefault maps a missing starting act id to 0; a null lookup result throws.
        var startingAct = actRepository.GetById(ticket.liHdTicketStartingActId.GetValueOrDefault()) ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist);
        var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
        var subscribers = subscriberRepository.GetForAct(actId);

        var toSubscribers = new Dictionary<string, MailMessage>();
        foreach (var subscriber in subscribers)
        {
            var ianaTimeZone = personService.GetTimeZoneWithFallback(subscriber);
            var cultureInfo = helper.GetCultureInfo(subscriber.iPersonLocaleId);
            using (LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo))
            {
                var mailMessage = new MailMessage();
                if (helper.TryMailAddress(section.sHdSectionEmail) is { } senderMailAddress)
                    mailMessage.From = senderMailAddress;

                // A subscriber whose address already has a queued message is skipped, so duplicate
                // addresses get one email.
                if (helper.TryMailAddress(subscriber.PersonEmail, subscriber.sPerson) is { } personMailAddress
                    && !toSubscribers.ContainsKey(personMailAddress.Address))
                {
                    mailMessage.To.Add(personMailAddress);

                    string plainTextMessage;
                    string subscribe = "";
                    // The link built with false is placed in the HTML footer, and the one with the
                    // default argument in the plain-text footer.
                    string cancelFromAct = helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId, false);
                    string cancelFromUser = helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId);
                    var attachments = new List<Common.Model.Attachment>();

                    var ticketNotificationModel = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, cultureInfo.LCID);
                    // Null picture ids are passed and the satisfaction flag is discarded, so
                    // subscriber messages never carry the feedback pictures.
                    if (CustomNotification(ticketNotificationModel, startingAct, startingAct, ticket, cultureInfo,
                            "NotifyUserOnHdTicketSolverOpen", message ?? "", htmlMessage ?? "", out var subject, out plainTextMessage,
                            out var htmlEmailMessage, out _, out _,
                            ianaTimeZone, null, null, processFeedback: true))
                    {
                        mailMessage.Subject = subject;
                        mailMessage.Subject = mailMessage.Subject.Length > MessageLengthLimit
                            ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;
                        // The plain-text part sent at the end is subscribe, not plainTextMessage,
                        // so in this branch it holds the footer with the plain-text cancel link.
                        subscribe = "";
                        subscribe += "\n\n" + string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, cancelFromUser);

                        // Constructing HTML version
                        htmlEmailMessage += "<br /><hr noshade class=\"quoted_message_line\"><i>" + string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, cancelFromAct) + "</i>";
                        htmlEmailMessage = helper.EncodeEmbeddedPictures(ref htmlEmailMessage, ref attachments);
                        htmlEmailMessage += helper.GetHtmlEnd();
                    }
                    else
                    {
                        mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                        // In the fallback branch the whole plain-text body is built in subscribe:
                        // the heading with the ticket tag, the reason, the table and the footer.
                        subscribe = string.Format(Resources.Localization.SubscribeTicketWasOpened, ticket.sHdTicketMessageTag);
                        subscribe += string.Format(Resources.Localization.BrBrReasonColonBrBrBr, message ?? "");
                        // The plain-text table uses the section's user fields, while the HTML
                        // table below uses all fields.
                        subscribe += helper.GetTicketTable(ticketNotificationModel, helper.GetTicketFields(section.sHdSectionUserShowFields), ianaTimeZone, 
                            cultureInfo.DateTimeFormat);
                        subscribe += string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, cancelFromUser);

                        htmlEmailMessage = helper.GetClearHtmlHead();
                        htmlEmailMessage += helper.GetHtmlFriendly(string.Format(Resources.Localization.SubscribeTicketWasOpened, ticket.sHdTicketMessageTag));

                        const string htmlReason = "<span class=\"title_font\">";
                        htmlEmailMessage += htmlReason + helper.GetHtmlFriendly(Resources.Localization.BrBrReasonColonBrBrBr) + "</span>";
                        htmlEmailMessage = helper.InsertHtmlIncludingPictures(htmlEmailMessage, htmlMessage, message, actId, ref attachments);
                        htmlEmailMessage += helper.GetHtmlTicketTable(ticketNotificationModel, TicketField.AllFields, ianaTimeZone, cultureInfo.DateTimeFormat);

                        htmlEmailMessage += "<br /><hr noshade class=\"quoted_message_line\"><i>";
                        htmlEmailMessage += string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, cancelFromAct);
                        // Only body and html are closed here, unlike the requester and solver
                        // messages.
                        htmlEmailMessage += "</i></body></html>";

                        // Converts every CRLF in the assembled HTML into a line break.
                        htmlEmailMessage = htmlEmailMessage.Replace("\r\n", "<br />");
                    }

                    // Applied in both branches: the act's attachments, the body content with
                    // collected pictures, and the message id header.
                    helper.SetAttachments(mailMessage, actId);
                    helper.AddContentToEmail(ref mailMessage, subscribe, htmlEmailMessage, attachments);
                    helper.AddXMimerexMessageIdHeader(ref mailMessage);
                    // Safe to Add because the address was checked as not yet present in the
                    // condition above.
                    toSubscribers.Add(personMailAddress.Address, mailMessage);
                }
            }
        }

        helper.SendEmails(toSubscribers);
    }

    // Replace each mention anchor with a clean <a href="mailto:EMAIL">TEXT</a> so the recipient
    // still sees a working link with the mentioned person's email address.
    private static string ConvertMimerexMentionsToOutlook(string html)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(html))
            return html;

        // The mention pattern must define a group named text, and the inner email pattern a group
        // named email, for the replacement below to work.
        return MimerexMentionRegex.Replace(html, match =>
        {
            var emailMatch = DataMentionEmailRegex.Match(match.Value);
            // A mention without a data-mention email keeps its original markup.
            if (!emailMatch.Success)
                return match.Value; // Cannot resolve email, leave unchanged

            var email = emailMatch.Groups["email"].Value;
            // The link text is trimmed, so spaces around the mention text are dropped.
            var text = match.Groups["text"].Value.Trim();
            // Email and text are inserted exactly as captured, with no further encoding.
            return $"<a href=\"mailto:{email}\">{text}</a>";
        });
    }
    
    /// <summary>
    /// Sends a single message to all main solvers who opted in to ticket-created notifications, in
    /// the section's default language and time zone. Nothing is sent when there are no solvers or
    /// no recipient ends up in To. An empty htmlMessage is replaced by the act's HTML content
    /// before templating.
    /// </summary>
    private void NotifyMainSolversOnTicketOpen(tAct act, tAct startingAct, tHdTicket ticket, tHdSection section, string message, string htmlMessage)
    {
        // The filter is passed to the repository as a condition string.
        var solvers = ticketRepository.GetMainSolvers(ticket.iHdTicketId, "bHdSectionPersonNotifySolverOnHdTicketCreated = 1");

        htmlMessage = string.IsNullOrEmpty(htmlMessage) ? helper.GetHtmlContent(act.ActHtml) : htmlMessage;
        
        if (solvers.Any())
        {
            var mailMessage = new MailMessage();
            var senderMailAddress = helper.TryMailAddress(section.sHdSectionEmail);
            if (senderMailAddress != null)
                mailMessage.From = senderMailAddress;
            // GetRecipients fills To from the solvers and reports containsEmail, which is negated
            // and passed to both ticket table builders below.
            helper.GetRecipients(solvers,  senderMailAddress, ref mailMessage, out var containsEmail);

            var attachments = new List<Common.Model.Attachment>();
            if (mailMessage.To.Count > 0)
            {
                var ianaTimeZone = sectionService.GetTimeZoneWithFallback(section);
                var cultureInfo = helper.GetCultureInfo(section.DefaultLanguageId);
                using (LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo))
                {
                    var ticketNotificationModel = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, cultureInfo.LCID);
                    // ComposeCustomNotification fills the message itself when a custom template
                    // applies; the built-in body is used only when it returns false.
                    if (!ComposeCustomNotification(ref mailMessage, "NotifySolverOnHdTicketOpen", message ?? "",
                            htmlMessage ?? "", act, cultureInfo, ticketNotificationModel, ticket, startingAct,
                            ianaTimeZone))
                    {

                        var ticketTable = helper.GetTicketTable(ticketNotificationModel, TicketField.AllFields, ianaTimeZone,
                            cultureInfo.DateTimeFormat, !containsEmail);
                        string htmlTicketTable = helper.GetHtmlTicketTable(ticketNotificationModel, TicketField.AllFields, ianaTimeZone,
                            cultureInfo.DateTimeFormat, !containsEmail);

                        mailMessage.Subject = string.Format(Resources.Localization.ParamParam, ticket.sHdTicketMessageTag, ticket.sHdTicket);
                        // Truncated to MessageLengthLimit characters, as for the other subjects.
                        mailMessage.Subject = mailMessage.Subject.Length > MessageLengthLimit ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;

                        var plainTextMessage = Resources.Localization.TheRequestWasOpenedSolverIsOutOfOffice;
                        plainTextMessage += string.Format(Resources.Localization.BrBrReasonColonBrParamBrBr, message);
                        plainTextMessage += Environment.NewLine;
                        plainTextMessage += ticketTable;
                        plainTextMessage += helper.GetTicketUrl(ticket.iHdTicketId);

                        var htmlEmailMessage = helper.GetClearHtmlHead();
                        htmlEmailMessage += helper.GetHtmlFriendly(Resources.Localization.TheRequestWasOpenedSolverIsOutOfOffice);

                        const string htmlReason = "<span class=\"title_font\">";
                        htmlEmailMessage += htmlReason + helper.GetHtmlFriendly(Resources.Localization.BrBrReasonColonBrBrBr) + "</span>";

                        htmlEmailMessage = helper.InsertHtmlIncludingPictures(htmlEmailMessage, htmlMessage, message, act.iActId, ref attachments);
                        htmlEmailMessage += htmlTicketTable;
                        htmlEmailMessage += "<br /><br /></td></tr></table></body></html>";
                        // Converts CRLF to HTML breaks across the whole assembled body.
                        htmlEmailMessage = htmlEmailMessage.Replace("\r\n", "<br />");

                        helper.AddContentToEmail(ref mailMessage, plainTextMessage, htmlEmailMessage, attachments);
                        helper.AddXMimerexMessageIdHeader(ref mailMessage);
                    }
                }

                // Sent whether the body came from the template or the fallback.
                helper.SendEmail(mailMessage);
            }

        }
    }
    
    #endregion

    /// <summary>
    /// Replies to the sender of a rejected incoming message, in that person's language if their
    /// email matches a known person, else the section default. Unlike the other methods, the SMTP
    /// check comes before the section lookup, so an unknown section does not throw when email is
    /// off.
    /// </summary>
    public void NotifyUserOnMessageRejected(int sectionId, String fromName, String fromEmail, String mailTo, String mailSent, string? mailMessageId,
        String mailSubject, String mailBody, String mailBodyHtml, System.Net.Mail.AttachmentCollection attachments)
    {
        Log.Trace("{SectionId} {FromName} {FromEmail} {MailTo} {MailSent} {MailMessageId} {MailSubject} {MailBody}", sectionId, fromName, fromEmail, mailTo, mailSent, mailMessageId, mailSubject, mailBody);

        if (!smtpService.IsSendingEmailsConfigured())
            return;

        var section = sectionRepository.GetById(sectionId)  ?? throw new ArgumentException(Resources.Localization.SectionDoesNotExist, nameof(sectionId));
            
        var person = personRepository.GetByEmail(fromEmail);

        var culture = helper.GetCultureInfo(person?.iPersonLocaleId ?? section.DefaultLanguageId);
        using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
        {
            var mailMessage = new MailMessage();

            // Each incoming attachment is copied into the reply, reading from the same stream.
            foreach (System.Net.Mail.Attachment att in attachments)
            {
                // Rewinds the stream so the copy starts at the beginning even if it was read
                // before.
                att.ContentStream.Seek(0, SeekOrigin.Begin);
                Rebex.Mail.Attachment attachment = new(att.ContentStream, att.Name, att.ContentType.MediaType);
                // Keeping the content id lets cid references in the quoted HTML still point to the
                // copied inline parts.
                attachment.ContentId = att.ContentId;
                mailMessage.Attachments.Add(attachment);
            }

            if (helper.TryMailAddress(section.sHdSectionEmail) is { } senderMailAddress)
                mailMessage.From = senderMailAddress;

            // If the sender address cannot be parsed, To stays empty.
            if (helper.TryMailAddress(fromEmail, fromName) is { } personMailAddress)
                mailMessage.To.Add(personMailAddress);

            // Prefixes RE: after TrimLeftResponseForward processes the subject, then truncates, so
            // the prefix counts toward MessageLengthLimit.
            mailMessage.Subject =  "RE: " + helper.TrimLeftResponseForward(mailSubject);
            mailMessage.Subject = mailMessage.Subject.Length > MessageLengthLimit ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;

            // Constructing plain text version
            var plainTextMessage = Resources.Localization.YourRequestWasRejectedBecauseYouAreNotPermittedToUseThisServiceDotBrBr;
            plainTextMessage += section.sHdSection;
            plainTextMessage += Environment.NewLine;

            // Constructing HTML version
            var htmlEmailMessage = helper.GetClearHtmlHead();
            htmlEmailMessage += helper.GetHtmlFriendly(Resources.Localization.YourRequestWasRejectedBecauseYouAreNotPermittedToUseThisServiceDotBrBr);
            // The section name follows the rejection text in both the plain and HTML versions.
            htmlEmailMessage = htmlEmailMessage + helper.GetHtmlFriendly(section.sHdSection) + "<br />";

            // Support phone
            if (!string.IsNullOrEmpty(section.sHdSectionPhone))
            {

                // The phone line is added only when the section has one, to both bodies.
                plainTextMessage += string.Format(Resources.Localization.PhoneColonParamBr, section.sHdSectionPhone);
                htmlEmailMessage += helper.GetHtmlFriendly(string.Format(Resources.Localization.PhoneColonParamBr, section.sHdSectionPhone)) + "<br />";
            }

            // Quote received message
            if (fromName.Length > 0)
                fromName += " ";
            // Name and email are decorated only for the quote: a name N and email E become "N "
            // and "[E]", giving "N [E]". The To address above was built from the undecorated
            // values.
            if (fromEmail.Length > 0)
                fromEmail = "[" + fromEmail + "]";

            plainTextMessage += Environment.NewLine;

            // Parameters fill From (name, bracketed email), Sent, To (section name plus bracketed
            // mailTo), Subject and Body. This uses mailBody before the line-ending normalization
            // below.
            plainTextMessage = plainTextMessage + string.Format(Resources.Localization.BrOriginalMessageBrFromColonParamParamBrSentColonParamBrToColonParamParamBrSubjectColonParamBrBrParamBrBr,
                fromName, fromEmail, mailSent, section.sHdSection + " ", "[" + mailTo + "]", mailSubject, mailBody);

            var htmlQuote = "<hr noshade style=\"border: 0;color: #B5C4DF;background-color: #B5C4DF;height:1px;\">";
            htmlQuote += "<span class=\"quoted_header_font\">";
            // Every quoted header value passes through GetHtmlFriendly before being placed in
            // HTML.
            htmlQuote = htmlQuote + "<b>" + helper.GetHtmlFriendly(Resources.Localization.From) + ": </b>" + helper.GetHtmlFriendly(fromName) + helper.GetHtmlFriendly(fromEmail) + "<br />";
            htmlQuote = htmlQuote + "<b>" + helper.GetHtmlFriendly(Resources.Localization.Sent) + ": </b>" + helper.GetHtmlFriendly(mailSent) + "<br />";
            htmlQuote = htmlQuote + "<b>" + helper.GetHtmlFriendly(Resources.Localization.To) + ": </b>" + helper.GetHtmlFriendly(mailTo) + "<br />";
            htmlQuote = htmlQuote + "<b>" + helper.GetHtmlFriendly(Resources.Localization.SubjectMail) + ": </b>" + helper.GetHtmlFriendly(mailSubject) + "<br />";
            htmlQuote += "</span><br /><span class=\"quoted_text_font\">";
            // Normalizes line endings in three steps: CRLF to LF first, so a CRLF is not turned
            // into two breaks, then lone CR to LF, then every LF to CRLF. For example
            // "a\rb\nc\r\nd" becomes "a\r\nb\r\nc\r\nd".
            mailBody = mailBody.Replace("\r\n", "\n");
            mailBody = mailBody.Replace("\r", "\n");
            mailBody = mailBody.Replace("\n", "\r\n");
            // The HTML body of the original message is quoted when present; otherwise the
            // normalized plain body is made HTML-friendly with CRLF turned into breaks.
            if (mailBodyHtml == null)
            {
                htmlQuote += helper.GetHtmlFriendly(mailBody).Replace("\r\n", "<br />");
            }
            else
            {
                htmlQuote += helper.GetHtmlContent(mailBodyHtml).Replace("\r\n", "<br />");
            }
            htmlQuote += "</span>";

            htmlEmailMessage += htmlQuote;
            htmlEmailMessage += "<br /><br /></td></tr></table></body></html>";
            // A final pass converts any remaining CRLF in the whole document to HTML breaks.
            htmlEmailMessage = htmlEmailMessage.Replace("\r\n", "<br />");

            helper.AddContentToEmail(ref mailMessage, plainTextMessage, htmlEmailMessage);
            helper.AddXMimerexMessageIdHeader(ref mailMessage);
            
            // to avoid e-mail loop we have to add headers
            mailMessage.Headers.Add("Auto-Submitted", "auto-replied");
            // A second, product-specific header carries the same auto-replied value alongside the
            // standard one.
            mailMessage.Headers.Add("X-Mimerex-Auto-Submitted", "auto-replied");

            // In-Reply-To is set only for a non-blank id, and the id is added untrimmed, so mail
            // clients can thread the reply with the rejected message.
            if (mailMessageId != null && mailMessageId.Trim().Length > 0)
                mailMessage.Headers.Add("In-Reply-To", mailMessageId);

            helper.SendEmail(mailMessage);
        }
    }
}
