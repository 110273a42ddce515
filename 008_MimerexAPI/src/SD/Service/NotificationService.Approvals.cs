/*
 * Sends email notifications for ticket approval events: a rejected request, an expired or canceled
 * approval, an item waiting for approval, and a finished approval item. Each method loads the
 * ticket, and the approval item where one is given, and passes the event to the Teams notification
 * service before it checks whether SMTP sending is configured, so Teams can be notified even when
 * no email goes out. It then walks the recipients (ticket solvers or operators, or approval
 * authorities) and switches the thread language to each recipient's culture. For each recipient it
 * builds a plain-text body and an HTML body. Messages are collected in a dictionary keyed by
 * recipient address, which removes duplicates, and are sent in one batch at the end.
 */
namespace Mimerex.API.SD.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;

    using Microsoft.Extensions.DependencyInjection;
    using Rebex;
    using Rebex.Mail;
    using MailMessage = Rebex.Mail.MailMessage;
    using Rebex.Mime.Headers;

    using Mimerex.Global;

    using Mimerex.API.Common.Model;
    using Mimerex.API.Common.Model.Database;
    using Mimerex.API.Common.Service;
    using Mimerex.API.Resources;
    using Mimerex.API.SD.Model;
    using Mimerex.API.Utils;

    using Newtonsoft.Json;


    using Mimerex.API.SD.Repository.Interfaces;
    using Mimerex.API.SD.Service.Interfaces;
    using Mimerex.API.Common.Repository.Interfaces;
    using Mimerex.API.Common.Service.Interfaces;
    using System.Xml.Linq;

    public partial class NotificationService : ServiceBase, INotificationService
    {
        /// <summary>
        /// Emails the ticket's solvers or operators that the request was rejected. The email
        /// carries the approver's notes (plain and HTML, with embedded pictures), the ticket table,
        /// and the requester's last message, and attaches the documents linked to the accepted or
        /// rejected approval item.
        /// </summary>
        public void NotifyOnTicketRejected(int ticketApprovalItemId)
        {
            Log.Trace("{TicketApprovalItemId}", ticketApprovalItemId);

            // load item
            tHdTicketApprovalItem approvalItem = this.ticketApprovalItemRepository.GetById(ticketApprovalItemId);
            // An unknown approval item ends the call without any Teams or email notification,
            // whereas the ticket lookup below throws.
            if (approvalItem == null)
            {
                return;
            }

            // load approval
            tHdTicketApproval approval = this.ticketApprovalRepository.GetById(approvalItem.liHdTicketApprovalItemHdTicketApprovalId);

            // load ticket
            int ticketId = approval.liHdTicketApprovalHdTicketId;
            // A missing ticket throws an ArgumentException carrying the localized "ticket does not
            // exist" text.
            tHdTicket ticket = this.ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            // teams notifications
            this.teamsNotificationService.NotifyOnTicketRejected(ticket);

            // smtp not setted, email will not be sended
            if (!this.smtpService.IsSendingEmailsConfigured())
            {
                // The Teams notification has already been sent above; only the email part is
                // skipped.
                return;
            }

            // load item
            string employeeNotes = approvalItem.mHdTicketApprovalItemNotes;

            // load section
            tHdSection section = this.sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            // load solvers
            IEnumerable<tPerson> solvers = this.ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId ?? 0);

            // load last process (new from requester)
            tAct lastProcess = this.actRepository.GetLastProcessFromRequester(ticketId);

            // configure dictionary for emails
            Dictionary<string, Rebex.Mail.MailMessage> emails = new();

            //Zistuje vsetky prilohy, ktore su naviazane na akceptovanu aj zamietnutu schvalovaciu polozku
            IEnumerable<tDocument> alatDocuments = this.helper.GetApprovalAcceptedOrRejectedDocuments(ticketApprovalItemId);

            // for all solvers
            foreach (tPerson solver in solvers)
            {
                // The solver's locale id may be null here; GetCultureInfo decides which culture is
                // used in that case.
                CultureInfo cultureInfo = this.helper.GetCultureInfo(solver?.iPersonLocaleId);

                // The language switch is scoped to this using block, so the localized strings, the
                // ticket table and the date formats below are produced in this recipient's
                // language.
                using (LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo))
                {
                    // This time zone and the culture's date format are used to render every date
                    // in the ticket table and in the original message.
                    string personTimeZone = this.personService.GetTimeZoneWithFallback(solver);

                    // load ntf
                    NotificationModel ntf = this.ticketRepository.GetNotificationInfo(approval.liHdTicketApprovalHdTicketId, cultureInfo.LCID);

                    // configure mail message
                    MailMessage mailMessage = new();

                    // sender address
                    MailAddress senderAddress;
                    // From is set only when the section's email parses as an address; otherwise
                    // the message keeps Rebex's default sender.
                    if ((senderAddress = this.helper.TryMailAddress(section.sHdSectionEmail)) != null)
                    {
                        mailMessage.From = senderAddress;
                    }

                    // recipient address (person)
                    MailAddress emailTo = this.helper.TryMailAddress(solver.sPersonEmail, solver.sPerson);
                    // Solvers without a usable address are skipped, and so is any later solver
                    // whose address is already in the dictionary, so the first solver with a given
                    // address wins. The message object created above is simply dropped in those
                    // cases.
                    if (emailTo != null && !emails.ContainsKey(emailTo.Address))
                    {
                        mailMessage.To.Add(emailTo);

                        // The subject is built by CropAndAddTag from the ticket name and its
                        // message tag.
                        mailMessage.Subject = this.CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                        // The plain-text body starts from the same HTML-friendly rejection
                        // sentence as the HTML body. The HTML body is the head from
                        // GetClearHtmlHead followed by that sentence.
                        string message = this.helper.GetHtmlFriendly(Localization.RequestWasRejectedDot);
                        string htmlMessage = this.helper.GetClearHtmlHead();
                        htmlMessage += this.helper.GetHtmlFriendly(Localization.RequestWasRejectedDot);

                        List<Common.Model.Attachment> attachments = new();
                        // Notes are added only when they are non-empty. Null and "" are treated
                        // the same, so neither produces a comment heading.
                        if (employeeNotes != null && employeeNotes.Length > 0)
                        {
                            // The plain notes are formatted into the localized comment template,
                            // which also supplies the line-break markup around them.
                            message += string.Format(Localization.BrBrCommentColonBrParam + " ", employeeNotes);
                            htmlMessage += "<span class=\"title_font\">" + this.helper.GetHtmlFriendly(Localization.BrBrCommentColonBr) + "</span>";

                            string employeeNotesHtml = approvalItem.ApprovalItemNotesHtml;
                            // The HTML version of the notes is merged in by
                            // InsertHtmlIncludingPictures. It receives the plain notes as well,
                            // and it collects embedded images into the attachments list by ref,
                            // keyed to this approval item.
                            htmlMessage = this.helper.InsertHtmlIncludingPictures(htmlMessage, employeeNotesHtml, employeeNotes, ticketApprovalItemId, ref attachments);
                        }

                        // The two newlines separate the intro and notes from the ticket table in
                        // the plain-text body.
                        message += Environment.NewLine;
                        message += Environment.NewLine;

                        // table
                        message += this.helper.GetTicketTable(ntf, TicketField.AllFields, personTimeZone, cultureInfo.DateTimeFormat, false);
                        // link
                        message += this.helper.GetTicketUrl(ticketId);

                        // The HTML table uses the same fields, time zone and date format as the
                        // text table. The ticket URL above is appended only to the plain-text
                        // body.
                        htmlMessage += this.helper.GetHtmlTicketTable(ntf, TicketField.AllFields, personTimeZone, cultureInfo.DateTimeFormat, false);

                        // last process
                        if (lastProcess != null)
                        {
                            // The requester's last message is appended to both bodies when there
                            // is one. A ticket with no such process simply ends after the table.
                            message += Environment.NewLine;
                            string originalMessage = this.helper.GetOriginalMessage(lastProcess, personTimeZone, cultureInfo.DateTimeFormat, true, true);
                            message += originalMessage;

                            htmlMessage += "<br />";
                            string lastProcessHtml = this.helper.GetOriginalMessageHtml(lastProcess, personTimeZone, cultureInfo.DateTimeFormat, true, true);
                            // ExtractBody keeps only the body content of the generated HTML
                            // document, so that it can be nested inside this message's HTML
                            // without a second html/head section.
                            lastProcessHtml = StringLib.ExtractBody(lastProcessHtml);
                            // Pictures embedded in the original message are keyed by the act id,
                            // not by the approval item id, and are added to the same attachments
                            // list as the notes' pictures.
                            htmlMessage = this.helper.InsertHtmlIncludingPictures(htmlMessage, lastProcessHtml, originalMessage, lastProcess.iActId, ref attachments);
                        }
                        // Appends the closing tags for the cell, row, table, body and html
                        // elements after all content has been added.
                        htmlMessage += "<br /><br /></td></tr></table></body></html>";

                        // replace characters for html break line
                        htmlMessage = htmlMessage.Replace("\r\n", "<br />");

                        // Passes both bodies, the collected inline pictures, and the approval-item
                        // documents. The same document set is used for every recipient.
                        this.helper.AddContentToEmail(ref mailMessage, message, htmlMessage, attachments, alatDocuments);
                        // Each message gets its own X-Mimerex message id header before it is
                        // stored.
                        this.helper.AddXMimerexMessageIdHeader(ref mailMessage);

                        // Adding under the address both keeps the message for sending and makes
                        // the ContainsKey check skip later solvers with the same address.
                        emails.Add(emailTo.Address, mailMessage);
                    }
                }
            }

            // Everything is sent in one batch after the loop. The dictionary is empty when no
            // solver had a usable, unique address.
            this.helper.SendEmails(emails);
        }

        /// <summary>
        /// Emails solvers or operators that the approval of the request expired. It builds the same
        /// text and HTML layout as the rejection notice, but with no approver notes and no
        /// approval-item documents.
        /// </summary>
        public void NotifyOnTicketExpired(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            // load ticket
            tHdTicket ticket = this.ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            // teams notifications
            this.teamsNotificationService.NotifyOnTicketExpired(ticket);

            // smtp not setted, email will not be sended
            if (!this.smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            // load solvers
            IEnumerable<tPerson> solvers = this.ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId ?? 0);

            // load last process (new from requester)
            tAct lastProcess = this.actRepository.GetLastProcessFromRequester(ticketId);

            // load section
            tHdSection section = this.sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            // configure dictionary for emails
            Dictionary<string, Rebex.Mail.MailMessage> emails = new();

            // for all solvers
            foreach (tPerson solver in solvers)
            {
                // The solver's locale id may be null; GetCultureInfo chooses the culture in that
                // case.
                CultureInfo cultureInfo = this.helper.GetCultureInfo(solver?.iPersonLocaleId);

                using (LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo))
                {
                    string personTimeZone = this.personService.GetTimeZoneWithFallback(solver);

                    // load ntf
                    NotificationModel ntf = this.ticketRepository.GetNotificationInfo(ticketId, cultureInfo.LCID);

                    // configure mail message
                    MailMessage mailMessage = new();

                    // sender address
                    MailAddress senderAddress;
                    // The sender is set only when the section email is a valid address.
                    if ((senderAddress = this.helper.TryMailAddress(section.sHdSectionEmail)) != null)
                    {
                        mailMessage.From = senderAddress;
                    }

                    // recipient address (person)
                    MailAddress emailTo = this.helper.TryMailAddress(solver.sPersonEmail, solver.sPerson);
                    // Invalid addresses and addresses already queued are skipped, so each address
                    // receives one message.
                    if (emailTo != null && !emails.ContainsKey(emailTo.Address))
                    {
                        mailMessage.To.Add(emailTo);

                        mailMessage.Subject = this.CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                        // The plain-text body uses the raw localized sentence, while the HTML body
                        // uses its HTML-friendly form.
                        string message = Localization.ApprovalOfRequestExpiredDot;
                        string htmlMessage = this.helper.GetClearHtmlHead();
                        htmlMessage += this.helper.GetHtmlFriendly(Localization.ApprovalOfRequestExpiredDot);

                        message += Environment.NewLine;
                        message += Environment.NewLine;

                        // table
                        message += this.helper.GetTicketTable(ntf, TicketField.AllFields, personTimeZone, cultureInfo.DateTimeFormat, false);
                        // link
                        message += this.helper.GetTicketUrl(ticketId);

                        // The ticket link is added only to the plain-text body; the HTML body gets
                        // only the table.
                        htmlMessage += this.helper.GetHtmlTicketTable(ntf, TicketField.AllFields, personTimeZone, cultureInfo.DateTimeFormat, false);

                        List<Common.Model.Attachment> attachments = new();
                        // last process
                        if (lastProcess != null)
                        {
                            message += Environment.NewLine;
                            string originalMessage = this.helper.GetOriginalMessage(lastProcess, personTimeZone, cultureInfo.DateTimeFormat, true, true);
                            message += originalMessage;

                            htmlMessage += "<br />";
                            string lastProcessHtml = this.helper.GetOriginalMessageHtml(lastProcess, personTimeZone, cultureInfo.DateTimeFormat, true, true);
                            // Only the body of the original message's HTML is kept before it is
                            // merged in with its pictures keyed by the act id.
                            lastProcessHtml = StringLib.ExtractBody(lastProcessHtml);
                            htmlMessage = this.helper.InsertHtmlIncludingPictures(htmlMessage, lastProcessHtml, originalMessage, lastProcess.iActId, ref attachments);
                        }
                        htmlMessage += "<br /><br /></td></tr></table></body></html>";

                        // replace characters for html break line
                        htmlMessage = htmlMessage.Replace("\r\n", "<br />");

                        // No document list is passed here, so the only attachments are pictures
                        // embedded in the requester's last message.
                        this.helper.AddContentToEmail(ref mailMessage, message, htmlMessage, attachments);

                        this.helper.AddXMimerexMessageIdHeader(ref mailMessage);
                        emails.Add(emailTo.Address, mailMessage);
                    }
                }
            }

            this.helper.SendEmails(emails);
        }

        /// <summary>
        /// Emails solvers or operators that the approval was canceled. The flow matches the expiry
        /// notice; only the localized sentence differs.
        /// </summary>
        public void NotifyOnTicketApprovalCanceled(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            // load ticket
            tHdTicket ticket = this.ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            // teams notifications
            this.teamsNotificationService.NotifyOnTicketApprovalCanceled(ticket);

            // smtp not setted, email will not be sended
            if (!this.smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            // load solvers
            IEnumerable<tPerson> solvers = this.ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId ?? 0);

            // load last process (new from requester)
            tAct lastProcess = this.actRepository.GetLastProcessFromRequester(ticketId);

            // load section
            tHdSection section = this.sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            // configure dictionary for emails
            Dictionary<string, MailMessage> emails = new();

            // for all solvers
            foreach (tPerson solver in solvers)
            {
                CultureInfo cultureInfo = this.helper.GetCultureInfo(solver?.iPersonLocaleId);

                // Localized texts and date formats for this solver are resolved inside this scope.
                using (LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo))
                {
                    string personTimeZone = this.personService.GetTimeZoneWithFallback(solver);

                    // load ntf
                    NotificationModel ntf = this.ticketRepository.GetNotificationInfo(ticketId, cultureInfo.LCID);

                    // configure mail message
                    MailMessage mailMessage = new();

                    // sender address
                    MailAddress senderAddress;
                    if ((senderAddress = this.helper.TryMailAddress(section.sHdSectionEmail)) != null)
                    {
                        mailMessage.From = senderAddress;
                    }

                    // recipient address (person)
                    MailAddress emailTo = this.helper.TryMailAddress(solver.sPersonEmail, solver.sPerson);
                    // The first solver with a given valid address gets the message; invalid or
                    // repeated addresses are skipped.
                    if (emailTo != null && !emails.ContainsKey(emailTo.Address))
                    {
                        mailMessage.To.Add(emailTo);

                        mailMessage.Subject = this.CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                        string message = Localization.ApprovalOfRequestWasCanceledDot;
                        string htmlMessage = this.helper.GetClearHtmlHead();
                        htmlMessage += this.helper.GetHtmlFriendly(Localization.ApprovalOfRequestWasCanceledDot);

                        message += Environment.NewLine;
                        message += Environment.NewLine;

                        // table
                        message += this.helper.GetTicketTable(ntf, TicketField.AllFields, personTimeZone, cultureInfo.DateTimeFormat, false);
                        // link
                        message += this.helper.GetTicketUrl(ticketId);

                        htmlMessage += this.helper.GetHtmlTicketTable(ntf, TicketField.AllFields, personTimeZone, cultureInfo.DateTimeFormat, false);

                        List<Mimerex.API.Common.Model.Attachment> attachments = new();
                        // last process
                        if (lastProcess != null)
                        {
                            message += Environment.NewLine;
                            string originalMessage = this.helper.GetOriginalMessage(lastProcess, personTimeZone, cultureInfo.DateTimeFormat, true, true);
                            message += originalMessage;

                            htmlMessage += "<br />";
                            string lastProcessHtml = this.helper.GetOriginalMessageHtml(lastProcess, personTimeZone, cultureInfo.DateTimeFormat, true, true);
                            lastProcessHtml = StringLib.ExtractBody(lastProcessHtml);
                            // Pictures from the requester's last message are collected into
                            // attachments, keyed by the act id.
                            htmlMessage = this.helper.InsertHtmlIncludingPictures(htmlMessage, lastProcessHtml, originalMessage, lastProcess.iActId, ref attachments);
                        }
                        htmlMessage += "<br /><br /></td></tr></table></body></html>";

                        // replace characters for html break line
                        htmlMessage = htmlMessage.Replace("\r\n", "<br />");

                        // Only the inline pictures are attached; no ticket or approval documents
                        // are added.
                        this.helper.AddContentToEmail(ref mailMessage, message, htmlMessage, attachments);

                        this.helper.AddXMimerexMessageIdHeader(ref mailMessage);
                        emails.Add(emailTo.Address, mailMessage);
                    }
                }
            }

            this.helper.SendEmails(emails);
        }

        /// <summary>
        /// Emails the approval authorities of an item, asking them to approve it. personId is
        /// passed both to the Teams notification and to the authority lookup that selects the
        /// recipients. For items whose schema allows custom approvers, a satisfaction feedback form
        /// can be embedded, and the stored approver message is then updated.
        /// </summary>
        public void NotifyOnTicketApprovalItem(int ticketApprovalItemId, int? personId)
        {
            Log.Trace("{TicketApprovalItemId} {PersonId}", ticketApprovalItemId, personId);

            // load approval item
            tHdTicketApprovalItem ticketApprovalItem = this.ticketApprovalItemRepository.GetById(ticketApprovalItemId)
                ?? throw new ArgumentException(Localization.ApprovalItemDoesNotExist, "ticketApprovalItemId");

            // When the approval record is missing, the ticket id falls back to 0, and that id goes
            // through the same ticket lookup and not-found check below.
            int ticketId = this.ticketApprovalRepository.GetById(ticketApprovalItem.liHdTicketApprovalItemHdTicketApprovalId)?.liHdTicketApprovalHdTicketId ?? 0;

            // load ticket
            tHdTicket ticket = this.ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            // teams notifications
            this.teamsNotificationService.NotifyOnTicketApprovalItem(ticket, ticketApprovalItemId, personId);

            // smtp not setted, email will not be sended
            if (!this.smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            // load section
            tHdSection section = this.sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            // load custom approver
            bool isCustom = this.approvalSchemaItemRepository.GetById(ticketApprovalItem.liHdTicketApprovalItemApprovalSchemaItemId ?? 0)?.AuthorityRequester ?? false;

            // configure dictionary for emails
            Dictionary<string, Rebex.Mail.MailMessage> emails = new();

            // These documents come from the act that holds the message for the approver, and they
            // are attached to every recipient's email.
            IEnumerable<tDocument> documents = this.helper.GetActDocuments(ticketApprovalItem.MessageForApproverActId);

            // htmlContent is reassigned for each recipient. After the loop it holds the last
            // processed recipient's value, or "" if no recipient reached the body-building step,
            // and that value is written back below.
            string htmlContent = "";
            // haveFeedback is set only by ProcessFeedback in the satisfaction branch. When
            // satisfaction is false it stays false, so no feedback images are attached.
            bool haveFeedback = false;
            // Satisfaction feedback requires both a custom-approver schema item and an activated
            // module check; non-custom items never query the activation key service.
            bool satisfaction = isCustom ? this.activationKeyService.IsModuleActivated(2290) : false;

            foreach (tPerson person in this.ticketApprovalItemRepository.GetApprovalAuthorities(personId, ticketApprovalItemId))
            {
                CultureInfo cultureInfo = this.helper.GetCultureInfo(person?.iPersonLocaleId);

                using (LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo))
                {
                    string personTimeZone = this.personService.GetTimeZoneWithFallback(person);

                    // load ntf
                    NotificationModel ntf = this.ticketRepository.GetNotificationInfo(ticketId, cultureInfo.LCID);

                    // configure mail message
                    MailMessage mailMessage = new();

                    // sender address
                    MailAddress senderAddress;
                    if ((senderAddress = this.helper.TryMailAddress(section.sHdSectionEmail)) != null)
                    {
                        mailMessage.From = senderAddress;
                    }

                    // recipient address (person)
                    MailAddress emailTo = this.helper.TryMailAddress(person.sPersonEmail, person.sPerson);
                    // Besides invalid and duplicate addresses, addresses that belong to a section
                    // mailbox are also skipped, so section mailboxes do not receive approval
                    // requests.
                    if (emailTo != null
                        && !this.sectionService.IsSectionEmail(emailTo.Address)
                        && !emails.ContainsKey(emailTo.Address))
                    {
                        List<Mimerex.API.Common.Model.Attachment> attachments = new();
                        string message;
                        string messageHtml;

                        // The approver message is rendered for this specific person and locale, so
                        // its content can differ between recipients.
                        string messageForApprover = this.helper.GetMessageForApprover(ticketId, ticketApprovalItemId, person.iPersonId, cultureInfo.LCID, true);

                        mailMessage.To.Add(emailTo);

                        // The subject is the localized "For approval" prefix followed by the tag
                        // and the ticket name, formatted with the ParamParam template.
                        mailMessage.Subject = Localization.ForApproval + ": " + string.Format(Localization.ParamParam, ticket.sHdTicketMessageTag, ticket.sHdTicket);
                        // The subject is cut to MessageLengthLimit characters with Remove. If the
                        // limit were 100, a 130-character subject would keep only its first 100
                        // characters. Subjects at or under the limit are left unchanged.
                        mailMessage.Subject = mailMessage.Subject.Length > MessageLengthLimit ? mailMessage.Subject.Remove(MessageLengthLimit) : mailMessage.Subject;

                        messageHtml = this.helper.GetClearHtmlHead();
                        // The approver message is passed both as HTML and as its plain fallback,
                        // and its pictures are collected under the approval item id.
                        messageHtml = this.helper.InsertHtmlIncludingPictures(messageHtml, messageForApprover, messageForApprover, ticketApprovalItemId, ref attachments);

                        // The plain text is stripped from the head and message before the closing
                        // markup is appended and before CRLF becomes <br />, so the text keeps its
                        // own line breaks.
                        message = HtmlUtils.StripHtml(messageHtml);
                        messageHtml += this.helper.GetHtmlEnd();
                        messageHtml = messageHtml.Replace("\r\n", "<br />");
                        // htmlContent defaults to the email HTML, but the stored HTML of the
                        // approver-message act replaces it when that act exists.
                        htmlContent = messageHtml;

                        tAct act = this.actRepository.GetById(ticketApprovalItem.MessageForApproverActId);
                        if (act != null)
                        {
                            htmlContent = act.ActHtml;
                        }

                        // Add FEEDBACK TEMPLATE
                        LinkedResource png = null;
                        LinkedResource gif = null;
                        if (satisfaction)
                        {
                            (png, gif) = this.helper.SatisfactionFeedbackHelper();
                            this.helper.ProcessFeedback(ticketId, ref message, ref messageHtml, out haveFeedback, png.ContentId.Id, gif.ContentId.Id);
                            // The feedback placeholder is removed from the content that is saved
                            // back, while the sent email bodies carry the processed feedback form.
                            htmlContent = htmlContent.Replace(TemplateExtensions.Wrap("FeedbackGeneralForm"), "");
                        }
                        else
                        {
                            // For non-custom items the placeholder is removed from both bodies.
                            // Custom items without satisfaction keep the placeholder text
                            // untouched.
                            if (!isCustom)
                            {
                                message = message.Replace(TemplateExtensions.Wrap("FeedbackGeneralForm"), "");
                                messageHtml = messageHtml.Replace(TemplateExtensions.Wrap("FeedbackGeneralForm"), "");
                            }
                        }

                        this.helper.AddContentToEmail(ref mailMessage, message, messageHtml, attachments, documents);
                        this.helper.AddXMimerexMessageIdHeader(ref mailMessage);

                        // The two feedback images are attached only when an HTML body exists and
                        // feedback was actually inserted. Otherwise png and gif are not added,
                        // even when they were created.
                        if (!string.IsNullOrEmpty(messageHtml) && haveFeedback)
                        {
                            mailMessage.Resources.Add(png);
                            mailMessage.Resources.Add(gif);
                        }
                        // Storing the message under its address both queues it and prevents a
                        // second message to the same address.
                        emails.Add(emailTo.Address, mailMessage);
                    }
                }
            }

            // The stored approver message is updated once, after all recipients, and only when
            // satisfaction is on and the item references a positive act id.
            if (satisfaction && ticketApprovalItem.MessageForApproverActId > 0)
            {
                this.helper.UpdateMailNotificationInDb(ticketApprovalItem.MessageForApproverActId, htmlContent);
            }

            // Sends all collected messages in one batch; none are sent when every authority was
            // filtered out.
            this.helper.SendEmails(emails);
        }

        /// <summary>
        /// Notifies an item's approval authorities that the item was finished. It returns early
        /// when the item's result is NA or the item is assigned to the system person. For accepted
        /// or rejected results the assigned approver is left out. The body is built by
        /// BuildApprovalItemFinishedHtmlNotification.
        /// </summary>
        public void NotifyOnTicketApprovalItemFinished(int ticketApprovalItemId)
        {
            Log.Trace("{TicketApprovalItemId}", ticketApprovalItemId);

            // load item
            tHdTicketApprovalItem? approvalItem = this.ticketApprovalItemRepository.GetById(ticketApprovalItemId)
                ?? throw new ArgumentException(Localization.ApprovalItemDoesNotExist, "ticketApprovalItemId");

            // no notification for an item without result or assigned to the system user
            if (approvalItem is not null
                && tHdTicketApprovalItem.ApprovalResult.NA.Equals((tHdTicketApprovalItem.ApprovalResult)approvalItem.liHdTicketApprovalItemHdTicketApprovalItemResultId)
                || approvalItem.liHdTicketApprovalItemPersonId == this.personRepository.GetSystem().iPersonId)
                return;

            // load approval
            tHdTicketApproval approval = this.ticketApprovalRepository.GetById(approvalItem.liHdTicketApprovalItemHdTicketApprovalId);

            // A missing approval record leads to ticket id 0, which then goes through the same
            // lookup and not-found exception as any other id.
            int ticketId = approval?.liHdTicketApprovalHdTicketId ?? 0;

            // load ticket
            tHdTicket ticket = this.ticketRepository.GetById(ticketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            // load section
            tHdSection section = this.sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            // teams notifications
            this.teamsNotificationService.NotifyOnTicketApprovalItemFinished(ticket, ticketApprovalItemId, approvalItem);

            // Passing null as the person filter fetches authorities for the item itself, unlike
            // NotifyOnTicketApprovalItem, which passes the caller's person id.
            IEnumerable<tPerson> authorities = this.ticketApprovalItemRepository.GetApprovalAuthorities(null, ticketApprovalItemId);

            // The Teams notification above is sent even when this check finds no authorities and
            // the method returns without emails.
            bool canEmailSent = authorities.Any();

            // if there are no people, no email is sent
            if (!canEmailSent)
                return;

            // smtp not setted, email will not be sended
            if (!this.smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            // configure dictionary for emails
            Dictionary<string, Rebex.Mail.MailMessage> emails = new();

            // The stored result id is cast once to ApprovalResult. It decides who is skipped in
            // the loop and is passed to the body builder.
            tHdTicketApprovalItem.ApprovalResult natureOfDonePart = (tHdTicketApprovalItem.ApprovalResult)approvalItem.liHdTicketApprovalItemHdTicketApprovalItemResultId;

            // assigned approver or deputy approver of the item
            tPerson relationPerson = authorities.FirstOrDefault(cc => cc.iPersonId == approvalItem.liHdTicketApprovalItemPersonId || cc.iPersonId == approvalItem.DeputyApproverPersonId);

            // For an Accepted or Rejected result, the authority who is the assigned approver is
            // skipped before any address work. For other results, every authority with a usable
            // address is considered.
            foreach (tPerson person in authorities)
            {
                CultureInfo cultureInfo = this.helper.GetCultureInfo(person?.iPersonLocaleId);

                using (LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo))
                {
                    string personTimeZone = this.personService.GetTimeZoneWithFallback(person);

                    // configure mail message
                    MailMessage mailMessage = new();

                    // accepted or rejected item => the assigned approver is not notified
                    if ((natureOfDonePart.Equals(tHdTicketApprovalItem.ApprovalResult.Accepted) || natureOfDonePart.Equals(tHdTicketApprovalItem.ApprovalResult.Rejected)) && approvalItem.liHdTicketApprovalItemPersonId == person.iPersonId)
                        continue;

                    // sender address
                    MailAddress senderAddress;
                    // From is set only when the section email parses as an address.
                    if ((senderAddress = this.helper.TryMailAddress(section.sHdSectionEmail)) != null)
                    {
                        mailMessage.From = senderAddress;
                    }

                    // recipient address (person)
                    MailAddress emailTo = this.helper.TryMailAddress(person.sPersonEmail, person.sPerson);
                    // Invalid addresses, section mailboxes and addresses already queued are
                    // skipped with continue, so the message created above is dropped.
                    if (emailTo == null
                        || this.sectionService.IsSectionEmail(emailTo.Address)
                        || emails.ContainsKey(emailTo.Address))
                        continue;

                    // Unlike the approval request, the subject uses the TicketNameWithTag
                    // template, and CropSubject shortens it instead of an inline Remove.
                    string tempSubjectText = this.helper.CropSubject(Localization.ForApproval + ": " + string.Format(Localization.TicketNameWithTag, ticket.sHdTicket, ticket.sHdTicketMessageTag));

                    // The whole HTML body comes from the helper. The subject text, locale, time
                    // zone and date format let it localize and render the content for this
                    // recipient.
                    string messageHtml = this.helper.BuildApprovalItemFinishedHtmlNotification(natureOfDonePart, approvalItem, approval, relationPerson, ticket, section, tempSubjectText, cultureInfo.LCID, personTimeZone, cultureInfo.DateTimeFormat);

                    // The plain text is derived before newlines are converted, so it keeps its
                    // original line breaks.
                    string message = HtmlUtils.StripHtml(messageHtml);

                    string messageHtmlUtf8 = string.Empty;
                    // The empty-string initial value is replaced immediately. The body is the HTML
                    // head plus the content with newlines turned into <br />.
                    messageHtmlUtf8 = this.helper.GetClearHtmlHead() + StringLib.ReplaceNewLinesWithBr(messageHtml);

                    mailMessage.To.Add(emailTo);
                    mailMessage.Subject = tempSubjectText;

                    // Only the two bodies are passed; this notification has no attachments or
                    // inline resources.
                    this.helper.AddContentToEmail(ref mailMessage, message, messageHtmlUtf8);

                    this.helper.AddXMimerexMessageIdHeader(ref mailMessage);
                    // Keying by address ensures each recipient address receives one message.
                    emails.Add(emailTo.Address, mailMessage);
                }
            }

            // Sends every queued message together after all authorities have been processed.
            this.helper.SendEmails(emails);
        }
    }
}
