/*
 * Builds localized notification e-mails for tickets and sends e-mails to persons mentioned in a
 * ticket message. CustomNotification loads the subject and text template for the ticket's section,
 * notification kind and culture, then fills placeholders in a subject, a plain-text body and an
 * HTML body from the ticket model, the starting act, repositories and helper methods.
 * UpdateDueDateOriginalActHtml writes a finished HTML body and subject back onto an act and saves
 * it. NotifyOnMention first notifies through Teams, then, when e-mail sending is configured, sends
 * each eligible mentioned person a localized e-mail quoting the act, and finally raises a usage
 * counter stored on the system person.
 */
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Exceptions;
using static Mimerex.API.Common.AuditLog;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Model.Database;
using Mimerex.API.SD.Repository;
using Mimerex.Global;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Linq;
using Mimerex.API.Resources;
using Mimerex.API.Utils;
using System.Text.RegularExpressions;

namespace Mimerex.API.SD.Service.Implementation
{
    public partial class NotificationService : ServiceBase, INotificationService
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Returns false and leaves every out value empty when no template exists for the section,
        /// kind and culture; otherwise returns true with the filled subject and bodies. The HTML
        /// body has the helper's head but no closing part, which UpdateDueDateOriginalActHtml
        /// appends. addFeedbackFormImages comes from helper.ProcessFeedback, and
        /// addStartingActAttachments tells the caller the template asked for the starting act's
        /// attachments.
        /// </summary>
        private bool CustomNotification(NotificationModel model, tAct act, tAct startingAct,  tHdTicket ticket, System.Globalization.CultureInfo cultureInfo, string sNotificationKind,
            string msg, string htmlMsg, out string subject, out string body, out string htmlBody, out bool addFeedbackFormImages,
            out bool addStartingActAttachments, string timeZone, string imgSatisfiedId = null, string imgUnsatisfiedId = null, bool processFeedback = true)
        {
            int ticketID = act.liActHdTicketId.Value;
            subject = "";
            body = "";
            htmlBody = "";
            addFeedbackFormImages = false;
            addStartingActAttachments = false;

            var emailTemplatesLocals = localizationRepository.GetEmailTemplateBySectionAndKind(ticket.liHdTicketHdSectionId, sNotificationKind, cultureInfo.LCID);
            if (emailTemplatesLocals != null)
            {
                subject = emailTemplatesLocals.LocalizedSubject;
                body = emailTemplatesLocals.LocalizedTextBody;
            }
            else
            {
                return false;
            }

            // Ticket values default to empty strings, zero ids and null deadlines, so a null model
            // still lets the placeholders below be replaced with empty text.
            string sTicketMessageTag = "";
            string sTicketTitle = "";
            string sTicketSLA = "";
            string sService = "";
            string sServicePhone = "";
            string sServiceProcess = "";
            string sTicketStatus = "";
            int iTicketSLAId = 0;
            int RelatedAccountId = 0;
            DateTime? tTicketDeadline = null;
            DateTime? tFirstReactionDeadline = null;
            if (model != null)
            {
                sTicketMessageTag = model.TicketMessageTag;
                sTicketTitle = model.TicketTitle;
                sTicketSLA = model.TicketSla;
                sService = model.TicketService;
                sServicePhone = model.TicketServicePhone;
                sServiceProcess = model.TicketServiceProcess;
                sTicketStatus = model.TicketStatus;
                if (model.TicketDeadline != null)
                    tTicketDeadline = (DateTime)model.TicketDeadline;
                if (model.FirstReactionDeadline != null)
                    tFirstReactionDeadline = (DateTime)model.FirstReactionDeadline;
                iTicketSLAId = model.liHdTicketSlaId;
                RelatedAccountId = model.RelatedAccountId;
            }
            // Deadlines are stored in UTC; each one is converted to the recipient's time zone and
            // formatted with the culture's date format, and a missing deadline becomes an empty
            // string.
            string sTicketDeadline = tTicketDeadline == null ? "" : ((DateTime)tTicketDeadline).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, cultureInfo.DateTimeFormat, true);
            string sFirstReactionDeadline = tFirstReactionDeadline == null ? "" : ((DateTime)tFirstReactionDeadline).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, cultureInfo.DateTimeFormat, true);
            var sWebAppUrl = propertyRepository.WebAppUrl.Value;
            // With a configured web app URL of {WebAppUrl} and ticket 42 this gives
            // {WebAppUrl}/Ticket/42; without one it is empty, and both HTML anchors then have an
            // empty href.
            string sTicketUrl = sWebAppUrl == null ? "" : string.Format("{0}/Ticket/{1}", sWebAppUrl, act.liActHdTicketId);
            string htmlTicketUrl = "<a href=\"" + sTicketUrl + "\">" + sTicketUrl + "</a>";
            string htmlTicketMessageTag = "<a href=\"" + sTicketUrl + "\">" + sTicketMessageTag + "</a>";
            string sTicketInfo = helper.GetTicketTable(model, TicketField.AllFields, timeZone, cultureInfo.DateTimeFormat, false, null);
            string htmlTicketInfo = helper.GetHtmlTicketTable(model, TicketField.AllFields, timeZone, cultureInfo.DateTimeFormat, false);

            string stOriginalMessage = helper.GetOriginalMessage(startingAct, timeZone, cultureInfo.DateTimeFormat, true, true, "");
            string htmlOriginalMessage = helper.GetOriginalMessageHtml(startingAct, timeZone, cultureInfo.DateTimeFormat, true, true, "");
            string sOriginalMessageSubject = startingAct.sAct;
            string sOriginalMessageAttachments = helper.GetAttachmentNames(startingAct.iActId);

            // The HTML body is derived from the raw text template before any placeholder is
            // filled, so both bodies start from the same wording and values are then inserted
            // separately into each.
            htmlBody = helper.GetClearHtmlHead();
            htmlBody += helper.GetHtmlFriendly(body);

            // Bold tags written in the template survive into the HTML body as real tags after the
            // friendly conversion turns them into &lt;b&gt; text, while the plain-text body below
            // simply drops them.
            htmlBody = htmlBody.Replace("&lt;b&gt;", "<b>");
            htmlBody = htmlBody.Replace("&lt;/b&gt;", "</b>");

            body = body.Replace("<b>", "");
            body = body.Replace("</b>", "");

            // For each plain value the text body and subject get it as is, and the HTML body gets
            // it through GetHtmlFriendly.
            body = body.Replace(TemplateExtensions.Wrap("TicketID"), act.liActHdTicketId.ToString());
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketID"), helper.GetHtmlFriendly(act.liActHdTicketId.ToString()));

            subject = subject.Replace(TemplateExtensions.Wrap("TicketID"), act.liActHdTicketId.ToString());
            body = body.Replace(TemplateExtensions.Wrap("TicketMessageTag"), sTicketMessageTag);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketMessageTag"), helper.GetHtmlFriendly(sTicketMessageTag));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketMessageTag"), sTicketMessageTag);
            body = body.Replace(TemplateExtensions.Wrap("TicketTitle"), sTicketTitle);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketTitle"), helper.GetHtmlFriendly(sTicketTitle));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketTitle"), sTicketTitle);
            body = body.Replace(TemplateExtensions.Wrap("TicketDeadline"), sTicketDeadline);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketDeadline"), helper.GetHtmlFriendly(sTicketDeadline));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketDeadline"), sTicketDeadline);
            body = body.Replace(TemplateExtensions.Wrap("FirstReactionDeadline"), sFirstReactionDeadline);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("FirstReactionDeadline"), helper.GetHtmlFriendly(sFirstReactionDeadline));
            subject = subject.Replace(TemplateExtensions.Wrap("FirstReactionDeadline"), sFirstReactionDeadline);
            body = body.Replace(TemplateExtensions.Wrap("TicketSLA"), sTicketSLA);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketSLA"), helper.GetHtmlFriendly(sTicketSLA));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketSLA"), sTicketSLA);
            body = body.Replace(TemplateExtensions.Wrap("TicketService"), sService);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketService"), helper.GetHtmlFriendly(sService));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketService"), sService);
            body = body.Replace(TemplateExtensions.Wrap("TicketServicePhone"), sServicePhone);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketServicePhone"), helper.GetHtmlFriendly(sServicePhone));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketServicePhone"), sServicePhone);
            body = body.Replace(TemplateExtensions.Wrap("TicketServiceProcess"), sServiceProcess);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketServiceProcess"), helper.GetHtmlFriendly(sServiceProcess));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketServiceProcess"), sServiceProcess);
            body = body.Replace(TemplateExtensions.Wrap("TicketStatus"), sTicketStatus);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketStatus"), helper.GetHtmlFriendly(sTicketStatus));
            subject = subject.Replace(TemplateExtensions.Wrap("TicketStatus"), sTicketStatus);
            // Placeholders from here on are not replaced in the subject; the URL, link and ticket
            // table placeholders get prebuilt markup in the HTML body instead of an escaped value.
            body = body.Replace(TemplateExtensions.Wrap("TicketUrl"), sTicketUrl);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketUrl"), htmlTicketUrl);
            body = body.Replace(TemplateExtensions.Wrap("TicketMessageTagLink"), sTicketUrl);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketMessageTagLink"), htmlTicketMessageTag);
            body = body.Replace(TemplateExtensions.Wrap("TicketInfo"), sTicketInfo);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("TicketInfo"), htmlTicketInfo);
            // Feedback placeholders are handled by the helper only when processFeedback is true;
            // otherwise they stay in the bodies as written.
            if (processFeedback)
            {
                helper.ProcessFeedback(ticketID, ref body, ref htmlBody, out addFeedbackFormImages, imgSatisfiedId, imgUnsatisfiedId);
            }
            // One message fills both the requester and solver placeholders; the text and HTML
            // versions are checked for null separately, so either body can keep its placeholder.
            if (msg != null)
            {
                body = body.Replace(TemplateExtensions.Wrap("MessageForRequester"), msg);
                body = body.Replace(TemplateExtensions.Wrap("MessageForSolver"), msg);
            }
            if (htmlMsg != null)
            {
                htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("MessageForRequester"), helper.GetHtmlContent(htmlMsg));
                htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("MessageForSolver"), helper.GetHtmlContent(htmlMsg));
            }
            
            // The following placeholders are looked up only when present in the subject or one of
            // the bodies, so their values and any repository calls are skipped for templates that
            // do not use them. Impact, urgency and priority names go into the HTML body without
            // the friendly conversion.
            string sKey = TemplateExtensions.Wrap("Impact");
            if (body.Contains(sKey) || htmlBody.Contains(sKey) || subject.Contains(sKey))
            {
                string sImpact = model.ImpactName;
                subject = subject.Replace(sKey, sImpact);
                body = body.Replace(sKey, sImpact);
                htmlBody = htmlBody.Replace(sKey, sImpact);
            }
            sKey = TemplateExtensions.Wrap("Urgency");
            if (body.Contains(sKey) || htmlBody.Contains(sKey) || subject.Contains(sKey))
            {
                string sUrgency = model.UrgencyName;
                subject = subject.Replace(sKey, sUrgency);
                body = body.Replace(sKey, sUrgency);
                htmlBody = htmlBody.Replace(sKey, sUrgency);
            }
            sKey = TemplateExtensions.Wrap("Priority");
            if (body.Contains(sKey) || htmlBody.Contains(sKey) || subject.Contains(sKey))
            {
                string sPriority = model.PriorityName;
                subject = subject.Replace(sKey, sPriority);
                body = body.Replace(sKey, sPriority);
                htmlBody = htmlBody.Replace(sKey, sPriority);
            }
            sKey = TemplateExtensions.Wrap("RelatedAccountId");
            if (body.Contains(sKey) || htmlBody.Contains(sKey) || subject.Contains(sKey))
            {
                // When no account exists for the id, including the default id of 0 when the model
                // is null, the placeholder becomes empty text.
                var sAccount = accountRepository.GetById(RelatedAccountId)?.sAccount ?? "";
                subject = subject.Replace(sKey, sAccount);
                body = body.Replace(sKey, sAccount);
                htmlBody = htmlBody.Replace(sKey, helper.GetHtmlFriendly(sAccount));
            }
            // Linked object names are joined with ", "; for linked ids 5 and 9 named Printer and
            // PC this gives "Printer, PC". An id with no object contributes "-", and a ticket with
            // no linked objects gives "-".
            sKey = TemplateExtensions.Wrap("Objects");
            if (body.Contains(sKey) || htmlBody.Contains(sKey) || subject.Contains(sKey))
            {
                var nodes = ticketNodeRepository.GetLinkedNodes(ticketID);
                var sNodes = "";
                foreach (var idNode in nodes)
                {
                    var sNode = objectRepository.GetById(idNode)?.txtName ?? "-";
                    sNodes = string.IsNullOrEmpty(sNodes) ? sNode : sNodes + ", " + sNode;
                }
                if (string.IsNullOrEmpty(sNodes))
                    sNodes = "-";
                subject = subject.Replace(sKey, sNodes);
                body = body.Replace(sKey, sNodes);
                htmlBody = htmlBody.Replace(sKey, helper.GetHtmlFriendly(sNodes));
            }
            sKey = TemplateExtensions.Wrap("ObjectsPath");
            if (body.Contains(sKey) || htmlBody.Contains(sKey) || subject.Contains(sKey))
            {
                var nodes = ticketNodeRepository.GetLinkedNodes(ticketID);
                var sNodes = "";
                foreach (var idNode in nodes)
                {
                    var node = objectRepository.GetById(idNode);
                    // Each entry is the object's path, a slash and its name, e.g. path Site/Floor1
                    // and name Printer give Site/Floor1/Printer; when the object is missing the
                    // entry is just "/".
                    var sNode = node?.txtPath + "/" + node?.txtName;

                    sNodes = string.IsNullOrEmpty(sNodes) ? sNode : sNodes + ", " + sNode;
                }
                if (string.IsNullOrEmpty(sNodes))
                    sNodes = "-";
                subject = subject.Replace(sKey, sNodes);
                body = body.Replace(sKey, sNodes);
                htmlBody = htmlBody.Replace(sKey, helper.GetHtmlFriendly(sNodes));
            }
            // This placeholder only removes itself from the bodies and raises the flag, so the
            // caller attaches the starting act's attachments to the mail.
            sKey = TemplateExtensions.Wrap("OriginalMessageAttachments");
            if (body.Contains(sKey) || htmlBody.Contains(sKey))
            {
                body = body.Replace(sKey, string.Empty);
                htmlBody = htmlBody.Replace(sKey, string.Empty);
                addStartingActAttachments = true;
            }
            sKey = TemplateExtensions.Wrap("ApprovalResultWithComment");
            if (body.Contains(sKey) || htmlBody.Contains(sKey))
            {
                // The approval result and the latest important message keep their HTML in the HTML
                // body and are stripped to plain text for the text body.
                var textResult = messageTemplateService.GetLastApprovalResultWithComment(ticketID);
                body = body.Replace(sKey, HtmlUtils.StripHtml(textResult));
                htmlBody = htmlBody.Replace(sKey, textResult);
            }

            sKey = TemplateExtensions.Wrap("LatestImportantMessage");
            if (body.Contains(sKey) || htmlBody.Contains(sKey))
            {
                var text = messageTemplateService.GetLatestImportantMessage(ticketID);
                body = body.Replace(sKey, HtmlUtils.StripHtml(text));
                htmlBody = htmlBody.Replace(sKey, text);
            }

            // Original message placeholders take the starting act's message, subject and
            // attachment names computed earlier.
            body = body.Replace(TemplateExtensions.Wrap("OriginalMessage"), stOriginalMessage);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("OriginalMessage"), htmlOriginalMessage);
            body = body.Replace(TemplateExtensions.Wrap("OriginalMessageSubject"), sOriginalMessageSubject);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("OriginalMessageSubject"), helper.GetHtmlFriendly(sOriginalMessageSubject));
            body = body.Replace(TemplateExtensions.Wrap("OriginalMessageAttachmentList"), sOriginalMessageAttachments);
            htmlBody = htmlBody.Replace(TemplateExtensions.Wrap("OriginalMessageAttachmentList"), helper.GetHtmlFriendly(sOriginalMessageAttachments));

            //Custom values
            helper.ProcessTicketCustomColumnVariables(ticketID, ref subject, ref body, ref htmlBody, cultureInfo, timeZone);
            // Requester, solver and requested-for variables are resolved from the ticket's person
            // ids, after all built-in placeholders have been filled.
            helper.ProcessTicketRequesterVariables(ticketID, ref subject, ref body, ref htmlBody, ticket.liHdTicketUserPersonId, cultureInfo, timeZone);
            helper.ProcessTicketSolverVariables(ticketID, ref subject, ref body, ref htmlBody, ticket.liHdTicketSolverPersonId, cultureInfo, timeZone);
            helper.ProcessTicketRequestedForVariables(ticketID, ref subject, ref body, ref htmlBody, ticket.RequestedForPersonId, cultureInfo, timeZone);
            helper.ProcessTicketServiceCustomColumnVariables(ticket.liHdTicketHdSectionId, ref subject, ref body, ref htmlBody, cultureInfo, timeZone);
            helper.ProcessTicketSlaCustomColumnVariables(iTicketSLAId, ref subject, ref body, ref htmlBody, cultureInfo, timeZone);

            // Line breaks are turned into HTML breaks only after every substitution, so line
            // breaks inside inserted values become visible breaks as well.
            htmlBody = htmlBody.Replace("\r\n", "<br />");

            return true;
        }

        /// <summary>
        /// Mutates the given act and persists it: the HTML is stripped of JavaScript and closed
        /// with the helper's end part, the same HTML reduced to plain text becomes the act notice,
        /// and the mail subject becomes the act subject.
        /// </summary>
        private void UpdateDueDateOriginalActHtml(tAct act, string mailHtmlBody, string mailSubject)
        {
            string mailHtmlBodyWithFooter = mailHtmlBody;
            mailHtmlBodyWithFooter = mailHtmlBodyWithFooter.StripJavaScript();
            mailHtmlBodyWithFooter = mailHtmlBodyWithFooter + helper.GetHtmlEnd();

            var sActBodyText = HtmlUtils.StripHtml(mailHtmlBodyWithFooter);
            
            act.sAct = mailSubject;
            act.mActNotice = sActBodyText;
            act.ActHtml = mailHtmlBodyWithFooter;

            actRepository.Update(act);
        }

        /// <summary>
        /// Does nothing when there are no mentioned ids, mentions are disabled, or the ticket does
        /// not exist. Teams is notified before any e-mail check, so Teams still receives the
        /// mention when e-mail sending is not configured or the section or act is missing; those
        /// cases return before the usage counter is updated.
        /// </summary>
        public void NotifyOnMention(int ticketId, int actId, IEnumerable<int> mentionedPersonIds, string authorName, MentionContext context)
        {
            Log.Trace("{TicketId} {ActId} {MentionedPersonIds} {Context}", ticketId, actId, mentionedPersonIds, context);
            if (mentionedPersonIds == null || !mentionedPersonIds.Any())
                return;
            if (propertyRepository.Mentions_Disable.Value)
                return;

            var ticket = ticketRepository.GetById(ticketId);
            if (ticket == null)
                return;

            // Notify via Teams
            teamsNotificationService.NotifyOnMention(ticket, mentionedPersonIds, context, actId, authorName);

            // Notify via email (only to persons that have not disabled email notifications)
            if (!smtpService.IsSendingEmailsConfigured())
                return;

            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            if (section == null)
                return;

            var act = actRepository.GetById(actId);
            if (act == null)
                return;

            var url = propertyRepository.WebAppUrl.Value + "/Ticket/" + ticketId;
            var actHtmlBody = act.ActHtml;
            // The plain-text quote of the act is computed once from its HTML, with a missing HTML
            // body treated as empty, and reused for every recipient.
            var actTextBody = StringLib.StripHtml(actHtmlBody ?? string.Empty, "----Original message----");

            foreach (var personId in mentionedPersonIds)
            {
                var person = personRepository.GetById(personId);
                // Unknown persons, persons without an e-mail address and disabled accounts receive
                // no e-mail.
                if (person == null || string.IsNullOrEmpty(person.sPersonEmail) || person.bPersonAccountDisabled)
                    continue;
                
                // Only an explicit profile value of 0 opts a person out; a missing profile value
                // gives null, which does not equal 0, so the mail is still sent.
                var emailEnabled = profileValueService.Get(person.iPersonId, "Software\\ALC\\Service Desk\\SendNotificationByEmail")?.IntValue;
                if (emailEnabled == 0)
                    continue;

                // The thread culture is switched to the recipient's locale for the duration of the
                // block, so the localized texts used below are in that person's language, and it
                // is restored when the block ends.
                using (LanguageUtil.ChangeThreadLanguageTemporarily(helper.GetCultureInfo(person.iPersonLocaleId)))
                {
                    var message = new MailMessage();
                    // The sender is set only when the section address parses; an unparsable
                    // recipient address skips this person entirely.
                    if (helper.TryMailAddress(section.sHdSectionEmail) is MailAddress fromAddress)
                        message.From = fromAddress;
                    if (helper.TryMailAddress(person.sPersonEmail, person.sPerson) is MailAddress toAddress)
                        message.To.Add(toAddress);
                    else
                        continue; // Skip if email address is invalid

                    message.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                    var attachments = new List<Common.Model.Attachment>();

                    var alertText = Mimerex.API.Utils.MentionAlertHelper.GetMentionAlertText(context, authorName);
                    var textBody = alertText;
                    // The localized label is flattened to one line for the text body by removing
                    // its line breaks, while the HTML body below uses it unchanged through
                    // GetHtmlFriendly.
                    textBody += "\n\n" + Localization.BrBrMessageColonBrBrBr.Replace("\n", "").Replace("\r", "").Trim();
                    textBody += "\n" + actTextBody;
                    textBody += "\n\n" + string.Format(Localization.MentionedInTicketRelatesTo, ticket.sHdTicketMessageTag + " " + ticket.sHdTicket) + "\n" + url;

                    string htmlBody = helper.GetClearHtmlHead();
                    htmlBody += helper.GetHtmlFriendly(alertText);
                    htmlBody += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBrBrBr) + "</span>";
                    // Inserts the act's HTML with its pictures and collects the picture
                    // attachments into the list, which EncodeEmbeddedPictures then processes
                    // before mention spans are converted for Outlook and the content is added to
                    // the message.
                    htmlBody = helper.InsertHtmlIncludingPictures(htmlBody, actHtmlBody, actTextBody, actId, ref attachments, true);
                    htmlBody += "<br /><hr noshade class=\"quoted_message_line\">";
                    htmlBody += "<span class=\"base_font\">" + string.Format(Localization.MentionedInTicketRelatesTo, StringLib.CreateHtmlLink(url, ticket.sHdTicketMessageTag + " " + ticket.sHdTicket)) + "</span>";
                    htmlBody += helper.GetHtmlEnd();

                    htmlBody = htmlBody.Replace("\r\n", "<br />");
                    htmlBody = helper.EncodeEmbeddedPictures(ref htmlBody, ref attachments);
                    htmlBody = ConvertMimerexMentionsToOutlook(htmlBody);

                    helper.AddContentToEmail(ref message, textBody, htmlBody, attachments);
                    helper.SetAttachments(message, actId);
                    helper.AddXMimerexMessageIdHeader(ref message);
                    message.Headers.Add(@"Auto-Submitted", @"auto-generated");
                    message.Headers.Add(@"X-Mimerex-Auto-Submitted", @"auto-generated");
                    helper.SendEmail(message);
                }
            }

            // Update used mentions count
            int personSystemId = personRepository.GetSystem().iPersonId;
            // A missing counter starts at 0; it grows by the number of mentioned ids passed,
            // including persons skipped above. For a stored value of 10 and three mentioned ids
            // the new value is 13.
            int mentionsUsed = profileValueService.Get(personSystemId, "UserMentionsUsed")?.IntValue ?? 0;
            mentionsUsed += mentionedPersonIds.Count();
            profileValueService.InsertOrUpdate(personSystemId, "UserMentionsUsed", null, mentionsUsed);
        }

        /// <summary>
        /// Matches a span whose class attribute is exactly mimerex-mention in double quotes, in any
        /// case, and captures its inner text, which must contain no further tags.
        /// </summary>
        private static readonly Regex MimerexMentionRegex =
            new Regex(
                "<span\\s[^>]*class\\s*=\\s*\"mimerex-mention\"[^>]*>(?<text>[^<]+)</span>",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Captures the value of a double-quoted data-mention-email attribute, matched without
        /// regard to case.
        /// </summary>
        private static readonly Regex DataMentionEmailRegex =
            new Regex(
                "data-mention-email\\s*=\\s*\"(?<email>[^\"]+)\"",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
}
