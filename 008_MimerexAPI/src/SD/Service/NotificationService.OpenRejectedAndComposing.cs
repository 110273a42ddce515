/*
 * Builds and sends ticket e-mails with the Rebex mail library. NotifyUserOnOpenRejected answers a
 * sender whose attempt to reopen a ticket was refused: it builds the plain and HTML bodies by
 * hand, stores the reply as an act, then sends it. ComposeCustomNotification fills a caller's
 * message from a section's localized template through CustomNotification, which replaces
 * placeholders in the subject, plain body and HTML body and reports whether the starting act's
 * documents should be attached. ComposeSystemNotification builds a forwarding message around an
 * act's original HTML. UpdateDueDateOriginalActHtml rewrites and saves an act's subject and
 * bodies. Localization strings follow the thread language, which callers, or the scope in
 * NotifyUserOnOpenRejected, set beforehand.
 */
using System.Globalization;
using System.Net;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
using NLog;
using Mimerex.Global;
using Mimerex.API.Resources;

namespace Mimerex.API.SD.Service
{
    public partial class NotificationService : ServiceBase, INotificationService
    {
        /// <summary>
        /// Three checks can end the method quietly before any lookup: e-mail sending not
        /// configured, an earlier reopen attempt counted for this ticket and sender address, or a
        /// sender address that belongs to a section.
        /// </summary>
        public void NotifyUserOnOpenRejected(int ticketId, int sectionId, string fromName, string fromEmail, string mailTo, string mailCC, string mailSent, string mailMessageId, string mailSubject, string mailBody, string ticketMark)
        {
            // Every parameter is logged at trace level, including the full mail body.
            Log.Trace("{TicketId} {SectionId} {FromName} {FromEmail} {MailTo} {MailCC} {MailSent} {MailMessageId} {MailSubject} {MailBody} {TicketMark}",
                     ticketId, sectionId, fromName, fromEmail, mailTo, mailCC, mailSent, mailMessageId, mailSubject, mailBody, ticketMark);
            if (!smtpService.IsSendingEmailsConfigured())
                return;

            // Any count above zero stops the reply, so a sender with a recorded attempt for this
            // ticket gets no further rejection mail from here.
            if (actRepository.GetReopenAttemptsCount(ticketId, fromEmail) > 0)
                return;

            // A section's own mailbox is never answered, so the service does not reply to its own
            // addresses.
            if (sectionService.IsSectionEmail(fromEmail))
                return;

            // A missing section is an error only after the early returns, so an unconfigured
            // system never reaches this lookup.
            var section = sectionRepository.GetById(sectionId);
            if (section == null)
                throw new ArgumentException(Localization.SectionDoesNotExist, nameof(sectionId));
            var person = personRepository.GetByEmail(fromEmail);
            
            // The sender's locale is used when the address matches a person; otherwise the
            // section's default language is used. Every Localization string below is read while
            // this scope is active.
            using (LanguageUtil.ChangeThreadLanguageTemporarily(helper.GetCultureInfo(person?.iPersonLocaleId ?? section.DefaultLanguageId)))
            {                
                MailMessage message = new MailMessage();

                MailAddress address;
                // From stays unset when TryMailAddress gives null for the section address.
                address = helper.TryMailAddress(section.sHdSectionEmail);
                if (address != null)
                    message.From = address;

                // The refused sender is the only recipient. If the address is not valid, the mail
                // has no To entry.
                address = helper.TryMailAddress(fromEmail, fromName);
                if (address != null)
                    message.To.Add(address);

                // The incoming subject goes through TrimLeftResponseForward before "RE: " is put
                // in front. The result is cut so that at most MessageLengthLimit characters
                // remain, prefix included.
                message.Subject = "RE: " + helper.TrimLeftResponseForward(mailSubject);
                message.Subject = (message.Subject.Length > MessageLengthLimit) ? message.Subject.Remove(MessageLengthLimit) : message.Subject;

                // The HTML starts with this head. The literal closing tags added near the end
                // close the table and document it opens.
                string html = helper.GetClearHtmlHead();

                string plain;
                // A non-null ticketMark picks the text that names the new ticket and formats the
                // mark into it. Null picks the text without one.
                if (ticketMark != null)
                {
                    html += helper.GetHtmlFriendly(string.Format(Localization.TicketCanNotBeOpenedWithNewTicket, ticketMark));
                    plain = string.Format(Localization.TicketCanNotBeOpenedWithNewTicket, ticketMark);
                }
                else
                {
                    html += helper.GetHtmlFriendly(Localization.TicketCanNotBeOpenedNoNewTicket);
                    plain = Localization.TicketCanNotBeOpenedNoNewTicket;
                }

                // The section name is appended straight after the rejection text, and to the plain
                // body only. The HTML body does not get it here.
                plain += section.sHdSection;
                plain += Environment.NewLine;

                // The phone line is added only when the section has a phone. The HTML copy gets an
                // explicit break after it.
                if (!string.IsNullOrEmpty(section.sHdSectionPhone))
                {
                    plain += string.Format(Localization.PhoneColonParamBr, section.sHdSectionPhone);
                    html += helper.GetHtmlFriendly(string.Format(Localization.PhoneColonParamBr, section.sHdSectionPhone)) + "<br />";
                }

                if (fromName.Length > 0)
                {
                    fromName += " ";
                }
                // A blank or whitespace-only address gives an empty string rather than "[]".
                var fromEmailInBrackets = String.IsNullOrWhiteSpace(fromEmail) ? String.Empty : "[" + fromEmail + "]";

                plain += Environment.NewLine;
                // The plain quote shows the recipient as the section name followed by the
                // bracketed mailTo value, and it uses the body as received.
                plain += string.Format(
                    Localization.BrOriginalMessageBrFromColonParamParamBrSentColonParamBrToColonParamParamBrSubjectColonParamBrBrParamBrBr,
                    fromName, fromEmailInBrackets, mailSent,
                    section.sHdSection + " ", "[" + mailTo + "]", mailSubject, mailBody
                );

                // This quoted block is the HTML counterpart of the plain quote: a thin rule, a
                // header span and a body span.
                string quoted = "<hr noshade style=\"border: 0;color: #B5C4DF;background-color: #B5C4DF;height:1px;\">";
                quoted += "<span class=\"quoted_header_font\">";
                // Each value passes through GetHtmlFriendly. The HTML To line shows only mailTo,
                // without the section name used in the plain text.
                quoted += "<b>" + helper.GetHtmlFriendly(Localization.From) + ": </b>" + helper.GetHtmlFriendly(fromName) + helper.GetHtmlFriendly(fromEmailInBrackets) + "<br />";
                quoted += "<b>" + helper.GetHtmlFriendly(Localization.Sent) + ": </b>" + helper.GetHtmlFriendly(mailSent) + "<br />";
                quoted += "<b>" + helper.GetHtmlFriendly(Localization.To) + ": </b>" + helper.GetHtmlFriendly(mailTo) + "<br />";
                quoted += "<b>" + helper.GetHtmlFriendly(Localization.SubjectMail) + ": </b>" + helper.GetHtmlFriendly(mailSubject) + "<br />";
                // The three replacements make every line break exactly one CRLF. For example,
                // "a\rb\r\nc\nd" becomes "a\r\nb\r\nc\r\nd", so the CRLF-to-break replacement
                // below catches breaks of any style. This runs after the plain body was built, so
                // the plain quote keeps the original endings.
                mailBody = mailBody.Replace("\r\n", "\n");
                mailBody = mailBody.Replace("\r", "\n");
                mailBody = mailBody.Replace("\n", "\r\n");
                quoted += "</span><br /><span class=\"quoted_text_font\">";
                quoted += (helper.GetHtmlFriendly(mailBody)).Replace("\r\n", "<br />");
                quoted += "</span>";
                html += quoted;
                html += "<br /><br /></td></tr></table></body></html>";
                // Any CRLF left anywhere in the HTML, including inside localized texts, becomes a
                // break tag.
                html = html.Replace("\r\n", "<br />");

                // Only text parts are added. The two null arguments mean no pictures and no
                // documents are attached.
                helper.AddContentToEmail(ref message, plain, html, null, null);

                helper.AddXMimerexMessageIdHeader(ref message);
               
                // Both headers mark the mail as an automatic reply. The standard one is read back
                // below to fill the act record.
                message.Headers.Add("Auto-Submitted", "auto-replied");
                message.Headers.Add("X-Mimerex-Auto-Submitted", "auto-replied");

                // In-Reply-To is set only when the incoming id has non-whitespace content, so a
                // blank id adds no threading header.
                if (mailMessageId.Length > 0 && mailMessageId.Trim().Length > 0)
                {
                    message.Headers.Add("In-Reply-To", mailMessageId);
                }

                // The act records the reply as kind 1 with a UTC timestamp and the plain body as
                // its notice. sActTo gets fromName with the trailing space added above when it was
                // not empty. The stored auto-submitted value is the header just added, trimmed and
                // cut to 254 characters.
                tAct act = new tAct()
                {
                    liActHdTicketId = ticketId,
                    liActKindId = 1,
                    dAct = DateTime.UtcNow,
                    sAct = message.Subject,
                    mActNotice = plain,
                    sActTo = fromName,                
                    sActToEmail = fromEmail,                   
                    sActMessageId = message.MessageId.ToString(),
                    sActAutoSubmitted = message.Headers["Auto-Submitted"] == null ? null : StringLib.Trunc(message.Headers["Auto-Submitted"].Raw.Trim(), 254),
                    bNoCharge = false
                };
                // The act is stored, and its id taken from Insert, before the mail is sent.
                act.iActId = actRepository.Insert(act);

                helper.SendEmail(message);
            }            
        }

        /// <summary>
        /// This fills only the subject, content and message-id header; the caller sets From and
        /// recipients beforehand. It returns false and leaves mailMessage untouched when the
        /// section has no template of this kind in this culture. Feedback images are discarded, and
        /// no image ids are passed.
        /// </summary>
        private bool ComposeCustomNotification(ref MailMessage mailMessage, string notificationKind,
            string msg, string htmlMsg, tAct act, CultureInfo cultureInfo,
            NotificationModel model, tHdTicket ticket, tAct startingAct, string timeZone)
        {
            var mail = CustomNotification(model, act, startingAct, ticket, cultureInfo, notificationKind,
                msg, htmlMsg, out var subject, out var body, out var htmlBody,
                out _, out var addStartingActAttachments, timeZone, null, null);
                        
            if (mail)
            {
                mailMessage.Subject = subject;
                // The subject keeps at most MessageLengthLimit characters.
                mailMessage.Subject = (mailMessage.Subject.Length > MessageLengthLimit) ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;

                // htmlBody already starts with the head from CustomNotification, so only the
                // closing part is appended here.
                string notificationHtmlEnd = string.Empty;               
                notificationHtmlEnd += htmlBody;
                notificationHtmlEnd += helper.GetHtmlEnd();

                var attachments = new List<Common.Model.Attachment>();
                // Embedded pictures are turned into entries in attachments. The rewritten HTML
                // that refers to them is what gets sent.
                notificationHtmlEnd = helper.EncodeEmbeddedPictures(ref notificationHtmlEnd, ref attachments);

                var docs = new List<tDocument>();                
                // The starting act's documents are attached only when the template contained the
                // OriginalMessageAttachments placeholder.
                if (addStartingActAttachments)
                {
                    docs = helper.GetActDocuments(startingAct.iActId).ToList();
                }

                // Acts referenced inside the final HTML add their documents as well. Union drops
                // duplicates under tDocument's equality, so a document already taken from the
                // starting act is not attached twice when equality matches it.
                List<int> dataActs = helper.GetDataActIdsFromMessage(notificationHtmlEnd);
                foreach (var dataActId in dataActs)
                    docs = docs.Union(helper.GetActDocuments(dataActId)).ToList();

                // The plain part is the template body after substitution, and the HTML part is the
                // picture-rewritten HTML.
                helper.AddContentToEmail(ref mailMessage, body, notificationHtmlEnd, attachments, docs);

                helper.AddXMimerexMessageIdHeader(ref mailMessage);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills and returns the passed message. The subject is "FW: " plus the ticket title, run
        /// through CropAndAddTag with the ticket's message tag. Both bodies start with the caller's
        /// opening text, followed by the forwarded content.
        /// </summary>
        private MailMessage ComposeSystemNotification(tAct act, tHdTicket ticket,
            IEnumerable<tDocument> documents, MailMessage message, string messagePlain,
            string notificationBeginningHtml, string notificationBeginningPlain,
            string timeZone, CultureInfo cultureInfo)
        {
            message.Subject = CropAndAddTag("FW: " + ticket.sHdTicket, ticket.sHdTicketMessageTag);

            // The plain part is the opening plain text, a line break, then the caller's plain
            // message.
            string notificationBeginningHtmlPlain = notificationBeginningPlain;
            notificationBeginningHtmlPlain += Environment.NewLine;
            notificationBeginningHtmlPlain += messagePlain;

            string notificationBeginningHtmlEnd = helper.GetClearHtmlHead();
            notificationBeginningHtmlEnd += notificationBeginningHtml;
            // The act's original message HTML is placed between the opening HTML and the closing
            // markup.
            notificationBeginningHtmlEnd += helper.GetOriginalMessageHtml(act, timeZone, cultureInfo.DateTimeFormat, true, true);
            notificationBeginningHtmlEnd += helper.GetHtmlEnd();

            var attachments = new List<Common.Model.Attachment>();
            // Pictures in the assembled HTML are collected into attachments under the act's id.
            // The empty strings mean nothing else is prepended and no plain fallback is given.
            notificationBeginningHtmlEnd = helper.InsertHtmlIncludingPictures(string.Empty,
                notificationBeginningHtmlEnd, string.Empty, act.iActId, ref attachments, false);

            // The caller's documents are attached next to the collected pictures.
            helper.AddContentToEmail(ref message, notificationBeginningHtmlPlain, notificationBeginningHtmlEnd, attachments, documents);

            helper.AddXMimerexMessageIdHeader(ref message);

            return message;
        }

        /// <summary>
        /// Loads the localized template for the ticket's section, the notification kind and the
        /// culture's LCID, then replaces placeholders in place. Plain values go into body and
        /// subject, and HTML-escaped or linked values go into htmlBody. It returns false with all
        /// outputs empty or false when no template exists; otherwise it returns true. The order of
        /// steps matters: markup handling comes first, fixed variables next, then optional lookups,
        /// then the helper passes, and break conversion comes last.
        /// </summary>
        private bool CustomNotification(NotificationModel model, tAct act, tAct startingAct, tHdTicket ticket, CultureInfo cultureInfo, string sNotificationKind, string msg, string htmlMsg,
            out string subject, out string body, out string htmlBody, out bool addFeedbackFormImages, out bool addStartingActAttachments, string timeZone,
            string imgSatisfiedId = null, string imgUnsatisfiedId = null, bool processFeedback = true)
        {
            int actTicketId = act.liActHdTicketId;
            

            subject = "";
            body = "";
            htmlBody = "";
            addFeedbackFormImages = false;
            addStartingActAttachments = false;

            // The lookup key is the ticket's section, not the act's. So one kind can have a
            // different template for each section and language.
            vEmailTemplateLoc template = localizationRepository.GetEmailTemplateBySectionAndKind(ticket.liHdTicketHdSectionId, sNotificationKind, cultureInfo.LCID);
            if (template != null)
            {
                subject = template.LocalizedSubject;
                body = template.LocalizedTextBody;
            }
            else return false;

            // notifikacna sprava
            string ticketMessageTag = "";
            string ticketTitle = "";
            string ticketSla = "";
            string ticketService = "";
            string ticketServicePhone = "";
            string ticketServiceProcess = "";
            string ticketStatus = "";
            int slaId = 0;
            int relatedAccountId = 0;
            DateTime? deadline = null;
            DateTime? firstReactionDeadline = null;
            // A null model leaves every ticket value empty and the ids at zero, so those
            // placeholders are replaced with empty strings.
            if (model != null)
            {
                ticketMessageTag = model.TicketMessageTag;
                ticketTitle = model.TicketTitle;
                ticketSla = model.TicketSla;
                ticketService = model.TicketService;
                ticketServicePhone = model.TicketServicePhone;
                ticketServiceProcess = model.TicketServiceProcess;
                ticketStatus = model.TicketStatus;
                deadline = model.TicketDeadline ?? null;
                firstReactionDeadline = model.FirstReactionDeadline ?? null;
                slaId = model.liHdTicketSlaId;
                relatedAccountId = model.RelatedAccountId;
            }

            // Deadlines are stored in UTC and shown in the recipient's time zone with the
            // culture's date format. A missing deadline gives an empty string.
            String deadlineString = deadline == null ? "" : ((DateTime)deadline).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, cultureInfo.DateTimeFormat);
            String firstReactionDeadlineString = firstReactionDeadline == null ? "" : ((DateTime)firstReactionDeadline).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, cultureInfo.DateTimeFormat);
            // A missing URL becomes an empty string. The HTML-encoded copies are used only in
            // links; the plain body gets the raw URL.
            string ticketurl = ticketRequesterUrlService.GetTicketDetailUrlForRequesterNotification(actTicketId) ?? "";
            var safeUrl = WebUtility.HtmlEncode(ticketurl);
            var safeMessageTag = WebUtility.HtmlEncode(ticketMessageTag);
            string linkTicketUrl = String.IsNullOrEmpty(ticketurl) ? String.Empty : "<a href=\"" + safeUrl + "\">" + safeUrl + "</a>";
            // Without a URL, the message-tag link placeholder in HTML becomes just the encoded
            // tag, with no anchor.
            string linkTicketMessageTag = String.IsNullOrEmpty(ticketurl) ? safeMessageTag : "<a href=\"" + safeUrl + "\">" + safeMessageTag + "</a>"; //URL in title
            string ticketInfo = helper.GetTicketTable(model,
                TicketField.AllFields, timeZone,
                cultureInfo.DateTimeFormat);
            string htmlTicketInfo = helper.GetHtmlTicketTable(model,
                TicketField.AllFields, timeZone,
                cultureInfo.DateTimeFormat);
            // startingAct is read without a null check in these four calls, so callers must pass
            // an existing act.
            string originalMessage = helper.GetOriginalMessage(startingAct, timeZone,
                cultureInfo.DateTimeFormat, true, true);
            string originalMessageHtml = helper.GetOriginalMessageHtml(startingAct, timeZone,
                cultureInfo.DateTimeFormat, true, true);
            string originalMessageSubject = startingAct.sAct;
            string originalMessageAttachmentList = helper.GetAttachmentNames(startingAct.iActId);

            // The template body is escaped for HTML, and only escaped b tags are turned back into
            // markup, so bold is the only template markup that survives in HTML. For example,
            // "<b>Hi</b>" stays bold, while other tags appear as text. The plain body simply drops
            // the b tags.
            htmlBody = helper.GetClearHtmlHead();
            htmlBody += helper.GetHtmlFriendly(body);
            htmlBody = htmlBody.Replace("&lt;b&gt;", "<b>");
            htmlBody = htmlBody.Replace("&lt;/b&gt;", "</b>");

            body = body.Replace("<b>", "");
            body = body.Replace("</b>", "");

            // Each simple variable goes raw into the body and subject and escaped into the HTML.
            body = body.Replace(TemplateExtensions.Wrap("TicketID"), act.liActHdTicketId.ToString());
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketID"), helper.GetHtmlFriendly(act.liActHdTicketId.ToString()));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketID"), act.liActHdTicketId.ToString());

            body = body.Replace(TemplateExtensions.Wrap("TicketMessageTag"), ticketMessageTag);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketMessageTag"), helper.GetHtmlFriendly(ticketMessageTag));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketMessageTag"), ticketMessageTag);
            
            body = body.Replace(TemplateExtensions.Wrap("TicketTitle"), ticketTitle);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketTitle"), helper.GetHtmlFriendly(ticketTitle));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketTitle"), ticketTitle);
            
            body = body.Replace(TemplateExtensions.Wrap("TicketDeadline"), deadlineString);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketDeadline"), helper.GetHtmlFriendly(deadlineString));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketDeadline"), deadlineString);

            body = body.Replace(TemplateExtensions.Wrap("FirstReactionDeadline"), firstReactionDeadlineString);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("FirstReactionDeadline"), helper.GetHtmlFriendly(firstReactionDeadlineString));
            subject = subject.Replace(TemplateExtensions.Wrap("FirstReactionDeadline"), firstReactionDeadlineString);

            body = body.Replace(TemplateExtensions.Wrap("TicketSLA"), ticketSla);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketSLA"), helper.GetHtmlFriendly(ticketSla));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketSLA"), ticketSla);
            
            body = body.Replace(TemplateExtensions.Wrap("TicketService"), ticketService);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketService"), helper.GetHtmlFriendly(ticketService));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketService"), ticketService);
            
            body = body.Replace(TemplateExtensions.Wrap("TicketServicePhone"), ticketServicePhone);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketServicePhone"), helper.GetHtmlFriendly(ticketServicePhone));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketServicePhone"), ticketServicePhone);

            body = body.Replace(TemplateExtensions.Wrap("TicketServiceProcess"), ticketServiceProcess);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketServiceProcess"), helper.GetHtmlFriendly(ticketServiceProcess));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketServiceProcess"), ticketServiceProcess);

            body = body.Replace(TemplateExtensions.Wrap("TicketStatus"), ticketStatus);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketStatus"), helper.GetHtmlFriendly(ticketStatus));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketStatus"), ticketStatus);
                       
            // The URL, link and ticket-info placeholders are replaced in the bodies only, never in
            // the subject. In plain text, both URL placeholders become the raw URL.
            body = body.Replace(TemplateExtensions.Wrap("TicketUrl"), ticketurl);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketUrl"), linkTicketUrl);

            body = body.Replace(TemplateExtensions.Wrap("TicketMessageTagLink"), ticketurl);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketMessageTagLink"), linkTicketMessageTag);           
            body = body.Replace(TemplateExtensions.Wrap("TicketInfo"), ticketInfo);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketInfo"), htmlTicketInfo);

            // ProcessFeedback may rewrite both bodies and sets addFeedbackFormImages. It is
            // skipped entirely when processFeedback is false.
            if (processFeedback)
            {
                helper.ProcessFeedback(actTicketId, ref body, ref htmlBody, out addFeedbackFormImages, imgSatisfiedId, imgUnsatisfiedId);
            }
            // One message fills both the requester and the solver placeholder. A null msg or
            // htmlMsg leaves its placeholders in that body.
            if (msg != null)
            {
                body = body.Replace(TemplateExtensions.Wrap("MessageForRequester"), msg);
                body = body.Replace(TemplateExtensions.Wrap("MessageForSolver"), msg);
            }
            if (htmlMsg != null)
            {
                htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("MessageForRequester"),
                    helper.GetHtmlContent(htmlMsg));
                htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("MessageForSolver"),
                    helper.GetHtmlContent(htmlMsg));
            }

            // Each optional variable is looked up only when its placeholder appears somewhere, so
            // the repository calls are skipped for templates that do not use it.
            var t = TemplateExtensions.Wrap("Impact");
            if (body.Contains(t) || htmlBody.Contains(t) || subject.Contains(t))
            {
                // A null name, for example from a null model, is passed to Replace as null, which
                // removes the placeholder.
                var replacement = model?.ImpactName;
                subject = subject.Replace(t, replacement);
                body = body.Replace(t, replacement);
                htmlBody = htmlBody.Replace(t, replacement);
            }
            t = TemplateExtensions.Wrap("Urgency");
            if (body.Contains(t) || htmlBody.Contains(t) || subject.Contains(t))
            {
                var replacement = model?.UrgencyName;
                subject = subject.Replace(t, replacement);
                body = body.Replace(t, replacement);
                htmlBody = htmlBody.Replace(t, replacement);
            }
            t = TemplateExtensions.Wrap("Priority");
            if (body.Contains(t) || htmlBody.Contains(t) || subject.Contains(t))
            {
                var replacement = model?.PriorityName;
                subject = subject.Replace(t, replacement);
                body = body.Replace(t, replacement);
                htmlBody = htmlBody.Replace(t, replacement);
            }
            t = TemplateExtensions.Wrap("RelatedAccountId");
            if (body.Contains(t) || htmlBody.Contains(t) || subject.Contains(t))
            {
                // With no model the account id is zero. The name then comes from whatever GetById
                // returns for zero, and a null result removes the placeholder.
                var replacement = accountRepository.GetById(relatedAccountId)?.sAccount;
                subject = subject.Replace(t, replacement);
                body = body.Replace(t, replacement);
                htmlBody = htmlBody.Replace(t, replacement);
            }
            t = TemplateExtensions.Wrap("Objects");
            if (body.Contains(t) || htmlBody.Contains(t) || subject.Contains(t))
            {
                var replacement = "";
                // Linked object names are joined with ", ". A node that cannot be loaded shows as
                // "-", and no linked nodes give "-". For example, found, missing, found gives "A,
                // -, B".
                foreach(var nodeId in ticketNodeRepository.GetLinkedNodes(act.liActHdTicketId))
                {
                    var node = objectRepository.GetById(nodeId);
                    var val = node?.txtName ?? "-";
                    replacement = string.IsNullOrEmpty(replacement) ? val : $"{replacement}, {val}";
                }
                if(string.IsNullOrEmpty(replacement))
                {
                    replacement = "-";
                }
                subject = subject.Replace(t, replacement);
                body = body.Replace(t, replacement);
                htmlBody = htmlBody.Replace(t, replacement);
            }
            t = TemplateExtensions.Wrap("ObjectsPath");
            if (body.Contains(t) || htmlBody.Contains(t) || subject.Contains(t))
            {
                var replacement = "";
                foreach (var id in ticketNodeRepository.GetLinkedNodes(act.liActHdTicketId))
                {
                    var node = objectRepository.GetById(id);
                    // The path and name are joined with "/", for example "root/x" and "pc" give
                    // "root/x/pc". A node that cannot be loaded gives "/".
                    var val = node?.txtPath + "/" + node?.txtName;                    
                    replacement = string.IsNullOrEmpty(replacement) ? val : $"{replacement}, {val}";
                }
                if (string.IsNullOrEmpty(replacement))
                {
                    replacement = "-";
                }
                subject = subject.Replace(t, replacement);
                body = body.Replace(t, replacement);
                htmlBody = htmlBody.Replace(t, replacement);
            }
            // This placeholder produces no text. It is removed and only sets the flag that makes
            // ComposeCustomNotification attach the starting act's documents. The subject is not
            // checked for it.
            t = TemplateExtensions.Wrap("OriginalMessageAttachments");
            if (body.Contains(t) || htmlBody.Contains(t))
            {
                body = body.Replace(t, string.Empty);
                htmlBody = htmlBody.Replace(t, string.Empty);
                addStartingActAttachments = true;
            }
            t = TemplateExtensions.Wrap("ApprovalResultWithComment");
            if (body.Contains(t) || htmlBody.Contains(t))
            {
                // The result is used as HTML in the HTML body and with tags stripped in the plain
                // body.
                var replacement = messageTemplateService.GetLastApprovalResultWithComment(actTicketId);

                body = body.Replace(t, HtmlUtils.StripHtml(replacement));
                htmlBody = htmlBody.Replace(t, replacement);
            }
            t = TemplateExtensions.Wrap("LatestImportantMessage");
            if (body.Contains(t) || htmlBody.Contains(t))
            {
                var replacement = messageTemplateService.GetLatestImportantMessage(actTicketId);

                body = body.Replace(t, HtmlUtils.StripHtml(replacement));
                htmlBody = htmlBody.Replace(t, replacement);
            }
            // The original message goes in as prepared text, plain or HTML. Its HTML copy is not
            // escaped again.
            body = body.Replace(TemplateExtensions.Wrap("OriginalMessage"), originalMessage);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("OriginalMessage"), originalMessageHtml);

            body = body.Replace(TemplateExtensions.Wrap("OriginalMessageSubject"), originalMessageSubject);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("OriginalMessageSubject"), helper.GetHtmlFriendly(originalMessageSubject));

            body = body.Replace(TemplateExtensions.Wrap("OriginalMessageAttachmentList"), originalMessageAttachmentList);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("OriginalMessageAttachmentList"), helper.GetHtmlFriendly(originalMessageAttachmentList));

            // The helper passes fill the custom column, requester, solver, requested-for, service
            // and SLA variables in all three texts. They run after every fixed placeholder above.
            helper.ProcessTicketCustomColumnVariables(actTicketId, ref subject, ref body, ref htmlBody, cultureInfo, timeZone);
            helper.ProcessTicketRequesterVariables(actTicketId, ref subject, ref body, ref htmlBody, ticket.liHdTicketUserPersonId, cultureInfo, timeZone);
            helper.ProcessTicketSolverVariables(actTicketId, ref subject, ref body, ref htmlBody, ticket.liHdTicketSolverPersonId, cultureInfo, timeZone);
            helper.ProcessTicketRequestedForVariables(actTicketId, ref subject, ref body, ref htmlBody, ticket.RequestedForPersonId, cultureInfo, timeZone);
            helper.ProcessTicketServiceCustomColumnVariables(ticket.liHdTicketHdSectionId, ref subject, ref body, ref htmlBody, cultureInfo, timeZone);
            helper.ProcessTicketSlaCustomColumnVariables(slaId, ref subject, ref body, ref htmlBody, cultureInfo, timeZone);
                        
            // Break conversion runs last, so line breaks inside inserted values also become break
            // tags.
            htmlBody = htmlBody.Replace("\r\n", "<br />");
           
            return true;
        }       

        /// <summary>
        /// Overwrites the act's subject, plain notice and HTML, then saves it. The HTML has
        /// JavaScript stripped and the closing markup appended, and the plain notice is derived
        /// from that same HTML.
        /// </summary>
        private void UpdateDueDateOriginalActHtml(tAct act, string mailHtmlBody, string mailSubject)
        {
            var actMessageBodyHtml = mailHtmlBody;
            actMessageBodyHtml = actMessageBodyHtml.StripJavaScript();
            actMessageBodyHtml += helper.GetHtmlEnd();
            var actMessageBodyPlain = HtmlUtils.StripHtml(actMessageBodyHtml);

            act.sAct = mailSubject;
            act.mActNotice = actMessageBodyPlain;
            act.ActHtml = actMessageBodyHtml;
            actRepository.Update(act);
        }       
    }
}
