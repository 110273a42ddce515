/*
 * Builds and sends helpdesk email notifications: to subscribers when a ticket is opened, to a
 * section's main solvers on open, and auto-replies to senders whose incoming mail was refused or
 * could not reopen a ticket. The public methods return early when helper-independent SMTP sending
 * is not configured. Each then switches the thread culture to the recipient's locale, or to the
 * section's default language, so resource strings come out localized. Each notification path tries
 * a custom template through CustomNotification and otherwise assembles parallel plain and HTML
 * bodies from localized resources. Helper calls then add content and a message-id header and send.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mimerex.API.Common.Configuration;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.DTO;
using Mimerex.API.Common.Model.Extensions;
using Mimerex.API.Common.Model.Filter;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.Utils;
using Mimerex.Global;
using Rebex.Mail;
using Rebex.Mime.Headers;
using Attachment = Mimerex.API.Common.Model.Attachment;
using NotificationModel = Mimerex.API.SD.Model.NotificationModel;
using Person = Mimerex.API.Common.Model.Database.tPerson;
using TicketField = Mimerex.API.SD.Model.TicketField;


namespace Mimerex.API.SD.Service.Implementation;

public partial class NotificationService : ServiceBase, INotificationService
{
    /// <summary>
    /// Posts the Teams notification first, so it goes out even when email sending is not
    /// configured; its return value is discarded.
    /// </summary>
    public void NotifySubscribersOnTicketOpen(int actId, string message, string htmlMessage)
    {
        Log.Trace("{ActId} {Message}", actId, message);

        // The ticket is found through the act's ticket id; a null id becomes 0, which is expected
        // to find nothing and throw.
        tAct startingAct = actRepository.GetById(actId) ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist, "actId");
        tHdTicket ticket = ticketRepository.GetById(startingAct.liActHdTicketId ?? 0) ?? throw new ArgumentException(Resources.Localization.TicketDoesNotExist);

        _ = teamsNotificationService.NotifySubscribersOnTicketOpen(actId, ticket);

        if (!smtpService.IsSendingEmailsConfigured())
        {
            return;
        }

        // This is the ticket's own starting act, which may differ from actId; it is passed as both
        // act arguments to CustomNotification below.
        tAct startingNormalAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0) ?? throw new ArgumentException(Resources.Localization.ActDoesNotExist);
        tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

        IEnumerable<Person> subscribers = subscriberRepository.GetForAct(actId);

        // Messages are keyed by recipient address, so subscribers sharing an address get one
        // email, built for whichever of them comes first.
        Dictionary<string, MailMessage> preparedMessages = new();
        MailAddress sectionAddress;

        foreach (Person subscriber in subscribers)
        {
            // Time zone and culture are resolved per subscriber; the language scope below ends
            // with each loop iteration, so every message is localized for its own recipient.
            string timeZone = personService.GetTimeZoneWithFallback(subscriber);
            CultureInfo cultureInfo = helper.GetCultureInfo(subscriber.iPersonLocaleId);
            using IDisposable scope = LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo);

            MailMessage mailMessage = new MailMessage();

            // From is set only when the section email parses; otherwise the message keeps no
            // explicit sender.
            if ((sectionAddress = helper.TryMailAddress(section.sHdSectionEmail)) != null)
            {
                mailMessage.From = sectionAddress;
            }

            MailAddress subscriberAddress = helper.TryMailAddress(subscriber.PersonEmail, subscriber.sPerson);
            // A subscriber whose address does not parse, or repeats one already prepared, is
            // skipped and the MailMessage created for them is dropped.
            if (subscriberAddress != null && !preparedMessages.ContainsKey(subscriberAddress.Address))
            {
                mailMessage.To.Add(subscriberAddress);
                string plainEnd;
                string htmlEnd = "";

                // The plain text body gets the link built with the extra true flag, while the HTML
                // body gets the link built without it.
                string cancelNotificationsLink = helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId);
                string cancelNotificationsLinkAutosubscribed = helper.CreateCancelNotificationsLink(subscriber.iPersonId, ticket.iHdTicketId, true);
                List<Attachment> attachments = new List<Attachment>();


                // Passing the culture's LCID makes the ticket data in the model match this
                // subscriber's language.
                NotificationModel model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, cultureInfo.LCID);
                // Null messages become empty strings before templating. Only the subject and HTML
                // ending outputs are used, so in this branch the plain body holds nothing but the
                // subscription notice.
                if (CustomNotification(model, startingNormalAct, startingNormalAct, ticket, cultureInfo, "NotifyUserOnHdTicketSolverOpen", message ?? "", htmlMessage ?? "", out string subject, out _, out string notificationHtmlEnd, out _, out _, timeZone, null, null, true))
                {
                    mailMessage.Subject = subject;
                    // Cuts the subject to MessageLengthLimit characters; with a limit of 10, a
                    // 15-character subject keeps its first 10.
                    mailMessage.Subject = mailMessage.Subject.Length > MessageLengthLimit ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;

                    plainEnd = "";
                    plainEnd += "\n\n" + string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, cancelNotificationsLinkAutosubscribed);

                    htmlEnd = notificationHtmlEnd;
                    htmlEnd += "<br /><hr noshade class=\"quoted_message_line\"><i>" + string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, cancelNotificationsLink) + "</i>";

                    // Inline images in the HTML are turned into entries of attachments, which
                    // AddContentToEmail later embeds.
                    htmlEnd = helper.EncodeEmbeddedPictures(ref htmlEnd, ref attachments);
                    htmlEnd += helper.GetHtmlEnd();
                }
                else
                {
                    // Fallback when no custom template applies: the subject comes from the ticket
                    // title and message tag.
                    mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                    plainEnd = string.Format(Resources.Localization.SubscribeTicketWasOpened, ticket.sHdTicketMessageTag);
                    plainEnd += string.Format(Resources.Localization.BrBrReasonColonBrBrBr, message);
                    // The plain table lists only the fields configured in the section's
                    // user-visible field list, whereas the HTML table below uses
                    // TicketField.AllFields.
                    plainEnd += helper.GetTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, cultureInfo.DateTimeFormat);
                    plainEnd += string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, cancelNotificationsLinkAutosubscribed);

                    htmlEnd = helper.GetClearHtmlHead();
                    htmlEnd += helper.GetHtmlFriendly(string.Format(Resources.Localization.SubscribeTicketWasOpened, ticket.sHdTicketMessageTag));
                    htmlEnd += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Resources.Localization.BrBrReasonColonBrBrBr) + "</span>";
                    // Merges the HTML message, or the plain message, into the body and adds
                    // pictures belonging to act actId to attachments.
                    htmlEnd = helper.InsertHtmlIncludingPictures(htmlEnd, htmlMessage, message, actId, ref attachments);
                    htmlEnd += helper.GetHtmlTicketTable(model, TicketField.AllFields, timeZone, cultureInfo.DateTimeFormat);
                    htmlEnd += "<br /><hr noshade class=\"quoted_message_line\"><i>";
                    htmlEnd += string.Format(Resources.Localization.SubscribeWhyAmIGettingThis, cancelNotificationsLink);
                    htmlEnd += "</i></body></html>";
                    // Runs on the finished document, so CRLF breaks from resource strings or
                    // message text render as HTML line breaks.
                    htmlEnd = htmlEnd.Replace("\r\n", "<br />");
                }

                // The act's attachments are set on the message before the bodies and embedded
                // images are added.
                helper.SetAttachments(mailMessage, actId);
                helper.AddContentToEmail(ref mailMessage, plainEnd, htmlEnd, attachments, null);
                helper.AddXMimerexMessageIdHeader(ref mailMessage);
                // Prepared messages are only queued here; nothing is sent while the loop runs.
                preparedMessages.Add(subscriberAddress.Address, mailMessage);
            }
        }

        // All prepared messages go out together; with no eligible subscribers the dictionary is
        // empty.
        helper.SendEmails(preparedMessages);
    }

    /// <summary>
    /// Rewrites each MimerexMentionRegex match into a mailto link, taking the address from the
    /// match's data-mention email and the link text from its text group. Matches with no email are
    /// left unchanged, and null or empty input is returned as is.
    /// </summary>
    private static string ConvertMimerexMentionsToOutlook(string html)
    {
        if (string.IsNullOrEmpty(html))
        {
            return html;
        }

        return MimerexMentionRegex.Replace(html, match =>
        {
            Match dataMention = DataMentionEmailRegex.Match(match.Value);
            if (!dataMention.Success)
            {
                return match.Value;
            }

            // For example, a mention whose text group is " Name " yields a link whose text is
            // "Name", pointing at mailto: plus the captured email.
            string email = dataMention.Groups["email"].Value;
            string innerText = match.Groups["text"].Value.Trim();

            return $"<a href=\"mailto:{email}\">{innerText}</a>";
        });
    }

    /// <summary>
    /// Sends a single message addressed to all main solvers of the ticket whose section membership
    /// has the notify-on-create flag set; the filter is passed to the repository as a SQL
    /// condition. Unlike the subscriber path, it uses the section's time zone and default language
    /// rather than each recipient's.
    /// </summary>
    private void NotifyMainSolversOnTicketOpen(tAct act, tAct startingAct, tHdTicket ticket, tHdSection section, string message, string htmlMessage)
    {
        IEnumerable<Person> mainSolvers = ticketRepository.GetMainSolvers(ticket.iHdTicketId, "bHdSectionPersonNotifySolverOnHdTicketCreated = 1");
        // Without an HTML message, the act's stored HTML is used so the body still has content.
        if (string.IsNullOrEmpty(htmlMessage))
        {
            htmlMessage = helper.GetHtmlContent(act.ActHtml);
        }

        if (mainSolvers.Any())
        {
            MailMessage mailMessage = new MailMessage();
            MailAddress sectionAddress = helper.TryMailAddress(section.sHdSectionEmail);
            if (sectionAddress != null)
            {
                mailMessage.From = sectionAddress;
            }

            // Fills the recipients from the solvers and section address and reports whether hidden
            // copies may be used; the negated flag is passed on to both ticket tables.
            helper.GetRecipients(mainSolvers, sectionAddress, ref mailMessage, out bool maySendHiddenCopies);

            List<Attachment> attachments = new List<Attachment>();

            // Nothing is composed or sent when no To recipient resulted.
            if (mailMessage.To.Count > 0)
            {
                string timeZone = sectionService.GetTimeZoneWithFallback(section);
                CultureInfo cultureInfo = helper.GetCultureInfo(section.DefaultLanguageId);
                using IDisposable scope = LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo);

                NotificationModel model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, cultureInfo.LCID);

                // On success ComposeCustomNotification has already set the subject, content and
                // message-id header, so only the send below remains.
                if (!ComposeCustomNotification(ref mailMessage, "NotifySolverOnHdTicketOpen", message ?? "", htmlMessage ?? "",  act, cultureInfo, model, ticket, startingAct, timeZone))
                {
                    string tableHtmlEnd = helper.GetTicketTable(model, TicketField.AllFields, timeZone, cultureInfo.DateTimeFormat, !maySendHiddenCopies);

                    string htmlTableHtmlEnd = helper.GetHtmlTicketTable(model, TicketField.AllFields, timeZone, cultureInfo.DateTimeFormat, !maySendHiddenCopies);

                    // The subject is formatted from the ticket's message tag and title, then cut
                    // to the limit.
                    mailMessage.Subject = string.Format(Resources.Localization.ParamParam, ticket.sHdTicketMessageTag, ticket.sHdTicket);
                    mailMessage.Subject = mailMessage.Subject.Length > MessageLengthLimit ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;


                    string plainEnd;
                    string htmlEnd;
                    plainEnd = Resources.Localization.TheRequestWasOpenedSolverIsOutOfOffice;
                    plainEnd += string.Format(Resources.Localization.BrBrReasonColonBrParamBrBr, message);
                    plainEnd += Environment.NewLine;
                    plainEnd += tableHtmlEnd;
                    // The plain body ends with a link to the ticket.
                    plainEnd += helper.GetTicketUrl(ticket.iHdTicketId);

                    htmlEnd = helper.GetClearHtmlHead();
                    htmlEnd += helper.GetHtmlFriendly(Resources.Localization.TheRequestWasOpenedSolverIsOutOfOffice);
                    htmlEnd += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Resources.Localization.BrBrReasonColonBrBrBr) + "</span>";
                    htmlEnd = helper.InsertHtmlIncludingPictures(htmlEnd, htmlMessage, message, act.iActId, ref attachments);
                    htmlEnd += htmlTableHtmlEnd;
                    htmlEnd += "<br /><br /></td></tr></table></body></html>";
                    // Converts remaining CRLF breaks to HTML line breaks across the whole
                    // assembled document.
                    htmlEnd = htmlEnd.Replace("\r\n", "<br />");

                    helper.AddContentToEmail(ref mailMessage, plainEnd, htmlEnd, attachments, null);
                    helper.AddXMimerexMessageIdHeader(ref mailMessage);
                }

                // Reached for both the custom and the built-in composition.
                helper.SendEmail(mailMessage);
            }
        }
    }

    /// <summary>
    /// Auto-replies to the sender of an incoming mail that the section refused. It states the
    /// refusal, gives the section's name and phone, and quotes the original mail with its
    /// attachments.
    /// </summary>
    public void NotifyUserOnMessageRejected(int sectionId, string fromName, string fromEmail, string mailTo, string mailSent, string mailMessageId, string mailSubject, string mailBody, string mailBodyHtml, System.Net.Mail.AttachmentCollection attachments)
    {
        Log.Trace("{SectionId} {FromName} {FromEmail} {MailTo} {MailSent} {MailMessageId} {MailSubject} {MailBody}", sectionId, fromName, fromEmail, mailTo, mailSent, mailMessageId, mailSubject, mailBody);

        if (!smtpService.IsSendingEmailsConfigured())
        {
            return;
        }

        tHdSection section = sectionRepository.GetById(sectionId) ?? throw new ArgumentException(Resources.Localization.SectionDoesNotExist, "sectionId");
        // The sender may be unknown; then the section's default language drives localization.
        Person person = personRepository.GetByEmail(fromEmail);
        using IDisposable scope = LanguageUtil.ChangeThreadLanguageTemporarily(helper.GetCultureInfo(person?.iPersonLocaleId ?? section.DefaultLanguageId));

        MailMessage notification = new MailMessage();

        // attachments
        foreach (System.Net.Mail.Attachment attachment in attachments)
        {
            // Rewinds each stream to its start so the full content is copied even if it was
            // already read.
            attachment.ContentStream.Seek(0, SeekOrigin.Begin);
            Rebex.Mail.Attachment attachmentToSend = new Rebex.Mail.Attachment(attachment.ContentStream, attachment.Name, attachment.ContentType.MediaType);
            // Keeps the content id so cid references in the quoted HTML still resolve to the
            // attachment.
            attachmentToSend.ContentId = attachment.ContentId;
            notification.Attachments.Add(attachmentToSend);
        }

        // address
        MailAddress address;
        if ((address = helper.TryMailAddress(section.sHdSectionEmail)) != null)
        {
            notification.From = address;
        }
        if ((address = helper.TryMailAddress(fromEmail, fromName)) != null)
        {
            notification.To.Add(address);
        }

        // Prefixes "RE: " to the original subject after helper.TrimLeftResponseForward has
        // processed it, then cuts the result to MessageLengthLimit.
        notification.Subject = "RE: " + helper.TrimLeftResponseForward(mailSubject);
        notification.Subject = notification.Subject.Length > MessageLengthLimit ? notification.Subject.Remove(MessageLengthLimit) : notification.Subject;

        string messageEnd = Resources.Localization.YourRequestWasRejectedBecauseYouAreNotPermittedToUseThisServiceDotBrBr;
        messageEnd += section.sHdSection;
        messageEnd += Environment.NewLine;

        string messageEndHtml = helper.GetClearHtmlHead();
        messageEndHtml += helper.GetHtmlFriendly(Resources.Localization.YourRequestWasRejectedBecauseYouAreNotPermittedToUseThisServiceDotBrBr);
        messageEndHtml += helper.GetHtmlFriendly(section.sHdSection) + "<br />";

        // The phone line is added to both bodies only when the section has a phone number.
        if (!string.IsNullOrEmpty(section.sHdSectionPhone))
        {
            messageEnd += string.Format(Resources.Localization.PhoneColonParamBr, section.sHdSectionPhone);
            messageEndHtml += helper.GetHtmlFriendly(string.Format(Resources.Localization.PhoneColonParamBr, section.sHdSectionPhone)) + "<br />";
        }

        // The trailing space and the brackets added below are applied only to non-empty parts, so
        // the quoted header reads like "Name [a@b]" and collapses cleanly when a part is missing.
        // The To address above was already built from the raw values.
        if (fromName.Length > 0)
        {
          fromName += " ";
        }

        if (fromEmail.Length > 0)
        {
          fromEmail = "[" + fromEmail + "]";
        }

        messageEnd += Environment.NewLine;
        // The plain quote uses mailBody before its line breaks are normalized below.
        messageEnd += string.Format
        (
            Resources.Localization.BrOriginalMessageBrFromColonParamParamBrSentColonParamBrToColonParamParamBrSubjectColonParamBrBrParamBrBr,
            fromName,
            fromEmail,
            mailSent,
            section.sHdSection + " ",
            "[" + mailTo + "]",
            mailSubject,
            mailBody
        );

        // mail message
        mailBody = mailBody.Replace("\r\n", "\n");
        mailBody = mailBody.Replace("\r", "\n");
        // After the two replacements above, every break is a lone LF, and this turns each into
        // CRLF; for example, "a\r\nb\rc\nd" becomes "a\r\nb\r\nc\r\nd". Doing this step first
        // would double existing CRLFs.
        mailBody = mailBody.Replace("\n", "\r\n");

        string messageEndHtmlBody = "<hr noshade style=\"border: 0;color: #B5C4DF;background-color: #B5C4DF;height:1px;\">";
        messageEndHtmlBody += "<span class=\"quoted_header_font\">";
        messageEndHtmlBody += "<b>" + helper.GetHtmlFriendly(Resources.Localization.From) + ": </b>" + helper.GetHtmlFriendly(fromName) + helper.GetHtmlFriendly(fromEmail) + "<br />";
        messageEndHtmlBody += "<b>" + helper.GetHtmlFriendly(Resources.Localization.Sent) + ": </b>" + helper.GetHtmlFriendly(mailSent) + "<br />";
        messageEndHtmlBody += "<b>" + helper.GetHtmlFriendly(Resources.Localization.To) + ": </b>" + helper.GetHtmlFriendly(mailTo) + "<br />";
        messageEndHtmlBody += "<b>" + helper.GetHtmlFriendly(Resources.Localization.SubjectMail) + ": </b>" + helper.GetHtmlFriendly(mailSubject) + "<br />";
        messageEndHtmlBody += "</span><br /><span class=\"quoted_text_font\">";

        // A received HTML body is quoted through GetHtmlContent; otherwise the plain body is
        // escaped and its breaks turned into line-break tags.
        if (mailBodyHtml == null)
        {
            messageEndHtmlBody += helper.GetHtmlFriendly(mailBody).Replace("\r\n", "<br />");
        }
        else
        {
            messageEndHtmlBody += helper.GetHtmlContent(mailBodyHtml).Replace("\r\n", "<br />");
        }

        messageEndHtmlBody += "</span>";

        messageEndHtml += messageEndHtmlBody;
        messageEndHtml += "<br /><br /></td></tr></table></body></html>";
        // Converts any CRLF still left in the assembled markup into line-break tags.
        messageEndHtml = messageEndHtml.Replace("\r\n", "<br />");

        helper.AddContentToEmail(ref notification, messageEnd, messageEndHtml, null, null);
        helper.AddXMimerexMessageIdHeader(ref notification);
        // Auto-Submitted: auto-replied is the standard marker for automatic replies, which other
        // auto-responders use to avoid answering; the X-Mimerex header repeats it.
        notification.Headers.Add("Auto-Submitted", "auto-replied");
        notification.Headers.Add("X-Mimerex-Auto-Submitted", "auto-replied");

        // In-Reply-To is added only for a non-blank original id, so mail clients can thread the
        // reply.
        if (mailMessageId != null && mailMessageId.Trim().Length > 0)
        {
            notification.Headers.Add("In-Reply-To", mailMessageId);
        }

        helper.SendEmail(notification);
    }

    /// <summary>
    /// Replies to a sender whose mail could not reopen a ticket, and records that reply as an act
    /// on the ticket. It returns early when email is not configured, when the repository already
    /// counts reopen attempts for this ticket and sender, or when the sender is a section address.
    /// </summary>
    public void NotifyUserOnOpenRejected(int ticketId, int sectionId, string fromName, string fromEmail, string mailTo, string mailCC, string mailSent, string mailMessageId, string mailSubject, string mailBody, string ticketMark)
    {
        Log.Trace("{TicketId} {SectionId} {FromName} {FromEmail} {MailTo} {MailCC} {MailSent} {MailMessageId} {MailSubject} {MailBody} {TicketMark}", ticketId, sectionId, fromName, fromEmail, mailTo, mailCC, mailSent, mailMessageId, mailSubject, mailBody, ticketMark);

        if (!smtpService.IsSendingEmailsConfigured())
        {
            return;
        }

        if (actRepository.GetReopenAttemptsCount(ticketId, fromEmail) > 0)
        {
            return;
        }

        // Mail coming from a section's own address gets no auto-reply.
        if (sectionService.IsSectionEmail(fromEmail))
        {
            return;
        }

        tHdSection section = sectionRepository.GetById(sectionId) ?? throw new ArgumentException(Resources.Localization.SectionDoesNotExist, "sectionId");
        Person person = personRepository.GetByEmail(fromEmail);
        using IDisposable scope = LanguageUtil.ChangeThreadLanguageTemporarily(helper.GetCultureInfo(person?.iPersonLocaleId ?? section.DefaultLanguageId));

        MailMessage notification = new MailMessage();

        // address
        MailAddress address;
        if ((address = helper.TryMailAddress(section.sHdSectionEmail)) != null)
        {
            notification.From = address;
        }
        if ((address = helper.TryMailAddress(fromEmail, fromName)) != null)
        {
            notification.To.Add(address);
        }

        notification.Subject = "RE: " + helper.TrimLeftResponseForward(mailSubject);
        notification.Subject = notification.Subject.Length > MessageLengthLimit ? notification.Subject.Remove(MessageLengthLimit) : notification.Subject;

        string messageEndHtml = helper.GetClearHtmlHead();

        string messageEnd;
        // A non-null ticketMark selects the text that names the new ticket; null selects the text
        // saying no new ticket was created.
        if (ticketMark != null)
        {
            messageEndHtml += helper.GetHtmlFriendly(string.Format(Resources.Localization.TicketCanNotBeOpenedWithNewTicket, ticketMark));
            messageEnd = string.Format(Resources.Localization.TicketCanNotBeOpenedWithNewTicket, ticketMark);
        }
        else
        {
            messageEndHtml += helper.GetHtmlFriendly(Resources.Localization.TicketCanNotBeOpenedNoNewTicket);
            messageEnd = Resources.Localization.TicketCanNotBeOpenedNoNewTicket;
        }

        messageEnd += section.sHdSection;
        messageEnd += Environment.NewLine;

        if (!string.IsNullOrEmpty(section.sHdSectionPhone))
        {
            messageEnd += string.Format(Resources.Localization.PhoneColonParamBr, section.sHdSectionPhone);
            messageEndHtml += helper.GetHtmlFriendly(string.Format(Resources.Localization.PhoneColonParamBr, section.sHdSectionPhone)) + "<br />";
        }

        if (fromName.Length > 0)
        {
            fromName += " ";
        }
        // fromEmail itself stays unchanged because it is stored in the act below; only this
        // bracketed copy is displayed, and it is empty when the address is blank or whitespace.
        string fromFriendlyEmail = string.IsNullOrWhiteSpace(fromEmail) ? string.Empty : "[" + fromEmail + "]";

        messageEnd += Environment.NewLine;
        messageEnd += string.Format
        (
            Resources.Localization.BrOriginalMessageBrFromColonParamParamBrSentColonParamBrToColonParamParamBrSubjectColonParamBrBrParamBrBr,
            fromName,
            fromFriendlyEmail,
            mailSent,
            section.sHdSection + " ",
            "[" + mailTo + "]",
            mailSubject,
            mailBody
        );

        // mail message
        string messageEndHtmlBody = "<hr noshade style=\"border: 0;color: #B5C4DF;background-color: #B5C4DF;height:1px;\">";
        messageEndHtmlBody += "<span class=\"quoted_header_font\">";
        messageEndHtmlBody += "<b>" + helper.GetHtmlFriendly(Resources.Localization.From) + ": </b>" + helper.GetHtmlFriendly(fromName) + helper.GetHtmlFriendly(fromFriendlyEmail) + "<br />";
        messageEndHtmlBody += "<b>" + helper.GetHtmlFriendly(Resources.Localization.Sent) + ": </b>" + helper.GetHtmlFriendly(mailSent) + "<br />";
        messageEndHtmlBody += "<b>" + helper.GetHtmlFriendly(Resources.Localization.To) + ": </b>" + helper.GetHtmlFriendly(mailTo) + "<br />";
        messageEndHtmlBody += "<b>" + helper.GetHtmlFriendly(Resources.Localization.SubjectMail) + ": </b>" + helper.GetHtmlFriendly(mailSubject) + "<br />";

        // Normalizes breaks to CRLF in three steps, so the conversion to line-break tags below
        // catches CR-only and LF-only input too.
        mailBody = mailBody.Replace("\r\n", "\n");
        mailBody = mailBody.Replace("\r", "\n");
        mailBody = mailBody.Replace("\n", "\r\n");

        messageEndHtmlBody += "</span><br /><span class=\"quoted_text_font\">";
        messageEndHtmlBody += helper.GetHtmlFriendly(mailBody).Replace("\r\n", "<br />");
        messageEndHtmlBody += "</span>";

        messageEndHtml += messageEndHtmlBody;
        messageEndHtml += "<br /><br /></td></tr></table></body></html>";
        messageEndHtml = messageEndHtml.Replace("\r\n", "<br />");

        helper.AddContentToEmail(ref notification, messageEnd, messageEndHtml, null, null);
        helper.AddXMimerexMessageIdHeader(ref notification);
        notification.Headers.Add("Auto-Submitted", "auto-replied");
        notification.Headers.Add("X-Mimerex-Auto-Submitted", "auto-replied");

        if (mailMessageId != null && mailMessageId.Length > 0 && mailMessageId.Trim().Length > 0)
        {
            notification.Headers.Add("In-Reply-To", mailMessageId);
        }
        // Records the reply on the ticket as an act of kind eActSolutionSolverNotice. It stores
        // the subject, plain body, recipient, the generated message id and the Auto-Submitted
        // header value trimmed and cut to 254 characters. sActTo holds fromName including any
        // trailing space added above.
        tAct act = new tAct()
        {
            liActHdTicketId = ticketId,
            liActKindId = (int)tActKind.eActSolutionSolverNotice,
            dAct = DateTime.UtcNow,
            sAct = notification.Subject,
            mActNotice = messageEnd,
            sActTo = fromName,
            sActToEmail = fromEmail,
            sActMessageId = notification.MessageId.ToString(),
            sActAutoSubmitted = notification.Headers["Auto-Submitted"] == null ? null : notification.Headers["Auto-Submitted"].Raw.Trim().Trunc(254),
            bNoCharge = false
        };
        // Insert returns the new act id, which is written back onto the act; the act is stored
        // before the email is sent.
        act.iActId = actRepository.Insert(act);

        helper.SendEmail(notification);
    }

    /// <summary>
    /// Returns false and leaves the message untouched when CustomNotification finds no custom
    /// template for notificationKind. Otherwise it sets the subject, HTML body and embedded images.
    /// Attachments combine the starting act's documents, when the template asks for them, with
    /// documents of every act referenced in the HTML.
    /// </summary>
    private bool ComposeCustomNotification(ref MailMessage mailMessage, string notificationKind, string message, string htmlMessage, tAct act, CultureInfo cultureInfo, NotificationModel model, tHdTicket ticket, tAct startingAct, string timeZone)
    {

        if (CustomNotification(model, act, startingAct, ticket, cultureInfo, notificationKind, message, htmlMessage, out string customNotificationSubject, out string customNotificationPlain, out string notificationHtmlEnd, out bool shouldCheckActsForEmbededImages, out bool shouldLoadActDocumentsToAttachments, timeZone, null, null, true))
        {
            mailMessage.Subject = customNotificationSubject;
            mailMessage.Subject = mailMessage.Subject.Length > MessageLengthLimit ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;

            string htmlEnd = notificationHtmlEnd;
            htmlEnd += helper.GetHtmlEnd();

            List<Attachment> embedAttachments = new List<Attachment>();
            // Embedded pictures are extracted before scanning for act ids, so the scan sees the
            // HTML after encoding.
            htmlEnd = helper.EncodeEmbeddedPictures(ref htmlEnd, ref embedAttachments);

            List<tDocument> allAttachments = new List<tDocument>();
            if (shouldLoadActDocumentsToAttachments)
            {
                allAttachments = helper.GetActDocuments(startingAct.iActId).ToList();
            }

            List<int> dataActIds = helper.GetDataActIdsFromMessage(htmlEnd);
            foreach (int dataActId in dataActIds)
            {
                // Union drops documents equal to ones already collected, so an act referenced more
                // than once contributes its documents once.
                allAttachments = allAttachments.Union(helper.GetActDocuments(dataActId)).ToList();
            }

            helper.AddContentToEmail(ref mailMessage, customNotificationPlain, htmlEnd, embedAttachments, allAttachments);
            helper.AddXMimerexMessageIdHeader(ref mailMessage);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Fills the given message as a forward and returns that same instance. The subject is "FW: "
    /// plus the ticket title, tagged by CropAndAddTag. The plain body is the beginning text, a
    /// newline and the message. The HTML body wraps the beginning and the act's original message
    /// between the standard head and end.
    /// </summary>
    private MailMessage ComposeSystemNotification(tAct act, tHdTicket ticket, IEnumerable<tDocument> documents, MailMessage message, string messagePlain, string notificationBeginningHtml, string notificationBeginningPlain, string timeZone, CultureInfo cultureInfo)
    {
        message.Subject = CropAndAddTag("FW: " + ticket.sHdTicket, ticket.sHdTicketMessageTag);

        // plain ending
        string messagePlainEnd = notificationBeginningPlain;
        messagePlainEnd += Environment.NewLine;
        messagePlainEnd += messagePlain;

        string messageHtmlEnd = helper.GetClearHtmlHead();
        messageHtmlEnd += notificationBeginningHtml;
        messageHtmlEnd += helper.GetOriginalMessageHtml(act, timeZone, cultureInfo.DateTimeFormat, true, true, "");
        messageHtmlEnd += helper.GetHtmlEnd();

        // attachments
        List<Attachment> emailEmbeddedImages = new List<Attachment>();
        // Runs the finished HTML through InsertHtmlIncludingPictures with an empty prefix,
        // collecting the act's embedded images into emailEmbeddedImages for AddContentToEmail.
        messageHtmlEnd = helper.InsertHtmlIncludingPictures("", messageHtmlEnd, "", act.iActId, ref emailEmbeddedImages, false);

        helper.AddContentToEmail(ref message, messagePlainEnd, messageHtmlEnd, emailEmbeddedImages, documents);
        helper.AddXMimerexMessageIdHeader(ref message);

        return message;
    }
}
