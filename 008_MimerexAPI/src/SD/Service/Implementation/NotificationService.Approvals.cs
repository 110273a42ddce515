/*
 * Sends email notifications about ticket approval events: a rejection, an expiry, a cancellation,
 * a new approval item waiting for approvers, and a finished approval item. Each public method
 * loads the ticket and any approval records, passes the event to teamsNotificationService, and
 * returns early if SMTP sending is not configured. Otherwise it collects recipients and builds one
 * localized message for each new address, using that recipient's culture and time zone. Messages
 * are queued in a dictionary keyed by address, so a repeated address gets only one mail, and the
 * dictionary goes to helper.SendEmails in a single call at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Global;
using Rebex.Mail;
using Rebex.Mime.Headers;
using Attachment = Mimerex.API.Common.Model.Attachment;

namespace Mimerex.API.SD.Service.Implementation
{
    public partial class NotificationService : ServiceBase, INotificationService
    {
        /// <summary>
        /// Tells the ticket's solvers or operators that an approval item was rejected, quoting the
        /// approver's notes and attaching the item's documents. A missing approval item returns
        /// silently, while a missing ticket throws ArgumentException.
        /// </summary>
        public void NotifyOnTicketRejected(int ticketApprovalItemId)
        {
            Log.Trace("{TicketApprovalItemId}", ticketApprovalItemId);

            var approvalItem = ticketApprovalItemRepository.GetById(ticketApprovalItemId);

            // This is the only method in this group that returns quietly on an unknown id; the
            // others throw ArgumentException instead.
            if (approvalItem == null)
                return;

            var approval = ticketApprovalRepository.GetById(approvalItem.liHdTicketApprovalItemHdTicketApprovalId);

            var ticketId = approval.liHdTicketApprovalHdTicketId;

            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            // Teams is notified before the SMTP check, so Teams still gets the event when email
            // sending is switched off.
            teamsNotificationService.NotifyOnTicketRejected(ticket);

            if (!smtpService.IsSendingEmailsConfigured())
                return;

            var approvalItemNotes = approvalItem.mHdTicketApprovalItemNotes;
            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            // Recipients are resolved from the ticket's starting act, and a null starting act id
            // is passed as 0.
            var ticketSolvers = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId ?? 0, false);

            // The requester's last process is looked up once and quoted under every recipient's
            // message if it exists.
            var originalMessage = actRepository.GetLastProcessFromRequester(ticketId);

            var messages = new Dictionary<string, MailMessage>();

            // Documents of the accepted or rejected item are loaded once, outside the loop, and
            // attached to every message.
            var approvalItemDocuments = helper.GetApprovalAcceptedOrRejectedDocuments(ticketApprovalItemId);

            foreach (var ticketSolver in ticketSolvers)
            {
                // The disposable returned here changes the thread language until the end of this
                // loop iteration, so each Localization string and helper text below comes out in
                // this recipient's language.
                var locale = helper.GetCultureInfo(ticketSolver?.iPersonLocaleId);
                using var l = LanguageUtil.ChangeThreadLanguageTemporarily(locale);

                var timeZone = personService.GetTimeZoneWithFallback(ticketSolver);
                // Ticket info is fetched again for each recipient because its content depends on
                // the recipient's LCID.
                var ticketInfo = ticketRepository.GetNotificationInfo(approval.liHdTicketApprovalHdTicketId, locale.LCID);

                var message = new MailMessage();
                // From is set only when the section email parses to an address; otherwise the
                // message keeps MailMessage's default sender.
                var fromAddress = helper.TryMailAddress(section.sHdSectionEmail);
                if (fromAddress != null)
                {
                    message.From = fromAddress;
                }
                var toAddress = helper.TryMailAddress(ticketSolver.sPersonEmail, ticketSolver.sPerson);

                // A recipient is skipped if the address is invalid or already queued. For example,
                // two operators sharing one mailbox produce a single message, built for whichever
                // of them comes first.
                if (toAddress != null && !messages.ContainsKey(toAddress.Address))
                {
                    message.To.Add(toAddress);
                    // The subject is built by CropAndAddTag from the ticket name and its message
                    // tag.
                    message.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                   

                    // The plain and HTML bodies are built side by side from the same pieces. The
                    // HTML body starts from the shared head markup.
                    var body = helper.GetHtmlFriendly(Localization.RequestWasRejectedDot);
                    var bodyHtml = helper.GetClearHtmlHead();

                    bodyHtml += helper.GetHtmlFriendly(Localization.RequestWasRejectedDot);

                    var attachments = new List<Attachment>();
                    // The comment section appears only for non-empty notes. The HTML version
                    // inserts the notes' HTML and may add inline pictures to attachments through
                    // the ref argument.
                    if (approvalItemNotes != null && approvalItemNotes.Length > 0)
                    {
                        body += string.Format(Localization.BrBrCommentColonBrParam + " ", approvalItemNotes);
                        bodyHtml += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrCommentColonBr) + "</span>";

                        var approvalItemNotesHtml = approvalItem.ApprovalItemNotesHtml;

                        bodyHtml = helper.InsertHtmlIncludingPictures(bodyHtml, approvalItemNotesHtml, approvalItemNotes, ticketApprovalItemId, ref attachments);
                    }

                    body += Environment.NewLine;
                    body += Environment.NewLine;

                    // The ticket table covers all fields, with dates shown in the recipient's time
                    // zone and date format. Only the plain body gets the ticket URL appended.
                    body += helper.GetTicketTable(ticketInfo, TicketField.AllFields, timeZone, locale.DateTimeFormat, false);
                    body += helper.GetTicketUrl(ticketId);

                    bodyHtml += helper.GetHtmlTicketTable(ticketInfo, TicketField.AllFields, timeZone, locale.DateTimeFormat, false);

                    // When a requester message exists, its plain text is appended to body. Its
                    // HTML is reduced with StringLib.ExtractBody before insertion, and its
                    // pictures are attached under the act's id.
                    if (originalMessage != null)
                    {
                        body += Environment.NewLine;
                        var message_tempPlain = helper.GetOriginalMessage(originalMessage, timeZone, locale.DateTimeFormat, true);
                        body += message_tempPlain;

                        bodyHtml += "<br />";
                        var message_tempHtml = helper.GetOriginalMessageHtml(originalMessage, timeZone, locale.DateTimeFormat, true);
                        message_tempHtml = StringLib.ExtractBody(message_tempHtml);
                        bodyHtml = helper.InsertHtmlIncludingPictures(bodyHtml, message_tempHtml, message_tempPlain, originalMessage.iActId,
                            ref attachments);
                    }

                    // Fixed closing tags finish the HTML document. Every CRLF left in the markup
                    // then becomes a <br /> so that line breaks from text content still show.
                    bodyHtml += "<br /><br /></td></tr></table></body></html>";
                    bodyHtml = bodyHtml.Replace("\r\n", "<br />");
                    // Plain body, HTML body, inline attachments and the item documents are
                    // combined into the message, and then the X-Mimerex message id header is
                    // added.
                    helper.AddContentToEmail(ref message, body, bodyHtml, attachments, approvalItemDocuments);
                    helper.AddXMimerexMessageIdHeader(ref message);
                    // The ContainsKey check above ensures this Add never meets a duplicate key.
                    messages.Add(toAddress.Address, message);
                }
            }
            // All queued messages are sent together after the loop, and the dictionary is empty if
            // no recipient qualified.
            helper.SendEmails(messages);
        }

        /// <summary>
        /// Tells the ticket's solvers or operators that the approval expired. It follows the
        /// rejection flow but has no notes and no item documents, and a missing ticket throws
        /// ArgumentException.
        /// </summary>
        public void NotifyOnTicketExpired(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            teamsNotificationService.NotifyOnTicketExpired(ticket);

            if (!smtpService.IsSendingEmailsConfigured())
                return;

            // Recipients come from the ticket's starting act, and 0 is used when that act id is
            // null.
            var ticketSolvers = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId ?? 0, false);

           
            var originalMessage = actRepository.GetLastProcessFromRequester(ticketId);
            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            var messages = new Dictionary<string, MailMessage>();

            foreach (var ticketSolver in ticketSolvers)
            {
                // The thread language follows each recipient's locale for the rest of the
                // iteration, so the localized text below is in their language.
                var locale = helper.GetCultureInfo(ticketSolver?.iPersonLocaleId);
                using var l = LanguageUtil.ChangeThreadLanguageTemporarily(locale);

                var timeZone = personService.GetTimeZoneWithFallback(ticketSolver);
                var ticketInfo = ticketRepository.GetNotificationInfo(ticketId, locale.LCID);

                var message = new MailMessage();
                var fromAddress = helper.TryMailAddress(section.sHdSectionEmail);
                if (fromAddress != null)
                {
                    message.From = fromAddress;
                }
                var toAddress = helper.TryMailAddress(ticketSolver.sPersonEmail, ticketSolver.sPerson);

                // Invalid or already queued addresses are skipped, so each mailbox receives at
                // most one message.
                if (toAddress != null && !messages.ContainsKey(toAddress.Address))
                {
                    message.To.Add(toAddress);
                    message.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                    // The plain body starts with the raw localized sentence, while the HTML body
                    // uses the GetHtmlFriendly form of the same text.
                    var body = Localization.ApprovalOfRequestExpiredDot;

                    var bodyHtml = helper.GetClearHtmlHead();
                    bodyHtml += helper.GetHtmlFriendly(Localization.ApprovalOfRequestExpiredDot);

                    body += Environment.NewLine;
                    body += Environment.NewLine;

                    body += helper.GetTicketTable(ticketInfo, TicketField.AllFields, timeZone, locale.DateTimeFormat, false);
                    body += helper.GetTicketUrl(ticketId);

                    bodyHtml += helper.GetHtmlTicketTable(ticketInfo, TicketField.AllFields, timeZone, locale.DateTimeFormat, false);
                    // Here the attachments only collect inline pictures from the quoted requester
                    // message.
                    var attachments = new List<Attachment>();
                    if (originalMessage != null)
                    {
                        body += Environment.NewLine;
                        var message_tempPlain = helper.GetOriginalMessage(originalMessage, timeZone, locale.DateTimeFormat, true);
                        body += message_tempPlain;

                        bodyHtml += "<br />";
                        var message_tempHtml = helper.GetOriginalMessageHtml(originalMessage, timeZone, locale.DateTimeFormat, true);
                        message_tempHtml = StringLib.ExtractBody(message_tempHtml);
                        bodyHtml = helper.InsertHtmlIncludingPictures(bodyHtml, message_tempHtml, message_tempPlain, originalMessage.iActId,
                            ref attachments);
                    }

                    bodyHtml += "<br /><br /></td></tr></table></body></html>";
                    bodyHtml = bodyHtml.Replace("\r\n", "<br />");
                    // No document list is passed here, unlike in the rejection notice.
                    helper.AddContentToEmail(ref message, body, bodyHtml, attachments);
                    helper.AddXMimerexMessageIdHeader(ref message);
                    messages.Add(toAddress.Address, message);
                }
            }
            // Every message built in the loop is handed over in one send call.
            helper.SendEmails(messages);
        }

        /// <summary>
        /// Tells the ticket's solvers or operators that the approval was canceled. Its steps match
        /// the expiry notice and only the localized sentence differs.
        /// </summary>
        public void NotifyOnTicketApprovalCanceled(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
            teamsNotificationService.NotifyOnTicketApprovalCanceled(ticket);
            if (!smtpService.IsSendingEmailsConfigured())
                return;

            var ticketSolvers = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId ?? 0, false);

            var originalMessage = actRepository.GetLastProcessFromRequester(ticketId);
            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            var messages = new Dictionary<string, MailMessage>();

            foreach (var ticketSolver in ticketSolvers)
            {
                // The recipient's culture is applied to the thread until the end of this
                // iteration.
                var locale = helper.GetCultureInfo(ticketSolver?.iPersonLocaleId);
                using var l = LanguageUtil.ChangeThreadLanguageTemporarily(locale);

                var timeZone = personService.GetTimeZoneWithFallback(ticketSolver);
                var ticketInfo = ticketRepository.GetNotificationInfo(ticketId, locale.LCID);

                var message = new MailMessage();
                var fromAddress = helper.TryMailAddress(section.sHdSectionEmail);
                if (fromAddress != null)
                {
                    message.From = fromAddress;
                }
                var toAddress = helper.TryMailAddress(ticketSolver.sPersonEmail, ticketSolver.sPerson);

                // An invalid or repeated address gets no message.
                if (toAddress != null && !messages.ContainsKey(toAddress.Address))
                {
                    message.To.Add(toAddress);
                    message.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                    var body = Localization.ApprovalOfRequestWasCanceledDot;

                    var bodyHtml = helper.GetClearHtmlHead();
                    bodyHtml += helper.GetHtmlFriendly(Localization.ApprovalOfRequestWasCanceledDot);

                    body += Environment.NewLine;
                    body += Environment.NewLine;

                    body += helper.GetTicketTable(ticketInfo, TicketField.AllFields, timeZone, locale.DateTimeFormat, false);
                    body += helper.GetTicketUrl(ticketId);

                    bodyHtml += helper.GetHtmlTicketTable(ticketInfo, TicketField.AllFields, timeZone, locale.DateTimeFormat, false);
                    var attachments = new List<Attachment>();
                    if (originalMessage != null)
                    {
                        body += Environment.NewLine;
                        var message_tempPlain = helper.GetOriginalMessage(originalMessage, timeZone, locale.DateTimeFormat, true);
                        body += message_tempPlain;

                        bodyHtml += "<br />";
                        var message_tempHtml = helper.GetOriginalMessageHtml(originalMessage, timeZone, locale.DateTimeFormat, true);
                        message_tempHtml = StringLib.ExtractBody(message_tempHtml);
                        bodyHtml = helper.InsertHtmlIncludingPictures(bodyHtml, message_tempHtml, message_tempPlain, originalMessage.iActId,
                            ref attachments);
                    }

                    bodyHtml += "<br /><br /></td></tr></table></body></html>";
                    bodyHtml = bodyHtml.Replace("\r\n", "<br />");
                    // Only inline pictures from the quoted requester message are attached.
                    helper.AddContentToEmail(ref message, body, bodyHtml, attachments);
                    helper.AddXMimerexMessageIdHeader(ref message);
                    messages.Add(toAddress.Address, message);
                }
            }
            helper.SendEmails(messages);
        }

        /// <summary>
        /// Sends the approval request for an item to its authorities, and personId is passed to the
        /// authority lookup along with the item id. Each approver gets a personalized message, with
        /// an optional satisfaction feedback form when the requester is an authority and the
        /// advanced feedback module is active.
        /// </summary>
        public void NotifyOnTicketApprovalItem(int ticketApprovalItemId, int? personId)
        {
            Log.Trace("{TicketApprovalItemId} {PersonId}", ticketApprovalItemId, personId);

            var ticketApprovalItem = ticketApprovalItemRepository.GetById(ticketApprovalItemId) ?? throw new ArgumentException(Localization.ApprovalItemDoesNotExist, nameof(ticketApprovalItemId));

            // A missing approval yields ticket id 0, which goes on to the ticket lookup; a null
            // result there throws ArgumentException.
            var ticketId = ticketApprovalRepository.GetById(ticketApprovalItem.liHdTicketApprovalItemHdTicketApprovalId)?.liHdTicketApprovalHdTicketId ?? 0;

            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
            teamsNotificationService.NotifyOnTicketApprovalItem(ticket, ticketApprovalItemId, personId);
            if (!smtpService.IsSendingEmailsConfigured())
                return;

            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);


            // This is false when the schema item id is null, when the schema item is missing, or
            // when it does not mark the requester as an authority.
            var isRequesterApprovalNecessaryForFeedback = approvalSchemaItemRepository.GetById(
                            ticketApprovalItem.liHdTicketApprovalItemApprovalSchemaItemId ?? 0)?.AuthorityRequester ?? false;

            var authorities = ticketApprovalItemRepository.GetApprovalAuthorities(personId, ticketApprovalItemId);

            var messages = new Dictionary<string, MailMessage>();
            // Documents of the act holding the message for the approver are loaded once and
            // attached to every request.
            var documents = helper.GetActDocuments(ticketApprovalItem.MessageForApproverActId);


            // bodyHtml_Save holds the HTML to be written back to that act after the loop. It is
            // overwritten on every qualifying iteration, so the last qualifying recipient decides
            // what is stored.
            var bodyHtml_Save = "";
            var feedbackInserted = false;
            // The feedback form requires both the requester-authority flag and an activated
            // FeedbackAdvanced module.
            var isFeedbackActivated = isRequesterApprovalNecessaryForFeedback && activationKeyService.IsModuleActivated(ModuleType.FeedbackAdvanced);

            foreach (var authority in authorities)
            {
                var locale = helper.GetCultureInfo(authority?.iPersonLocaleId);
                using var l = LanguageUtil.ChangeThreadLanguageTemporarily(locale);

                var timeZone = personService.GetTimeZoneWithFallback(authority);
                var ticketInfo = ticketRepository.GetNotificationInfo(ticketId, locale.LCID);

                var message = new MailMessage();
                var fromAddress = helper.TryMailAddress(section.sHdSectionEmail);
                if (fromAddress != null)
                {
                    message.From = fromAddress;
                }
                var toAddress = helper.TryMailAddress(authority.sPersonEmail, authority.sPerson);

                // Besides invalid and repeated addresses, section mailboxes are excluded here.
                if (toAddress != null && !sectionService.IsSectionEmail(toAddress.Address) && !messages.ContainsKey(toAddress.Address))
                {
                    var attachments = new List<Attachment>();
                    // The approver text is rendered for this authority's person id and LCID, so
                    // wording can differ per approver.
                    var messageForApprover = helper.GetMessageForApprover(ticketId, ticketApprovalItemId, authority.iPersonId, locale.LCID);

                    message.To.Add(toAddress);
                    message.Subject = Localization.ForApproval + ": " + string.Format(Localization.ParamParam, ticket.sHdTicketMessageTag, ticket.sHdTicket);
                    // Remove(MessageLengthLimit) keeps only the first MessageLengthLimit
                    // characters. For example, a subject five characters over the limit loses its
                    // last five characters.
                    message.Subject = message.Subject.Length > MessageLengthLimit ? message.Subject.Remove(MessageLengthLimit) : message.Subject;

                    var bodyHtml = helper.GetClearHtmlHead();
                    // The approver message is used as both the HTML and the plain source, and
                    // inline pictures are collected under the approval item id.
                    bodyHtml = helper.InsertHtmlIncludingPictures(bodyHtml, messageForApprover, messageForApprover, ticketApprovalItemId, ref attachments);

                    // The plain text is stripped from the HTML before the closing markup and the
                    // CRLF-to-<br /> conversion are applied.
                    var bodyPlain = HtmlUtils.StripHtml(bodyHtml);

                    bodyHtml = bodyHtml + helper.GetHtmlEnd();

                    bodyHtml = bodyHtml.Replace("\r\n", "<br />");

                    
                    bodyHtml_Save = bodyHtml;
                    var act =  actRepository.GetById(ticketApprovalItem.MessageForApproverActId);

                    

                    // When the act exists, its stored HTML replaces the rendered body as the value
                    // to save back.
                    if (act is not null)
                     bodyHtml_Save = act.ActHtml;
                    LinkedResource feedbackForm = null;
                    LinkedResource feedbackForm_NotSignificance = null;
                    // ProcessFeedback edits both bodies through ref and reports through
                    // feedbackInserted whether the form went in. It receives the content ids of
                    // the two linked resources so the HTML can refer to them. The form placeholder
                    // is removed from the saved HTML so it does not stay in the stored act.
                    if (isFeedbackActivated)
                    {
                        var feedbackremplate = helper.SatisfactionFeedbackHelper();
                        feedbackForm = feedbackremplate.FeedbackForm;
                        feedbackForm_NotSignificance = feedbackremplate.FeedbackForm_NotSignificance;

                        helper.ProcessFeedback(ticketId,ref bodyPlain,ref bodyHtml, out feedbackInserted, feedbackForm.ContentId.Id, feedbackForm_NotSignificance.ContentId.Id);
                        bodyHtml_Save = bodyHtml_Save.Replace(TemplateExtensions.Wrap("FeedbackGeneralForm"), "");
                    }
                    else if (!isRequesterApprovalNecessaryForFeedback)
                    {
                        bodyPlain = bodyPlain.Replace(TemplateExtensions.Wrap("FeedbackGeneralForm"), "");
                        bodyHtml = bodyHtml.Replace(TemplateExtensions.Wrap("FeedbackGeneralForm"), "");
                    }
                    
                    helper.AddContentToEmail(ref message, bodyPlain, bodyHtml, attachments, documents);
                    helper.AddXMimerexMessageIdHeader(ref message);
                    // The single & evaluates both operands. The two feedback images are added as
                    // linked resources only when the HTML is non-empty and the form was inserted.
                    if (!string.IsNullOrEmpty(bodyHtml) & feedbackInserted)
                    {
                        message.Resources.Add(feedbackForm);
                        message.Resources.Add(feedbackForm_NotSignificance);
                    }

                    messages.Add(toAddress.Address, message);

                }
            }

            // The saved HTML is written to the act only with feedback enabled and a positive act
            // id, and this happens before the mails are sent.
            if (isFeedbackActivated && ticketApprovalItem.MessageForApproverActId > 0)
            {
                helper.UpdateMailNotificationInDb(ticketApprovalItem.MessageForApproverActId, bodyHtml_Save);
            }
            helper.SendEmails(messages);
        }

        /// <summary>
        /// Tells the item's other authorities the outcome of an approval item. It does nothing when
        /// the result is NA or when the item's person is the system person.
        /// </summary>
        public void NotifyOnTicketApprovalItemFinished(int ticketApprovalItemId)
        {
            Log.Trace("{TicketApprovalItemId}", ticketApprovalItemId);

            var approvalItem = ticketApprovalItemRepository.GetById(ticketApprovalItemId) ?? throw new ArgumentException(Localization.ApprovalItemDoesNotExist, nameof(ticketApprovalItemId));

            // These early returns also skip the Teams notification.
            if (approvalItem == null ||
                Equals(Common.Model.Database.tHdTicketApprovalItem.ApprovalResult.NA,
                    (Common.Model.Database.tHdTicketApprovalItem.ApprovalResult)approvalItem.liHdTicketApprovalItemHdTicketApprovalItemResultId) ||
                (approvalItem.liHdTicketApprovalItemPersonId ?? 0) == personRepository.GetSystem().iPersonId)
                return;

            var approval = ticketApprovalRepository.GetById(approvalItem.liHdTicketApprovalItemHdTicketApprovalId);
            // A missing approval yields ticket id 0, and a null ticket lookup then throws
            // ArgumentException.
            var ticketId = approval?.liHdTicketApprovalHdTicketId ?? 0;

            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
            var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            teamsNotificationService.NotifyOnTicketApprovalItemFinished(ticket, ticketApprovalItemId, approvalItem);
            // Authorities are looked up by item id only. With none, the method stops here, after
            // Teams has been notified and before the SMTP check.
            var authorities = ticketApprovalItemRepository.GetApprovalAuthorities(approvalItemId: ticketApprovalItemId);
            if (!authorities.Any())
                return;

            if (!smtpService.IsSendingEmailsConfigured())
                return;

            var messages = new Dictionary<string, MailMessage>();

            var approvalItemResult = (Common.Model.Database.tHdTicketApprovalItem.ApprovalResult)approvalItem.liHdTicketApprovalItemHdTicketApprovalItemResultId;
            // The sender is the authority matching the approver or the deputy approver. It is null
            // if neither appears in the list and is passed on to the body builder as it is.
            var senderAuthority = authorities.FirstOrDefault(a => a.iPersonId == approvalItem.liHdTicketApprovalItemPersonId
                                                                 || a.iPersonId == approvalItem.DeputyApproverPersonId);
            foreach (var authority in authorities)
            {
                var locale = helper.GetCultureInfo(authority?.iPersonLocaleId);
                using var l = LanguageUtil.ChangeThreadLanguageTemporarily(locale);

                var timeZone = personService.GetTimeZoneWithFallback(authority);

                var message = new MailMessage();

                // The person who accepted or rejected is not mailed about their own decision. Only
                // liHdTicketApprovalItemPersonId is compared here, not the deputy.
                if ((approvalItemResult.Equals(Common.Model.Database.tHdTicketApprovalItem.ApprovalResult.Accepted) ||
                     approvalItemResult.Equals(Common.Model.Database.tHdTicketApprovalItem.ApprovalResult.Rejected)) &&
                    approvalItem.liHdTicketApprovalItemPersonId == authority.iPersonId)
                    continue;

                var fromAddress = helper.TryMailAddress(section.sHdSectionEmail);
                if (fromAddress != null)
                {
                    message.From = fromAddress;
                }
                var toAddress = helper.TryMailAddress(authority.sPersonEmail, authority.sPerson);

                // Invalid addresses, section mailboxes and already queued addresses are skipped.
                if (toAddress == null || sectionService.IsSectionEmail(toAddress.Address) || messages.ContainsKey(toAddress.Address))
                    continue;

                // The subject is cropped by helper.CropSubject and is also passed into the body
                // builder.
                var renderedSubject = helper.CropSubject(Localization.ForApproval + ": " + string.Format(Localization.TicketNameWithTag, ticket.sHdTicket, ticket.sHdTicketMessageTag));
                // The whole body comes from the helper, using the result, the approval records,
                // the sender, the locale and the time zone. The plain version is produced by
                // stripping that HTML.
                var bodyHtml = helper.BuildApprovalItemFinishedHtmlNotification(approvalItemResult, approvalItem, approval, senderAuthority, ticket, section, renderedSubject, locale.LCID, timeZone, locale.DateTimeFormat);
                var bodyPlain = HtmlUtils.StripHtml(bodyHtml);
                var bodyHtmlCompleted = string.Empty;
                
                // The final HTML is the shared head plus the body with its newlines turned into
                // <br />.
                bodyHtmlCompleted = helper.GetClearHtmlHead() + StringLib.ReplaceNewLinesWithBr(bodyHtml);

                message.To.Add(toAddress);
                message.Subject = renderedSubject;
                helper.AddContentToEmail(ref message, bodyPlain, bodyHtmlCompleted);
                helper.AddXMimerexMessageIdHeader(ref message);

                messages.Add(toAddress.Address, message);
            }
            // All queued result notices are sent in a single call.
            helper.SendEmails(messages);
        }
    }
}
