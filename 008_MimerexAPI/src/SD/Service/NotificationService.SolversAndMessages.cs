/*
 * Builds and sends ticket notification emails with Rebex mail messages: to main solvers when a
 * ticket is created, to the original sender when a reply arrives, and to approvers, the requester
 * or solvers and operators when a message is sent, followed by per-subscriber copies. Each path
 * works out recipients first and stops early when none remain or no valid section sender address
 * exists. It then switches the thread language temporarily and tries a custom template through
 * ComposeCustomNotification, falling back to built-in localized text. Finally it adds the
 * Auto-Submitted headers and sends through the helper. NotifyOnMessageSent always ends by calling
 * NotifySubscribersOnMessageSent, whether or not its own message had any recipients.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Microsoft.Extensions.DependencyInjection;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime;
using Rebex.Mime.Headers;
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.Global;
using Mimerex.API.Common.Model;
using static Mimerex.Global.StringLib;
using Mimerex.API.Resources;
using Mimerex.API.Common.Repository.Interfaces;
using Attachment = Mimerex.API.Common.Model.Attachment;

namespace Mimerex.API.SD.Service;

public partial class NotificationService : ServiceBase, INotificationService
{
    void NotifySolvers(tAct act, tHdTicket ticket, tAct startingAct, tHdSection section, tSla sla)
    {
        var actId = act.iActId;
        var ticketId = ticket.iHdTicketId;

        // The filter text is passed to the repository as a condition, so only main solvers whose
        // section-person flag for new-ticket notification is set are returned.
        var users = ticketRepository.GetMainSolvers(ticketId, "bHdSectionPersonNotifySolverOnHdTicketCreated = 1");
        var @from = helper.TryMailAddress(section.sHdSectionEmail);
        var attachments = new List<Attachment>();

        var mailMessage = new MailMessage();
        var onlyGroups = false;
        // GetRecipients works on the message passed by ref and reports through onlyGroups; that
        // flag is later passed negated as the last argument of every date formatting call.
        helper.GetRecipients(users, @from, ref mailMessage, out onlyGroups);

        // When no To recipient results, nothing is composed, sent or saved to the database.
        if (mailMessage.To.Count > 0)
        {
            var culture = helper.GetCultureInfo(section.DefaultLanguageId);
            // Localized strings below resolve in the section's default language, and the using
            // block restores the thread language on exit, even when sending throws.
            using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
            {
                // From stays unset when the section email does not yield a mail address, but the
                // notification is still sent.
                if (from != null) mailMessage.From = from;

                var model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
                var timeZone = sectionService.GetTimeZoneWithFallback(section);
                var language = sectionService.GetLanguage(section);

                // When a custom template handles the message, the built-in text below is skipped;
                // the auto-submitted headers are added in either case.
                if (!ComposeCustomNotification(ref mailMessage, notificationKind: nameof(NotificationTemplate.NotifySolverOnHdTicketCreated), msg: "", htmlMsg: "", act: act, cultureInfo: culture, model: model, ticket: ticket, startingAct: startingAct, timeZone: timeZone))
                {
                    mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                    var plainText = Localization.TheNewRequestWasReceived + Environment.NewLine;
                    var htmlText = helper.GetClearHtmlHead();
                    htmlText += helper.GetHtmlFriendly(Localization.TheNewRequestWasReceived);

                    // The first-reaction line appears only when the SLA defines reaction hours and
                    // the ticket has a date.
                    if (sla.nSlaReactionHours != null)
                    {
                        if (ticket.dHdTicket != null)
                        {
                            try
                            {
                                // The deadline is computed from the ticket date plus the reaction
                                // hours and the SLA's opening hours. An ArgumentNullException
                                // raised anywhere in this block is swallowed, so the mail still
                                // goes out without this line.
                                var contactDeadline = helper.GetContactDeadline((DateTime)ticket.dHdTicket, (double)sla.nSlaReactionHours, sla.liOpeningHoursId);

                                // The time zone offset (time shift) is shown unless the
                                // recipients are only groups.
                                plainText += Environment.NewLine + string.Format(Localization.TheRequestetFirstReactionIsParamDot, ((DateTime)contactDeadline).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, language.DateTimeFormat, !onlyGroups));
                                htmlText += "<br>" + helper.GetHtmlFriendly(string.Format(Localization.TheRequestetFirstReactionIsParamDot, ((DateTime)contactDeadline).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, language.DateTimeFormat, !onlyGroups)));
                                htmlText += "<br>";
                            }
                            catch (ArgumentNullException) { }
                        }
                    }

                    // The requested deadline is appended to both bodies, converted from UTC to the
                    // section time zone.
                    if (ticket.dHdTicketDeadline != null)
                    {
                        plainText += " " + string.Format(Localization.TheRequestetDeadlineIsParamDot, ((DateTime)ticket.dHdTicketDeadline).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, language.DateTimeFormat, !onlyGroups));
                        plainText += Environment.NewLine;
                        htmlText += helper.GetHtmlFriendly(" " + string.Format(Localization.TheRequestetDeadlineIsParamDot, ((DateTime)ticket.dHdTicketDeadline).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, language.DateTimeFormat, !onlyGroups)));
                    }

                    // The plain-text body is assembled in a fixed order: ticket table with all
                    // fields, ticket URL, then the original act message.
                    plainText += Environment.NewLine;
                    plainText += helper.GetTicketTable(model, TicketField.AllFields, timeZone, culture.DateTimeFormat, !onlyGroups);

                    plainText += helper.GetTicketUrl(ticketId);
                    plainText += Environment.NewLine;
                    plainText += helper.GetOriginalMessage(act, timeZone, culture.DateTimeFormat, true, true);

                    htmlText += helper.GetHtmlTicketTable(model, TicketField.AllFields, timeZone, culture.DateTimeFormat, !onlyGroups);

                    htmlText += "<br>" + helper.GetOriginalMessageHtml(act, timeZone, culture.DateTimeFormat, true, true);
                    // Embedded pictures in the HTML are collected into attachments, and the
                    // rewritten HTML replaces the text.
                    htmlText = helper.EncodeEmbeddedPictures(ref htmlText, ref attachments);

                    // The act's own files are attached directly to the message, separately from
                    // the picture attachments collected above.
                    helper.SetAttachments(mailMessage, actId);

                    htmlText += "<br><br></td></tr></table></body></html>";
                    // CRLFs become <br> only after all parts are in, so line breaks coming from
                    // localized texts and tables also render in HTML.
                    htmlText = htmlText.Replace("\r\n", "<br>");

                    helper.AddContentToEmail(ref mailMessage, plainText, htmlText, attachments);
                    helper.AddXMimerexMessageIdHeader(ref mailMessage);
                }

                // The headers are added after either the template or the built-in path, so every
                // solver notification is marked as automatically generated.
                mailMessage.Headers.Add("Auto-Submitted", "auto-generated");
                mailMessage.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");

                helper.SendEmail(mailMessage);
                // Only this notification path records the sent message against the ticket.
                helper.SaveMailMessageNotificationToDb(mailMessage, ticketId);
            }
        }
    }

    /// <summary>
    /// Informs the sender of the original act that a reply act arrived. It returns before any
    /// lookup when SMTP sending is not configured, and throws ArgumentException when either act or
    /// the reply's ticket does not exist.
    /// </summary>
    public void NotifyOnReplyReceived(int originalActId, int replyActId)
    {
        Log.Trace("{OriginalActId} {ReplyActId}", originalActId, replyActId);

        if (!smtpService.IsSendingEmailsConfigured())
        {
            return;
        }

        var replyAct = (actRepository.GetById(replyActId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(replyActId)));
        var sendingAct = (actRepository.GetById(originalActId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(originalActId)));
        // A missing sending person becomes 0, which the rights checks below receive as is.
        var sendingPersonId = sendingAct.liActFromPersonId ?? 0;

        // The ticket is taken from the reply act, while the role check below uses the original
        // act's ticket id.
        var ticket = ticketRepository.GetById(replyAct.liActHdTicketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);

        // Both checks use 0 when the original act has no sending person; the check runs before
        // any lookup of person or section.
        if (
            !personRightsService.IsTicketApprovalAuthority(sendingPersonId, ticket.iHdTicketId) &&
            !personRightsService.HaveTicketRole(
                sendingPersonId,
                sendingAct.liActHdTicketId,
                null,
                TicketRoles.TicketSolver | personRightsService.SectionSolverTeamRoles() | TicketRoles.SectionReader | TicketRoles.TicketSolverGroupMember,
                true
            )
        )
        {
            // Senders who are neither approval authorities nor hold any solver, solver-team,
            // reader or solver-group role on the ticket get no notification.
            return;
        }

        // The person can be null, for example for id 0, and the language then falls back to the
        // section default.
        var person = personRepository.GetById(sendingPersonId);
        var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

        var mailMessage = new MailMessage();
        var documents = helper.GetActDocuments(replyActId);

        // The only recipient is the original act's from address. If nothing ends up in To, the
        // method stops.
        mailMessage.To.Add(sendingAct.sActFromEmail);
        if (!mailMessage.To.Any())
        {
            return;
        }

        var languageId = person?.iPersonLocaleId ?? section.DefaultLanguageId;
        var timeZoneId = sectionService.GetTimeZoneWithFallback(section);

        var from = helper.TryMailAddress(section.sHdSectionEmail);
        // Without a valid section address there is no sender, so nothing is sent.
        if (from == null)
        {
            return;
        }

        mailMessage.From = from;

        var culture = helper.GetCultureInfo(languageId);
        using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
        {
            var originalMessage = helper.GetOriginalMessage(replyAct, timeZoneId, culture.DateTimeFormat, true, true);
            var webRoot = propertyRepository.WebAppUrl.Value;
            // Both bodies use the same format: plain text fills in the ticket tag and the word for
            // reply, while HTML fills in links to the ticket page and to the reply act.
            var plainTextContent = string.Format(
                Localization.ReplyReceivedNotification,
                ticket.sHdTicketMessageTag,
                Localization.Reply
            );
            var htmlContent = string.Format(
                helper.GetHtmlFriendly(Localization.ReplyReceivedNotification, true),
                CreateHtmlLink(webRoot + $"/Ticket/{ticket.iHdTicketId}", ticket.sHdTicketMessageTag),
                CreateHtmlLink(webRoot + $"/Act/Index/{replyActId}", Localization.Reply)
            );

            // ComposeSystemNotification returns the composed message, which replaces the local
            // variable before the headers are added.
            mailMessage = ComposeSystemNotification(replyAct, ticket, documents, mailMessage, originalMessage, htmlContent, plainTextContent, timeZoneId, culture);
            mailMessage.Headers.Add("Auto-Submitted", "auto-generated");
            mailMessage.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");

            helper.AddXMimerexMessageIdHeader(ref mailMessage);
            helper.SendEmail(mailMessage);
        }
    }

    /// <summary>
    /// Forwards a sent message act to approvers, the requester or solvers and operators, then to
    /// subscribers. sendNewMessageNotification acts as a switch: int.MinValue skips everything, -1
    /// restricts solver messages to the requester, and -2 drops the solver notification-flag
    /// filter.
    /// </summary>
    public void NotifyOnMessageSent(int actId, int sendNewMessageNotification)
    {
        Log.Trace("{ActId} {SendNewMessageNotification}", actId, sendNewMessageNotification);

        if (sendNewMessageNotification == int.MinValue)
        {
            return;
        }

        var act = actRepository.GetById(actId) ?? throw new ArgumentException(Localization.ActDoesNotExist, nameof(actId));

        if (act.liActFromPersonId == null)
        {
            return;
        }

        var ticket = ticketRepository.GetById(act.liActHdTicketId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
        // The Teams notification runs before the SMTP check, so it goes out even when email
        // sending is not configured.
        teamsNotificationService.NotifyOnMessageSent(ticket, act, sendNewMessageNotification);

        if (!smtpService.IsSendingEmailsConfigured())
        {
            return;
        }

        var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
        var person = personRepository.GetById(ticket.liHdTicketUserPersonId);
        var documents = helper.GetActDocuments(actId);

        var from = helper.TryMailAddress(section.sHdSectionEmail);
        if (from == null)
        {
            return;
        }

        // Empty email fields fall back to the display To and From fields of the act.
        var actTo = act.sActToEmail ?? "";
        if (actTo.Length == 0) actTo = act.sActTo;
        var actCc = act.sActCc;
        var actFrom = act.sActFromEmail ?? "";
        if (actFrom.Length == 0) actFrom = act.sActFrom;

        // 0 marks an unknown creator, and any user whose id matches it is skipped as a recipient.
        var actSenderId = act.CreatedByPersonId ?? 0;

        // Addresses already on the act are collected here, and anyone in this list is skipped
        // because they received the message directly.
        var mailAddressList = helper.CombineMailAddressList(actTo, actCc, actFrom);

        var mailMessage = new MailMessage();
        mailMessage.From = from;

        // The null check earlier in the method lets this cast of the from-person id go ahead.
        var senderIsApprover = personRightsService.IsTicketApprovalAuthority((int)act.liActFromPersonId!, ticket.iHdTicketId);

        // On tickets under approval, when the sender is not an approver, approvers are added
        // unless their address is a section address, already on the act, or belongs to the sender.
        if (ticket.ApprovalId != null && !senderIsApprover)
        {
            var approvalAuthorities = ticketRepository.GetApprovalAuthorities(ticket.iHdTicketId);
            foreach (var user in approvalAuthorities)
            {
                var to = helper.TryMailAddress(user.sPersonEmail, user.sPerson);
                if (to != null)
                {
                    if (!sectionService.IsSectionEmail(to.Address) && !helper.ContainsMailAddress(mailAddressList, to.Address) && actSenderId != user.iPersonId)
                    {
                        mailMessage.To.Add(to);
                    }
                }
            }
        }

        // When the ticket's solver or an approver sends and forwarding to requesters is enabled,
        // the requester is added if the act was addressed to the section, the requester account
        // exists and is enabled (a null person counts as disabled), and the requester is not
        // already in To or Cc.
        if (act.liActFromPersonId == ticket.liHdTicketSolverPersonId || (ticket.ApprovalId != null && senderIsApprover))
        {
            if (propertyRepository.ServiceDesk_ForwardMessagesToRequester.Value)
            {
                var requesterMailAddress = helper.TryMailAddress(ticket.sHdTicketUserEmail, ticket.sHdTicketUser);

                if (requesterMailAddress != null && helper.ContainsMailAddress(actTo, from.Address))
                {
                    if (! (person?.bPersonAccountDisabled ?? true))
                    {
                        var actToLowered = act.sActTo?.ToLower() ?? "";
                        var actCcLowered = act.sActCc?.ToLower() ?? "";

                        if (!actToLowered.Contains(requesterMailAddress.Address.ToLower()) &&
                            !actCcLowered.Contains(requesterMailAddress.Address.ToLower())
                        )
                        {
                            mailMessage.To.Add(requesterMailAddress);

                            string requesterText;
                            if (!string.IsNullOrEmpty(requesterMailAddress.DisplayName))
                            {
                                // Inner quotes in the display name are doubled. For example, Ann
                                // "A" with address a@b becomes "Ann ""A""" <a@b>.
                                requesterText = string.Format("\"{0}\" <{1}>", requesterMailAddress.DisplayName.Replace("\"", "\"\""), requesterMailAddress.Address);
                            }
                            else
                            {
                                requesterText = requesterMailAddress.Address;
                            }

                            // The act's To field is rewritten in lowercase with the requester
                            // appended, and then persisted.
                            act.sActTo = actToLowered + "; " + requesterText;
                            actRepository.Update(act);
                        }
                    }
                }
            }
        }

        // When set, the solver and operator list below is skipped entirely.
        var requesterHandled = false;

        // With -1 from the solver, only the requester is considered. Because the block above may
        // already have appended the requester to sActTo, the Contains check here then prevents a
        // second copy.
        if (act.liActFromPersonId == ticket.liHdTicketSolverPersonId && sendNewMessageNotification == -1)
        {
            var recepientMailAddress = helper.TryMailAddress(ticket.sHdTicketUserEmail, ticket.sHdTicketUser);

            if (recepientMailAddress != null)
            {
                if (propertyRepository.ServiceDesk_ForwardMessagesToRequester.Value)
                {
                    if (!(person?.bPersonAccountDisabled ?? true))
                    {
                        // The flag is set as soon as forwarding is on and the account is enabled,
                        // even if the requester ends up not being added.
                        requesterHandled = true;

                        var actTolowered = act.sActTo?.ToLower() ?? "";
                        var actCclowered = act.sActCc?.ToLower() ?? "";
                        var addRecepient = true;

                        if (recepientMailAddress.Address.Trim().ToLower() == (act.sActFromEmail ?? "").Trim().ToLower() ||
                           actTolowered.Contains(recepientMailAddress.Address.Trim().ToLower()) ||
                           actCclowered.Contains(recepientMailAddress.Address.Trim().ToLower())
                        )
                        {
                            addRecepient = false;
                        }
                        if (!sectionService.IsSectionEmail(recepientMailAddress.Address) && addRecepient)
                        {
                            mailMessage.To.Add(recepientMailAddress);
                        }
                    }
                }
            }
        }

        if (!requesterHandled)
        {
            var filter = "bHdSectionPersonNotifySolverOnNewMessageReceived = 1";
            // -2 replaces the flag filter with an always-true condition, so every solver or
            // operator of the ticket qualifies.
            if (sendNewMessageNotification == -2)
            {
                filter = "1 = 1";
            }

            var users = ticketService.GetTicketSolverOrOperators(filter, actId);

            foreach (var user in users)
            {
                var to = helper.TryMailAddress(user.sPersonEmail, user.sPerson);
                // The same exclusions as for approvers apply: section addresses, addresses already
                // on the act, and the act's creator.
                if (to != null && !sectionService.IsSectionEmail(to.Address) && !helper.ContainsMailAddress(mailAddressList, to.Address) && actSenderId != user.iPersonId)
                {
                    mailMessage.To.Add(to);
                }
            }
        }

        // With no recipients, subscribers are still notified before returning.
        if (mailMessage.To.Count == 0)
        {
            NotifySubscribersOnMessageSent(act, ticket, section, documents);
            return;
        }

        var timeZone = sectionService.GetTimeZoneWithFallback(section);
        var culture = helper.GetCultureInfo(section.DefaultLanguageId);
        using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
        {

            var body = act.ActHtml;

            var originalMessage = helper.GetOriginalMessage(act, timeZone, culture.DateTimeFormat, true, true);

            // The starting act is required here and a missing one throws, even though only the
            // custom template receives it.
            var startingAct = actRepository.GetById(ticket.liHdTicketStartingActId.GetValueOrDefault()) ?? throw new ArgumentException(Localization.ActDoesNotExist);
            var model = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);

            // The custom template gets the formatted original message as plain text and the act's
            // HTML as the HTML body.
            if (!ComposeCustomNotification(ref mailMessage, nameof(NotificationTemplate.NotifySolverOnNewMessageReceived), originalMessage ?? "", body ?? "", act, culture, model, ticket, startingAct, timeZone))
            {
                var plainTextContent = string.Format(Localization.ForwardMessage, ticket.sHdTicketMessageTag);
                var htmlContent = string.Format(
                    helper.GetHtmlFriendly(Localization.ForwardMessage, true), 
                    CreateHtmlLink(propertyRepository.WebAppUrl.Value + $"/Ticket/{ticket.iHdTicketId}", ticket.sHdTicketMessageTag)
                );

                mailMessage = ComposeSystemNotification(act, ticket, documents, mailMessage, originalMessage, htmlContent, plainTextContent, timeZone, culture);
            }

            mailMessage.Headers.Add("Auto-Submitted", "auto-generated");
            mailMessage.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");

            helper.AddXMimerexMessageIdHeader(ref mailMessage);
            helper.SendEmail(mailMessage);
            // Subscribers are notified only after the main message has been sent.
            NotifySubscribersOnMessageSent(act, ticket, section, documents);
        }
    }

    /// <summary>
    /// Sends each subscriber of the act a separate message in that person's own language and time
    /// zone, with a link to cancel notifications. It skips approval authorities on tickets under
    /// approval, addresses already on the act and repeated addresses, and sends the collected
    /// messages in one batch.
    /// </summary>
    void NotifySubscribersOnMessageSent(tAct act, tHdTicket ticket, tHdSection section, IEnumerable<tDocument>? documents)
    {
        // sender's and recipients addresses for Cc filtering
        var actTo = act.sActToEmail ?? "";
        if (actTo.Length == 0) actTo = act.sActTo;
        var actCc = act.sActCc;
        var actFrom = act.sActFromEmail ?? "";
        if (actFrom.Length == 0) actFrom = act.sActFrom;

        var mailAddressList = helper.CombineMailAddressList(actTo, actCc, actFrom);

        var webRoot = propertyRepository.WebAppUrl.Value;

        // all subscribers for the act
        var users = subscriberRepository.GetForAct(act.iActId);
        // Messages are keyed by address, so a subscriber address seen twice gets one message and
        // the first occurrence wins.
        var mailDictionary = new Dictionary<string, MailMessage>();
        MailAddress _to;

        var approvalAuthorities = ticketRepository.GetApprovalAuthorities(ticket.iHdTicketId);

        foreach (var user in users)
        {
            // Time zone and culture are resolved for each subscriber rather than for the section.
            var timeZone = personService.GetTimeZoneWithFallback(user);
            var culture = helper.GetCultureInfo(user.iPersonLocaleId);

            // On a ticket with an approval, subscribers who are approval authorities get nothing
            // from this method.
            if (ticket.ApprovalId == null || !approvalAuthorities.Any(x => x.iPersonId == user.iPersonId))
            {
                using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                {
                    var mailMessage = new MailMessage();
                    var attachments = new List<Attachment>();
                    var plainTextContent = "";

                    // create from address
                    var from = helper.TryMailAddress(section.sHdSectionEmail);
                    // From is left unset when the section email yields no address, but the
                    // subscriber message is still built.
                    if (from != null)
                    {
                        mailMessage.From = from;
                    }

                    // if user is mailed, fill out addressed if not sent on the ticket, subject and content
                    if ((_to = helper.TryMailAddress(user.PersonEmail, user.sPerson)) != null && !mailDictionary.ContainsKey(_to.Address) && !helper.ContainsMailAddress(mailAddressList, _to.Address))
                    {
                        mailMessage.To.Add(_to);
                        plainTextContent = "";

                        mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                        // Two variants of the cancel link are produced: the second, created with
                        // the extra flag, goes into the plain text and the first into the HTML.
                        var cancelLink = helper.CreateCancelNotificationsLink(user.iPersonId, ticket.iHdTicketId);
                        var cancelLinkText = helper.CreateCancelNotificationsLink(user.iPersonId, ticket.iHdTicketId, true);

                        string body = helper.GetOriginalMessageHtml(act, timeZone, culture.DateTimeFormat, true, true);
                        var documentText = act.mActNotice;
                        // When the act has no HTML original message, its notice text is used as
                        // the HTML body source.
                        if (string.IsNullOrEmpty(body)) body = documentText;

                        plainTextContent = string.Format(Localization.SubscribeMessageWasSent, ticket.sHdTicketMessageTag);
                        plainTextContent += Environment.NewLine;
                        plainTextContent += documentText;
                        plainTextContent += Environment.NewLine;
                        plainTextContent += string.Format(Localization.SubscribeWhyAmIGettingThis, cancelLinkText);

                        attachments = new List<Attachment>();
                        var htmlContent = helper.GetClearHtmlHead();
                        htmlContent += string.Format(helper.GetHtmlFriendly(Localization.SubscribeMessageWasSent, true), 
                            CreateHtmlLink(webRoot + $"/Ticket/{ticket.iHdTicketId}", ticket.sHdTicketMessageTag)
                        );
                        // Only the content of the body's <body> element is inserted, and pictures
                        // found there are gathered into attachments.
                        htmlContent = helper.InsertHtmlIncludingPictures(htmlContent, Mimerex.Global.StringLib.ExtractBody(body), documentText, act.iActId, ref attachments);

                        htmlContent += "<br /><hr noshade class=\"quoted_message_line\"><i>";
                        htmlContent += string.Format(Localization.SubscribeWhyAmIGettingThis, cancelLink);
                        htmlContent += "</i>";
                        htmlContent += helper.GetHtmlEnd();

                        helper.AddContentToEmail(ref mailMessage, plainTextContent, htmlContent, attachments, documents);
                        helper.AddXMimerexMessageIdHeader(ref mailMessage);

                        // Only messages that received a recipient are stored. Messages built for
                        // skipped subscribers are discarded.
                        mailDictionary.Add(_to.Address, mailMessage);
                    }
                }
            }
        }
        // SendEmails is called even when the dictionary is empty.
        helper.SendEmails(mailDictionary);
    }
}
