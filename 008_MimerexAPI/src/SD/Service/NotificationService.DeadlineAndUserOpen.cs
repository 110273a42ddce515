/*
 * Builds and sends the email notifications for two ticket events: a changed or cleared deadline,
 * and a ticket opened by its requester. For a deadline change, the requester path loads the act,
 * ticket, starting act, section and requester and forwards the event to teamsNotificationService.
 * It then either composes one mail for the requester, with opted-in participants added as
 * recipients, or only refreshes the act's stored HTML; after sending, it chains into the
 * subscriber notification. Each body comes from CustomNotification when that returns true,
 * otherwise from built-in text and HTML assembled under the recipient's temporary thread culture
 * and time zone. Mails are collected in dictionaries keyed by address, so no address gets two
 * mails from one batch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;

namespace Mimerex.API.SD.Service {
    /// <summary>
    /// Handles the creation and sending of service desk notification emails.
    /// </summary>
    public partial class NotificationService : Mimerex.API.Common.Service.ServiceBase, Mimerex.API.SD.Service.Interfaces.INotificationService {
        /// <summary>
        /// Sends notifications to requester about deadline change.
        /// </summary>
        public void NotifyOnTicketDeadlineChanged(int actId, DateTime oldDeadline, DateTime newDeadline, string message, string htmlMessage, bool notifyRequester = true) {
            // Entry point for a deadline change. The Teams call runs before any SMTP check, so it
            // happens even when email is not configured. Whenever CustomNotification returns true,
            // the act's stored HTML is refreshed through UpdateDueDateOriginalActHtml, whether or
            // not a mail is sent. A DateTime.MinValue deadline is treated as "no deadline": a new
            // value of MinValue means the deadline was removed, and an old value of MinValue means
            // one was set for the first time.
            Log.Trace("{ActId} {OldDeadline} {NewDeadline} {Message}", actId, oldDeadline, newDeadline, message);

            // Each of these lookups throws ArgumentException when it returns null, so a missing
            // act, ticket or starting act aborts the call before anything is sent. Only the act
            // lookup names its parameter.
            tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, "actId");
            tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
            // GetValueOrDefault turns a missing starting act id into 0, and the lookup result
            // decides whether that throws.
            tAct startAct = actRepository.GetById(ticket.liHdTicketStartingActId.GetValueOrDefault()) ?? throw new ArgumentException(Localization.ActDoesNotExist);
            tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
            tPerson requester = personRepository.GetById(ticket.liHdTicketUserPersonId);
            // These participants are candidates for being added to the requester's mail; the Where
            // below keeps only those with the deadline-change setting enabled.
            IEnumerable<PersonWithSectionSettings> participants = ticketParticipantRepository.GetWithSectionSettings(ticket.iHdTicketId, false);
            // Gives the requester's own settings in the ticket's section; a null result sends
            // control to the else branch, which sends no requester mail.
            vHdSectionPerson personSettings = sectionRepository.GetSettingsForPerson(ticket.liHdTicketHdSectionId, ticket.liHdTicketUserPersonId);

            teamsNotificationService.NotifyOnTicketDeadlineChanged(actId, ticket, newDeadline, personSettings, notifyRequester);

            // Collects outgoing mails keyed by recipient address; SendEmails later receives the
            // whole dictionary.
            Dictionary<string, MailMessage> messages = [];
            // A requester mail is built only when the caller asks for it and the requester's
            // section settings enable deadline-change notifications.
            if (notifyRequester && personSettings != null && personSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged) {
                // When email is not configured, this returns at once, so the act HTML is not
                // refreshed, nothing is sent, and subscribers are not notified.
                if (!smtpService.IsSendingEmailsConfigured()) {
                    return;
                }
                string timeZone = personService.GetTimeZoneWithFallback(requester);
                CultureInfo requesterCulture = personService.GetLanguage(requester);
                using (LanguageUtil.ChangeThreadLanguageTemporarily(requesterCulture)) {
                    MailMessage message1 = new MailMessage();
                    // Reads the per-person profile switch. A missing value becomes -1, and only an
                    // explicit 0 suppresses the mail. For example, missing → -1 → send, 1 → send,
                    // 0 → skip.
                    int? notifyValue = profileValueService.Get(requester.iPersonId, "Software\\ALC\\Service Desk\\SendNotificationByEmail", false)?.IntValue;
                    int notify = notifyValue ?? -1;

                    // TryMailAddress can yield null for an unusable section address; the From
                    // field is then left unset.
                    MailAddress mailFrom = helper.TryMailAddress(section.sHdSectionEmail);
                    if (mailFrom != null) {
                        message1.From = mailFrom;
                    }
                    bool messageCreated = false;
                    // A disabled account or an explicit opt-out skips the mail. messageCreated
                    // stays false, so the block further down still refreshes the act HTML.
                    if (!requester.bPersonAccountDisabled && notify != 0) {
                        MailAddress mailAddress = helper.TryGetRequesterMailAddressForNotification(ticket.iHdTicketId);
                        // Without a usable requester address no mail is built and messageCreated
                        // stays false.
                        if (mailAddress != null && !messages.ContainsKey(mailAddress.Address)) {
                            message1.To.Add(mailAddress);
                            if (requester.iPersonId == ticket.liHdTicketUserPersonId) {
                                // Opted-in participants go onto the same mail as extra To
                                // recipients, not as separate messages, so they get the
                                // requester's wording.
                                foreach (PersonWithSectionSettings sp in participants.Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged)) {
                                    MailAddress mail = helper.TryMailAddress(sp.PersonEmail, sp.Person.sPerson);
                                    if (mail != null) {
                                        message1.To.Add(mail);
                                    }
                                }
                            }
                            List<Mimerex.API.Common.Model.Attachment> attachments = [];
                            NotificationModel model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, requesterCulture.LCID);
                            // Takes the custom template path when CustomNotification returns true;
                            // its subject, text and HTML outputs replace the built-in content
                            // below.
                            if (CustomNotification(model, startAct, startAct, ticket, requesterCulture, "NotifyUserOnHdTicketDeadlineChanged", message ?? "", htmlMessage ?? "", out string subject, out string textContent, out string htmlContent, out _, out bool sendWithResources, timeZone, null, null, false)) {
                                // Stores the custom HTML and subject on the act before the
                                // feedback links are added, so the act holds the template output
                                // without them.
                                UpdateDueDateOriginalActHtml(act, htmlContent, subject);
                                LinkedResource lrSatisfaction1 = null;
                                LinkedResource lrSatisfaction2 = null;
                                (lrSatisfaction1, lrSatisfaction2) = helper.SatisfactionFeedbackHelper();
                                helper.ProcessFeedback(ticket.iHdTicketId, ref textContent, ref htmlContent, out sendWithResources, lrSatisfaction1.ContentId.Id, lrSatisfaction2.ContentId.Id);
                                message1.Subject = subject;
                                // Caps the subject at 150 characters; a 200-character subject
                                // keeps only its first 150.
                                message1.Subject = message1.Subject.Length > 150 ? message1.Subject.Remove(150) : message1.Subject;
                                string loggedDataPlainText = textContent;
                                string loggedDataHtml = htmlContent;
                                // Moves embedded pictures out of the HTML into the attachments
                                // list before the closing HTML is appended.
                                loggedDataHtml = helper.EncodeEmbeddedPictures(ref loggedDataHtml, ref attachments);
                                loggedDataHtml += helper.GetHtmlEnd();
                                helper.AddContentToEmail(ref message1, loggedDataPlainText, loggedDataHtml, attachments);
                                helper.AddXMimerexMessageIdHeader(ref message1);
                                // The feedback images are attached only when there is HTML to
                                // reference them and ProcessFeedback asked for resources.
                                if (!string.IsNullOrEmpty(loggedDataHtml) && sendWithResources) {
                                    message1.Resources.Add(lrSatisfaction1);
                                    message1.Resources.Add(lrSatisfaction2);
                                }
                            }
                            else {
                                // Built-in path: the URL goes into the HTML ticket table, and the
                                // link text is appended to the plain text.
                                string detailUrl = ticketRequesterUrlService.GetTicketDetailUrlForRequesterNotification(ticket.iHdTicketId);
                                string urlText = ticketRequesterUrlService.GetTicketUrlTextForRequesterNotification(ticket.iHdTicketId);

                                // Deadline removed: the body announces cancellation and has no
                                // date. The three branches differ only in their first sentence.
                                if (newDeadline == DateTime.MinValue) {
                                    message1.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                                    textContent = Localization.DeadlineOfYourRequestWasCanceledDot;
                                    textContent += string.Format(Localization.BrBrMessageColonBrParam + " ", message);
                                    textContent += Environment.NewLine;
                                    textContent += Environment.NewLine;
                                    textContent += helper.GetTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, requesterCulture.DateTimeFormat, false, null);

                                    // append html link to ticket
                                    textContent += urlText;

                                    htmlContent = helper.GetClearHtmlHead();
                                    htmlContent += helper.GetHtmlFriendly(Localization.DeadlineOfYourRequestWasCanceledDot);
                                    htmlContent += @"<span class=""title_font"">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBr) + @"</span>";
                                    htmlContent = helper.InsertHtmlIncludingPictures(htmlContent, htmlMessage, message, actId, ref attachments);
                                    htmlContent += helper.GetHtmlTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, requesterCulture.DateTimeFormat, false, detailUrl);
                                }
                                else if (oldDeadline == DateTime.MinValue) {
                                    message1.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                                    // The deadline is treated as UTC, converted to the requester's
                                    // time zone and formatted with the requester's culture.
                                    string newDeadlineText = newDeadline.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, requesterCulture.DateTimeFormat);
                                    textContent = string.Format(Localization.YourRequestWillBeSolvedUntilParamDot + " ", newDeadlineText);
                                    textContent += string.Format(Localization.BrBrMessageColonBrParam + " ", message);
                                    textContent += Environment.NewLine;
                                    textContent += Environment.NewLine;
                                    textContent += helper.GetTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, requesterCulture.DateTimeFormat, false, null);

                                    // append html link to ticket
                                    textContent += urlText;

                                    htmlContent = helper.GetClearHtmlHead();
                                    htmlContent += helper.GetHtmlFriendly(string.Format(Localization.YourRequestWillBeSolvedUntilParamDot + " ", newDeadlineText));
                                    htmlContent += @"<span class=""title_font"">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBr) + @"</span>";
                                    htmlContent = helper.InsertHtmlIncludingPictures(htmlContent, htmlMessage, message, actId, ref attachments);
                                    htmlContent += helper.GetHtmlTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, requesterCulture.DateTimeFormat, false, detailUrl);
                                }
                                else {
                                    message1.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                                    string newDeadlineText = newDeadline.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, requesterCulture.DateTimeFormat);
                                    textContent = string.Format(Localization.DeadlineOfYourRequestWasChangedToParamDot + " ", newDeadlineText);
                                    textContent += string.Format(Localization.BrBrMessageColonBrParam + " ", message);
                                    textContent += Environment.NewLine;
                                    textContent += Environment.NewLine;
                                    textContent += helper.GetTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, requesterCulture.DateTimeFormat, false, null);

                                    // append html link to ticket
                                    textContent += urlText;

                                    htmlContent = helper.GetClearHtmlHead();
                                    htmlContent += helper.GetHtmlFriendly(string.Format(Localization.DeadlineOfYourRequestWasChangedToParamDot + " ", newDeadlineText));
                                    htmlContent += @"<span class=""title_font"">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBr) + @"</span>";
                                    htmlContent = helper.InsertHtmlIncludingPictures(htmlContent, htmlMessage, message, actId, ref attachments);
                                    htmlContent += helper.GetHtmlTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, requesterCulture.DateTimeFormat, false, detailUrl);
                                }
                                // Closes the table and body tags, which are assumed to have been
                                // opened by GetClearHtmlHead.
                                htmlContent += "<br /><br /></td></tr></table></body></html>"; // end html
                                // Turns Windows line breaks in the composed HTML, including those
                                // from the message and table, into visible HTML breaks.
                                htmlContent = htmlContent.Replace("\r\n", "<br />");
                                helper.AddContentToEmail(ref message1, textContent, htmlContent, attachments);
                                helper.AddXMimerexMessageIdHeader(ref message1);
                            }

                            // Keyed by the requester address only; participants added to To share
                            // this single entry.
                            messages.Add(mailAddress.Address, message1);
                            messageCreated = true;
                        }
                    }
                    // When no mail was built because of opt-out, a disabled account or no address,
                    // the custom template is still evaluated so the act's stored HTML and subject
                    // stay current.
                    if (!messageCreated) {
                        using (LanguageUtil.ChangeThreadLanguageTemporarily(requesterCulture)) {
                            NotificationModel model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, requesterCulture.LCID);
                            if (CustomNotification(model, startAct, startAct, ticket, requesterCulture, "NotifyUserOnHdTicketDeadlineChanged", message ?? "", htmlMessage ?? "", out string subject, out _, out string htmlContent, out _, out _, timeZone, null, null, true)) {
                                UpdateDueDateOriginalActHtml(act, htmlContent, subject);
                            }
                        }
                    }
                }
            }
            else {
                // Requester notification is off here, but the act's stored HTML is still refreshed
                // from the custom template when one applies.
                string timeZone = personService.GetTimeZoneWithFallback(requester);
                CultureInfo requesterCulture = personService.GetLanguage(requester);
                using (LanguageUtil.ChangeThreadLanguageTemporarily(requesterCulture)) {
                    NotificationModel model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, requesterCulture.LCID);
                    if (CustomNotification(model, startAct, startAct, ticket, requesterCulture, "NotifyUserOnHdTicketDeadlineChanged", message ?? "", htmlMessage ?? "", out string subject, out _, out string htmlContent, out _, out _, timeZone, null, null, true)) {
                        UpdateDueDateOriginalActHtml(act, htmlContent, subject);
                    }
                }
            }
            // In the else path this is the first SMTP check, so an unconfigured server ends the
            // call here with nothing sent and subscribers not notified.
            if (!smtpService.IsSendingEmailsConfigured()) {
                return;
            }
            helper.SendEmails(messages);

            // Subscribers are notified only after the requester mails are handed to SendEmails,
            // and the act and ticket are loaded again.
            NotifySubscribersOnTicketDeadlineChanged(actId, newDeadline, message, htmlMessage);
        }

        /// <summary>
        /// Sends notifications to subscribers about ticket deadline change.
        /// </summary>
        public void NotifySubscribersOnTicketDeadlineChanged(int actId, DateTime newDeadline, string message, string htmlMessage) {
            // Sends each subscriber of the act their own mail about the new deadline. Each mail
            // uses the subscriber's locale and time zone and carries links for cancelling the
            // subscription.
            Log.Trace("{ActId} {NewDeadline} {Message}", actId, newDeadline, message);

            // Get ticket, act and section
            tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, "actId");
            tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            // The Teams notification is sent before the SMTP check, so it goes out even when email
            // is off.
            teamsNotificationService.NotifySubscribersOnTicketDeadlineChanged(actId, ticket, newDeadline);

            if (!smtpService.IsSendingEmailsConfigured()) {
                return;
            }

            // Get subscribers
            IEnumerable<tPerson> persons = subscriberRepository.GetForAct(actId, false);

            // Loaded only after the SMTP check, so an unconfigured server avoids these lookups.
            tAct startAct = actRepository.GetById(ticket.liHdTicketStartingActId.GetValueOrDefault()) ?? throw new ArgumentException(Localization.ActDoesNotExist);
            tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            // Iterate all persons and send them a notification
            Dictionary<string, MailMessage> messages = [];

            foreach (tPerson person in persons) {
                // Get person and load his settings
                string timeZone = personService.GetTimeZoneWithFallback(person);
                // The culture comes from the person's locale id through the helper, not from
                // personService.GetLanguage as on the requester path.
                var cultureInfo = helper.GetCultureInfo(person.iPersonLocaleId);
                using (LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo)) {
                    MailMessage message1 = new MailMessage();

                    MailAddress mailFrom = helper.TryMailAddress(section.sHdSectionEmail);

                    if (mailFrom != null) {
                        message1.From = mailFrom;
                    }

                    MailAddress personAddress = helper.TryMailAddress(person.PersonEmail, person.sPerson);
                    // The first subscriber with a given address gets the mail; a later subscriber
                    // sharing that address is skipped, and people without a usable address get
                    // nothing.
                    if (personAddress != null && !messages.ContainsKey(personAddress.Address)) {
                        message1.To.Add(personAddress);

                        string loggedDataPlainText = "";
                        string loggedDataHtml = "";

                        // Two cancel-subscription links: the variant built with true goes into the
                        // plain text, and the other into the HTML footer.
                        string js = helper.CreateCancelNotificationsLink(person.iPersonId, ticket.iHdTicketId);
                        string jshtml = helper.CreateCancelNotificationsLink(person.iPersonId, ticket.iHdTicketId, true);
                        List<Mimerex.API.Common.Model.Attachment> attachments = [];
                        NotificationModel model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, cultureInfo.LCID);
                        if (CustomNotification(model, startAct, startAct, ticket, cultureInfo, "NotifyUserOnHdTicketDeadlineChanged", message ?? "", htmlMessage ?? "", out string subject, out string textContent, out string htmlContent, out _, out _, timeZone, null, null, true)) {
                            message1.Subject = subject;
                            // Same 150-character subject cap as the requester mail.
                            message1.Subject = message1.Subject.Length > 150 ? message1.Subject.Remove(150) : message1.Subject;
                            loggedDataPlainText = textContent;
                            // Appends the explanation of why this person receives the mail, after
                            // a blank line in text and below a rule in HTML.
                            loggedDataPlainText = loggedDataPlainText + "\n\n" + string.Format(Localization.SubscribeWhyAmIGettingThis, jshtml);
                            loggedDataHtml = htmlContent;
                            loggedDataHtml = loggedDataHtml + "<br />" + string.Concat(
                                "<hr noshade class=\"quoted_message_line\">",
                                "<i>",
                                string.Format(Localization.SubscribeWhyAmIGettingThis, js),
                                "</i>");
                            loggedDataHtml = helper.EncodeEmbeddedPictures(ref loggedDataHtml, ref attachments);
                            loggedDataHtml += helper.GetHtmlEnd();
                            helper.AddContentToEmail(ref message1, loggedDataPlainText, loggedDataHtml, attachments);
                            helper.AddXMimerexMessageIdHeader(ref message1);
                        }
                        else {
                            // Built-in subscriber content. The deadline text is computed up front
                            // but is used only in the "changed" wording.
                            message1.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                            var newDeadlineText = newDeadline.ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, cultureInfo.DateTimeFormat);
                            if (newDeadline == DateTime.MinValue) {
                                loggedDataPlainText += string.Format(Localization.SubscribeTicketDeadlineWasCancelled, ticket.sHdTicketMessageTag);
                            }
                            else {
                                loggedDataPlainText += string.Format(Localization.SubscribeTicketDeadlineWasChanged, ticket.sHdTicketMessageTag, newDeadlineText);
                            }
                            // The plain-text table uses the section's user field list, while the
                            // HTML table below uses TicketField.AllFields.
                            loggedDataPlainText += string.Format(Localization.BrBrMessageColonBr, message ?? "")
                                + helper.GetTicketTable(model, helper.GetTicketFields(section.sHdSectionUserShowFields), timeZone, cultureInfo.DateTimeFormat, false)
                                + string.Format(Localization.SubscribeWhyAmIGettingThis, jshtml);
                            loggedDataHtml = helper.GetClearHtmlHead();
                            if (newDeadline == DateTime.MinValue) {
                                loggedDataHtml += helper.GetHtmlFriendly(string.Format(Localization.SubscribeTicketDeadlineWasCancelled, ticket.sHdTicketMessageTag));
                            }
                            else {
                                loggedDataHtml += helper.GetHtmlFriendly(string.Format(Localization.SubscribeTicketDeadlineWasChanged, ticket.sHdTicketMessageTag, newDeadlineText));
                            }
                            loggedDataHtml += @"<span class=""title_font"">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBr) + @"</span>";
                            // A null message is passed as an empty string here, unlike the
                            // requester path, which passes it as is.
                            loggedDataHtml = helper.InsertHtmlIncludingPictures(loggedDataHtml, htmlMessage, message ?? "", actId, ref attachments);
                            loggedDataHtml += helper.GetHtmlTicketTable(model, TicketField.AllFields, timeZone, cultureInfo.DateTimeFormat, false) + @"<br /><hr noshade class=""quoted_message_line""><i>";
                            loggedDataHtml += string.Format(Localization.SubscribeWhyAmIGettingThis, js);
                            loggedDataHtml += "</i>";
                            loggedDataHtml += "<br /><br /></td></tr></table></body></html>"; // end html
                            loggedDataHtml = loggedDataHtml.Replace("\r\n", "<br />");
                            helper.AddContentToEmail(ref message1, loggedDataPlainText, loggedDataHtml, attachments);
                            helper.AddXMimerexMessageIdHeader(ref message1);
                        }
                        // Stored under the subscriber's address; this is what the duplicate check
                        // above tests against.
                        messages.Add(personAddress.Address, message1);
                    }
                }
            }
            // Sends all collected subscriber mails in one call; the dictionary is empty when no
            // subscriber had a usable address.
            helper.SendEmails(messages);
        }

        /// <summary>
        /// Sends a notification to the solver when a user opens a ticket.
        /// </summary>
        public void NotifyOnTicketUserOpen(int actId, string message, string htmlMessage, bool sendToSubscribers) {
            // Notifies solvers and operators whose section setting for ticket opening is on, in
            // one shared mail. It then optionally notifies subscribers, and notifies main solvers
            // when the assigned solver is out of office.
            Log.Trace("{ActId} {Message} {SendToSubscribers}", actId, message, sendToSubscribers);

            // Get ticket, act and section
            tAct act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, "actId");
            tHdTicket ticket = ticketRepository.GetById(act.liActHdTicketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

            // The Teams call precedes the SMTP check, so it runs even when email is off.
            teamsNotificationService.NotifyOnTicketUserOpen(actId, ticket, sendToSubscribers);

            // An unconfigured server also skips the subscriber and main-solver notifications at
            // the end of the method.
            if (!smtpService.IsSendingEmailsConfigured()) {
                return;
            }

            tAct startAct = actRepository.GetById(ticket.liHdTicketStartingActId.GetValueOrDefault()) ?? throw new ArgumentException(Localization.ActDoesNotExist);
            tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

            // Get all solver and operators
            IEnumerable<tPerson> receivers = ticketService.GetTicketSolverOrOperators($"{nameof(vHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketOpen)} = 1", actId, false);
            // An empty HTML message falls back to the act's stored HTML. That replaced value is
            // also passed on to subscribers and main solvers.
            if (string.IsNullOrEmpty(htmlMessage)) {
                htmlMessage = helper.GetHtmlContent(act.ActHtml);
            }

            // Check if solver is assigned
            tPerson solver = ticket.liHdTicketSolverPersonId.HasValue ? personRepository.GetById(ticket.liHdTicketSolverPersonId.Value) : null;

            if (receivers.Any()) {
                // Create mail
                MailMessage mailMessage = new MailMessage();

                // The first receiver decides the mail's culture and time zone when a solver is
                // assigned, so every recipient gets that person's language.
                var firstPerson = receivers.First();

                MailAddress mailFrom = helper.TryMailAddress(section.sHdSectionEmail);

                if (mailFrom != null) {
                    mailMessage.From = mailFrom;
                }

                // Fills the recipients from the receiver list and reports through cc how they were
                // placed. The negated cc value is passed as the last argument when building both
                // ticket tables.
                helper.GetRecipients(receivers, mailFrom, ref mailMessage, out bool cc);

                List<Mimerex.API.Common.Model.Attachment> attachments = [];
                // When no To recipient results, nothing is built or sent for this group, but the
                // subscriber and main-solver steps still run.
                if (mailMessage.To.Count > 0) {
                    string timeZone;
                    CultureInfo cultureInfo;
                    if (solver != null) {
                        cultureInfo = helper.GetCultureInfo(firstPerson.iPersonLocaleId);
                        timeZone = personService.GetTimeZoneWithFallback(firstPerson);
                    }
                    else {
                        // With no solver, the section's default language and time zone are used
                        // instead of a person's.
                        cultureInfo = helper.GetCultureInfo(section.DefaultLanguageId);
                        timeZone = sectionService.GetTimeZoneWithFallback(section);
                    }

                    // localize and change thread culture
                    using (LanguageUtil.ChangeThreadLanguageTemporarily(cultureInfo)) {
                        NotificationModel model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, cultureInfo.LCID);
                        // ComposeCustomNotification fills the mail itself when it returns true;
                        // otherwise the built-in opening text is assembled here.
                        if (!ComposeCustomNotification(ref mailMessage, "NotifySolverOnHdTicketOpen", message ?? "", htmlMessage ?? "", act, cultureInfo, model, ticket, startAct, timeZone)) {
                            string textContent, htmlContent;
                            string table = helper.GetTicketTable(model, TicketField.AllFields, timeZone, cultureInfo.DateTimeFormat, !cc);
                            string htmlTable = helper.GetHtmlTicketTable(model, TicketField.AllFields, timeZone, cultureInfo.DateTimeFormat, !cc);
                            mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                            textContent = Localization.TheRequestWasOpenedByApplicantDot;
                            textContent += string.Format(Localization.BrBrReasonColonBrParamBrBr, message);
                            textContent += Environment.NewLine;
                            textContent += table;
                            // The plain text ends with the ticket URL, while the HTML relies on
                            // the table built above.
                            textContent += helper.GetTicketUrl(ticket.iHdTicketId);

                            htmlContent = helper.GetClearHtmlHead();
                            htmlContent += helper.GetHtmlFriendly(Localization.TheRequestWasOpenedByApplicantDot);
                            htmlContent += @"<span class=""title_font"">" + helper.GetHtmlFriendly(Localization.BrBrReasonColonBrBrBr) + @"</span>";
                            htmlContent = helper.InsertHtmlIncludingPictures(htmlContent, htmlMessage, message, actId, ref attachments);
                            htmlContent += htmlTable;
                            // Closes the table and body tags opened by GetClearHtmlHead, then
                            // converts Windows line breaks to HTML breaks.
                            htmlContent += "<br /><br /></td></tr></table></body></html>";
                            htmlContent = htmlContent.Replace("\r\n", "<br />");
                            helper.AddContentToEmail(ref mailMessage, textContent, htmlContent, attachments);
                            helper.AddXMimerexMessageIdHeader(ref mailMessage);
                        }
                    }
                    // One mail goes to all recipients; it is sent directly rather than through the
                    // address-keyed dictionary used for deadlines.
                    helper.SendEmail(mailMessage);
                }
            }
            if (sendToSubscribers) {
                NotifySubscribersOnTicketOpen(actId, message, htmlMessage);
            }
            // When the assigned solver is marked out of office, the main solvers are notified as
            // well, reusing the loaded act, starting act, ticket and section.
            if (solver != null && solver.IsOutOfOffice) {
                NotifyMainSolversOnTicketOpen(act, startAct, ticket, section, message, htmlMessage);
            }
        }
    }
}
