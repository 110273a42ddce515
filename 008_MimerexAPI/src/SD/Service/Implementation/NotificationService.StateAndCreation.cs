/*
 * Builds and sends notification emails for three ticket events: a state change, a resolved child
 * or blocking ticket, and a new ticket. Each public method first loads the ticket, passes it to
 * teamsNotificationService, and returns without email work if smtpService reports that sending is
 * not configured. For each recipient the thread language is switched to that person's culture
 * inside a try/finally or using block, so localized texts and dates follow the recipient. Messages
 * are assembled through helper calls that add the body, attachments and headers and then send.
 * Some paths then save the sent message to the database or update an existing one.
 */
#nullable enable

namespace Mimerex.API.SD.Service.Implementation;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Common.Repository;
using Resources;
using Common.Service;
using Common.Service.Implementation;
using Global;
using Attachment = Common.Model.Attachment;
using NotificationModel = Model.NotificationModel;
using Global.Repository;
using Repository;
using Utils;
using Common.Model;
using Common.Model.Database;
using System.Runtime.CompilerServices;
using TicketState = Common.Model.Database.TicketState;
using Model;
using Rebex.Mail;
using Rebex.Net;
using Rebex.Mime.Headers;
using Rebex.Mime;
using Common.Extensions;
using Common.Exceptions;
using SD.Exceptions;
using Utils.Extensions;

public partial class NotificationService : ServiceBase, INotificationService
{
    /// <summary>
    /// Sends the requester, the ticket subscribers and, for the requester, the other participants a
    /// message built from the state-change template. Nothing is sent unless the target state has
    /// SendNotificationForRequester set. A zero actId or stateId counts as not given, and stateId
    /// then falls back to the ticket's current state.
    /// </summary>
    public void NotifyOnTicketStateChange(int ticketId, int? actId = null, bool isAfterApproval = false, int? stateId = null)
    {
        Log.Trace("{TicketId} {ActId} {IsAfterApproval} {StateId}", ticketId, actId, isAfterApproval, stateId);

        // Zero is turned into null so that the historyActId checks below treat it the same as a
        // missing act.
        if (actId == 0)
            actId = null;

        // The caller's act id is captured before actId may fall back to the ticket's starting act.
        // Attachments and the database update below depend on whether the caller passed an act at
        // all.
        var historyActId = actId;

        var ticket = ticketRepository.GetById(ticketId) ??
            throw new ArgumentException(Localization.TicketDoesNotExist);
        var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

        if (stateId == null || stateId == 0)
            stateId = ticket.TicketStateId;

        // An unknown state id gives null here, which compares as false, so the method returns
        // without any notification.
        bool sendNotificationForRequester = ticketStateService.GetById(stateId.Value)?.SendNotificationForRequester == true;

        if (!sendNotificationForRequester)
        {
            return;
        }

        // Teams notification happens before the SMTP check, so it still goes out when email
        // sending is not configured.
        teamsNotificationService.NotifyOnTicketStateChange(ticket);

        if (!smtpService.IsSendingEmailsConfigured())
        {
            return;
        }

        if (actId == null)
            actId = ticket.liHdTicketStartingActId;

        // The requester is appended after the subscribers. If the requester is also a subscriber,
        // the list can hold that person twice.
        List<tPerson> recipients = subscriberRepository.GetForTicket(ticketId).ToList();
        var requesterPerson = personRepository.GetByIdForNotification(ticket.liHdTicketUserPersonId);
        if (requesterPerson != null)
            recipients.Add(requesterPerson);

        // Checked once before the loop because the answer is the same for every recipient.
        bool feedbackModuleActivated = activationKeyService.IsModuleActivated(2290);

        foreach (var recipient in recipients)
        {
            // Culture comes from the recipient's locale id, and the language change lasts until
            // the finally block disposes it. The subject, template and feedback texts are all
            // built inside that window.
            var culture = helper.GetCultureInfo(recipient?.iPersonLocaleId);
            var languageChanger = culture.ChangeThreadLanguageTemporarily();

            try
            {
                MailMessage mailMessage = new();
                mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                if (helper.TryMailAddress(section.sHdSectionEmail) is var mailAddress and not null)
                    mailMessage.From = mailAddress;

                List<Attachment> attachments = [];
                string messageBody;
                string messageBodyText = helper.GetClearHtmlHead();

                // The template is rendered for the recipient's LCID, so each recipient can get a
                // differently worded body.
                string formattedTicketChange = ticketService.GetChangeStateTemplate(
                    ticketId,
                    stateId.Value,
                    culture.LCID,
                    true,
                    null,
                    isAfterApproval,
                    historyActId
                );

                // The act ids are read from the formatted template before HTML processing so that
                // their attachments can be added below.
                var dataActIds = helper.GetDataActIdsFromMessage(formattedTicketChange);
                // html is a copy kept separately from the mail body. It is only used later as the
                // text stored through UpdateMailNotificationInDb.
                string html = messageBodyText;
                html += formattedTicketChange;
                html = html.Replace("\r\n", "<br />");

                // Attachments
                if (historyActId is not null)
                    helper.SetAttachments(mailMessage, historyActId.Value);

                // Attachments from {@ActId|<actId>} tag
                foreach (var dataActId in dataActIds)
                {
                    helper.SetAttachments(mailMessage, dataActId);
                }

                // EncodeEmbeddedPictures adds inline images to attachments and returns the body to
                // append. The plain-text body is stripped from this HTML before the line breaks
                // are converted, so the text version keeps its CRLFs.
                messageBodyText += helper.EncodeEmbeddedPictures(ref formattedTicketChange, ref attachments);
                messageBody = HtmlUtils.StripHtml(messageBodyText);
                messageBodyText = messageBodyText.Replace("\r\n", "<br />");

                LinkedResource? img298_1 = null;
                LinkedResource? img298_2 = null;
                bool imageAdded = false;
                // A null recipient compares its person id as null, so it counts as requester only
                // when the ticket's user person id is also null.
                bool isRequester = recipient?.iPersonId == ticket.liHdTicketUserPersonId;

                // Only the requester gets the satisfaction-feedback images, and only when module
                // 2290 is activated. ProcessFeedback edits both bodies and reports through
                // imageAdded whether the images were used.
                if (isRequester && feedbackModuleActivated)
                {
                    var (feedbackImage298, feedback298In60Seconds) = helper.SatisfactionFeedbackHelper();
                    img298_1 = feedbackImage298;
                    img298_2 = feedback298In60Seconds;
                    helper.ProcessFeedback(ticketId, ref messageBody, ref messageBodyText, out imageAdded, img298_1.ContentId.Id, img298_2.ContentId.Id);

                    // The feedback form placeholder is removed from the stored html copy, so the
                    // database version carries no feedback form.
                    html = html.Replace(Model.TemplateExtensions.Wrap("FeedbackGeneralForm"), "");
                }

                helper.AddContentToEmail(ref mailMessage, messageBody, messageBodyText, attachments);
                helper.AddXMimerexMessageIdHeader(ref mailMessage);

                // The two linked images are attached only when ProcessFeedback placed them and
                // there is an HTML body. Otherwise img298_1 and img298_2 can still be null here.
                if (!string.IsNullOrEmpty(messageBodyText) && imageAdded)
                {
                    mailMessage.Resources.Add(img298_1);
                    mailMessage.Resources.Add(img298_2);
                }

                // Recipients whose address is invalid or is a section's own address get no message
                // at all, even though the message was already built.
                if (helper.TryMailAddress(recipient?.PersonEmail, recipient.sPerson) is var participantEmail and not null
                    && !sectionService.IsSectionEmail(participantEmail.Address))
                {
                    mailMessage.To.Add(participantEmail);

                    if (isRequester)
                    {
                        // The requester's message is widened to all other ticket participants, so
                        // they receive one shared email instead of separate ones.
                        var exRequesters = ticketParticipantRepository.GetExceptRequester(ticketId);
                        foreach (var recipientEx in exRequesters)
                        {
                            if (helper.TryMailAddress(recipientEx?.PersonEmail, recipientEx.sPerson) is var mailAddress_ and not null)
                                mailMessage.To.Add(mailAddress_);
                        }

                        // Without a caller-supplied act, a new notification record is saved. With
                        // one, the existing act is updated with the html copy and the recipient
                        // list.
                        if (historyActId is null)
                        {
                            helper.SaveMailMessageNotificationToDb(mailMessage, ticketId, true);
                        }
                        else
                        {
                            // With one recipient only the display name is stored. With two it
                            // becomes "A <a@x>; B <b@y>", and the semicolon then sets the
                            // multi-recipient flag passed to UpdateMailNotificationInDb.
                            var recipients_ = mailMessage.To.Count == 1 ? mailMessage.To.First().DisplayName : string.Join("; ", mailMessage.To.Select(x => x.DisplayName + " <" + x.Address + ">"));
                            helper.UpdateMailNotificationInDb(historyActId.Value, html, recipients_, recipients_.Contains(';'), mailMessage);
                        }
                    }

                    // Subscribers are sent their own message here without a database record. Only
                    // the requester branch above saves or updates one.
                    helper.SendEmail(mailMessage);
                }
            }
            finally
            {
                // Disposing the language changer ends the temporary culture switch, even when
                // building or sending the mail throws.
                languageChanger?.Dispose();
            }
        }
    }

    /// <summary>
    /// For each child or blocks relation of the resolved ticket, sends the solvers and subscribers
    /// of the related parent ticket one message per distinct address. The message reports the
    /// resolution and how many child and blocked tickets are still open.
    /// </summary>
    public void NotifyOnChildOrBlocksResolvedTicket(int resolvedTicketId)
    {
        Log.Trace("{ResolvedTicketId}", resolvedTicketId);

        var ticket = ticketRepository.GetById(resolvedTicketId) ??
        throw new ArgumentException(Localization.TicketDoesNotExist);

        teamsNotificationService.NotifyOnChildOrBlocksResolvedTicket(ticket);

        if (!smtpService.IsSendingEmailsConfigured())
        {
            return;
        }

        var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
        // parentTicketId and text keep their values across loop iterations. They are only
        // reassigned when the relation type is 2 or 4.
        int parentTicketId = 0;
        string text = string.Empty;

        var relations = ticketRelationRepository.GetTicketChildAndBlocksRelations(resolvedTicketId);
        foreach (var relation in relations)
        {
            int relationTypeId = relation.RelationTypeId;
            string resolvedTicketMessageTag = relation.ResolvedTicketMessageTag;
            string resolvedTicketName = relation.ResolvedTicketName;
            // For type 2 the parent is the relation's begin ticket, and for type 4 it is the end
            // ticket. Any other type skips the relation entirely.
            if (relationTypeId == 2)
            {
                parentTicketId = relation.BeginTicketId;
                text = relation.RelatedTicketMessageTag;
            }
            else if (relationTypeId == 4)
            {
                parentTicketId = relation.EndTicketId;
                text = relation.RelatedTicketMessageTag;
            }

            if (relationTypeId == 2 || relationTypeId == 4)
            {
                // A related ticket without a message tag gets no notification, because the tag is
                // needed for the subject.
                if (!string.IsNullOrEmpty(text))
                {
                    var parentTicket = ticketRepository.GetById(parentTicketId);
                    // Both counts are taken per parent and inserted into every message for that
                    // relation.
                    int openChildTicketsCount = ticketRelationRepository.GetOpenChildTicketCount(parentTicketId);
                    int openBlocksTicketsCount = ticketRelationRepository.GetOpenBlockedTicketCount(parentTicketId);

                    string resolvedTicketUrl = propertyRepository.WebAppUrl.Value;
                    resolvedTicketUrl += $"/Ticket/{resolvedTicketId}";

                    string parentTicketUrl = propertyRepository.WebAppUrl.Value;
                    parentTicketUrl += $"/Ticket/Index/{parentTicketId}?tab=relations";

                    // The operators of the parent's starting act are merged with its subscribers.
                    // A missing starting act falls back to id 0.
                    var solvers = ticketService.GetTicketSolverOrOperators("1 = 1", parentTicket.liHdTicketStartingActId ?? 0, false).Union(subscriberRepository.GetForTicket(parentTicketId));
                    // Keyed by email address, so a person reached through both lists is mailed
                    // once. The first solver seen for an address wins.
                    var mailMessageDictionary = new Dictionary<string, MailMessage>();

                    foreach (var solver in solvers)
                    {
                        var culture = helper.GetCultureInfo(solver?.iPersonLocaleId);
                        var languageChanger = culture.ChangeThreadLanguageTemporarily();

                        try
                        {
                            MailMessage mailMessage = new();

                            // A MailMessage is created for every solver, but only those added to
                            // the dictionary are sent.
                            if (helper.TryMailAddress(section.sHdSectionEmail) is var mailAddressSection and not null)
                                mailMessage.From = mailAddressSection;

                            if (helper.TryMailAddress(solver.sPersonEmail, solver.sPerson) is var solverEmail and not null
                                && !mailMessageDictionary.ContainsKey(solverEmail.Address))
                            {
                                mailMessage.To.Add(solverEmail);
                                mailMessage.Subject = string.Format(Localization.ParamParam, text, relation.RelatedTicketName);
                                // The subject is truncated to MessageLengthLimit characters. For
                                // example, with a limit of 100, a 130-character subject keeps its
                                // first 100.
                                if (mailMessage.Subject.Length > MessageLengthLimit)
                                    mailMessage.Subject = mailMessage.Subject.Remove(MessageLengthLimit);

                                // The plain-text and HTML bodies use the same localized template.
                                // Only the HTML version turns the ticket tag and the Relations
                                // label into links.
                                string messageBodyText = string.Format(
                                    relationTypeId == 2
                                    ? Localization.NotifySolverOnParentTicketWhenChildHdTicketSubordinateResolved
                                    : Localization.NotifySolverOnParentTicketWhenChildHdTicketBlockedResolved,
                                    resolvedTicketName,
                                    $"({resolvedTicketMessageTag})",
                                    openChildTicketsCount,
                                    openBlocksTicketsCount,
                                    Localization.Relations
                                    );

                                // The plain-text body has no links, so both URLs are appended as
                                // bare lines.
                                messageBodyText += $"\n{resolvedTicketUrl}";
                                messageBodyText += $"\n{parentTicketUrl}";

                                string html = helper.GetClearHtmlHead();
                                html += string.Format(
                                    helper.GetHtmlFriendly(
                                        relationTypeId == 2
                                        ? Localization.NotifySolverOnParentTicketWhenChildHdTicketSubordinateResolved
                                        : Localization.NotifySolverOnParentTicketWhenChildHdTicketBlockedResolved,
                                        true),
                                    resolvedTicketName,
                                    $"({StringLib.CreateHtmlLink(resolvedTicketUrl, resolvedTicketMessageTag)})",
                                    openChildTicketsCount,
                                    openBlocksTicketsCount,
                                    StringLib.CreateHtmlLink(parentTicketUrl, Localization.Relations)
                                    );

                                // Closing table, body and html tags are appended before the CRLFs
                                // are turned into breaks.
                                html += "</td></tr></table></body></html>";
                                html = html.Replace("\r\n", "<br />");

                                helper.AddContentToEmail(ref mailMessage, messageBodyText, html);
                                helper.AddXMimerexMessageIdHeader(ref mailMessage);
                                mailMessageDictionary.Add(solverEmail.Address, mailMessage);
                            }
                        }
                        finally
                        {
                            languageChanger?.Dispose();
                        }
                    }
                    // Sending happens once per qualifying relation, so a ticket with several
                    // parents produces one batch per parent.
                    helper.SendEmails(mailMessageDictionary);
                }
            }
        }
    }

    /// <summary>
    /// Notifies the requester and, when the ticket has no approval and no assigned solver or solver
    /// group, the section's solvers about a newly created ticket. A failure from the Teams
    /// notification is only logged.
    /// </summary>
    public void NotifyOnTicketCreated(int actId, bool notifyUser, bool notifySolvers = true)
    {
        Log.Trace("{ActId} {NotifyUser} {NotifySolvers}", actId, notifyUser, notifySolvers);

        var act = actRepository.GetById(actId) ??
            throw new ArgumentException(Localization.ActDoesNotExist, nameof(actId));
        // The act must belong to a ticket. A null ticket id is looked up as 0.
        var ticket = ticketRepository.GetById(act.liActHdTicketId ?? 0) ??
            throw new ArgumentException(Localization.TicketDoesNotExist);

        // Only TeamsNotificationException is caught, so email notification still runs after a
        // Teams failure. Any other exception propagates.
        try
        {
            teamsNotificationService.NotifyOnTicketCreated(act, ticket, notifyUser, notifySolvers);
        }
        catch (TeamsNotificationException e)
        {
            Log.Error(e.Message);
        }

        // The && binds tighter than ||, so this returns when both flags are false or when email
        // sending is not configured.
        if (!notifyUser && !notifySolvers || !smtpService.IsSendingEmailsConfigured())
        {
            return;
        }

        // A ticket without a starting act throws here, before either notification is attempted.
        var startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? default) ??
            throw new ArgumentException(Localization.ActDoesNotExist);
        var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
        var sla = slaRepository.GetById(ticket.liHdTicketSlaId);

        if (notifyUser)
        {
            NotifyRequester(act, ticket, startingAct, section, sla);
        }

        // Because the solver person id must already be null, the last test passes only when the
        // act has a sender person id.
        if (notifySolvers
            && ticket.ApprovalId == null
            && ticket.liHdTicketSolverPersonId == null
            && ticket.SolverGroupRoleId == null
            && act.liActFromPersonId != ticket.liHdTicketSolverPersonId)
        {
            NotifySolvers(act, ticket, startingAct, section, sla);
        }
    }

    /// <summary>
    /// Sends the requester an acknowledgement of the new ticket, copies participants who opted in,
    /// and records the sent message as a new act. It uses a custom template when one loads and
    /// otherwise a built-in text with SLA dates and the original message.
    /// </summary>
    private void NotifyRequester(tAct act, tHdTicket ticket, tAct startingAct, tHdSection section, tSla sla)
    {
        var actId = act.iActId;
        var ticketId = ticket.iHdTicketId;
        var personId = ticket.liHdTicketUserPersonId;

        var person = personRepository.GetById(personId);
        var settings = sectionRepository.GetSettingsForPerson(ticket.liHdTicketHdSectionId, personId);

        // do not notify if ticket was created by robot (auto replier, rule processor etc.)
        if (string.IsNullOrWhiteSpace(ticket.sHdTicketUserEmail) 
            || !string.IsNullOrWhiteSpace(act.sActAutoSubmitted) && !act.sActAutoSubmitted.ToLower().StartsWith("no")
            || (settings is null || !settings.bHdSectionPersonNotifyUserOnHdTicketCreated)
            || ticketRepository.GetCreatedTicketCountByUserInLastDay(ticketId) + 1 > 30) // +1 because we are not able to query from DB the created ticket
        {
            return;
        }

        // realize subject, body, attachments
        var culture = helper.GetCultureInfo(person?.iPersonLocaleId);
        // The using declaration keeps the requester's language active until the method returns,
        // covering template rendering, sending and the act insert.
        using var languageChanger = culture.ChangeThreadLanguageTemporarily();
        var lcid = culture.LCID;

        MailMessage mailMessage = new();
        // A missing profile value becomes -1, so only an explicit 0 turns email off for this
        // person.
        int emailNotificationSettings = profileValueService.Get(person.iPersonId, "Software\\RALLAREX\\Service Desk\\SendNotificationByEmail")?.IntValue ?? -1;
        if (helper.TryMailAddress(section.sHdSectionEmail) is var mailAddress and not null)
            mailMessage.From = mailAddress;

        // A disabled account or an explicit 0 leaves To empty, and the method then returns before
        // any participant is added.
        if (!person.bPersonAccountDisabled && emailNotificationSettings != 0)
        {
            // personEmail can be empty string -> change from robot email to requester email
            if (helper.TryMailAddress(ticket.sHdTicketUserEmail, ticket.sHdTicketUser) is var requesterMail and not null
                && !sectionService.IsSectionEmail(requesterMail.Address))
                mailMessage.To.Add(requesterMail);
        }

        // Participants are never mailed on their own. They are only copied when the requester is a
        // recipient.
        if (!mailMessage.To.Any())
        {
            return;
        }

        var participants = ticketParticipantRepository.GetWithSectionSettings(ticketId).Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketCreated);
        foreach (var participant in participants)
        {
            if (helper.TryMailAddress(participant?.PersonEmail, participant.Person.sPerson) is var participantEmail and not null)
                mailMessage.To.Add(participantEmail);
        }

        string messageBody;
        string messageBodyText = "";
        LinkedResource? img298_1 = null;
        LinkedResource? img298_2 = null;
        // The feedback images are always created because their content ids are passed into
        // CustomNotification. They are attached only if imageAdded comes back true.
        var (image298, feedback298In60Seconds) = helper.SatisfactionFeedbackHelper();
        img298_1 = image298;
        img298_2 = feedback298In60Seconds;
        var notificationModel = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, lcid);

        string timeZoneId = personService.GetTimeZoneWithFallback(person);
        // imageAdded is set by this call in both branches. The fallback branch below does not
        // change it.
        bool customNotificationLoaded = CustomNotification(notificationModel, act, startingAct, ticket, culture, "NotifyUserOnHdTicketCreated", null, null,
               out var subject, out string messageBody_, out string messageBodyText_, out bool imageAdded, out var isFrench,
               timeZoneId, img298_1.ContentId.Id, img298_2.ContentId.Id, true);
        if (customNotificationLoaded)
        {
            mailMessage.Subject = subject;
            if (mailMessage.Subject.Length > MessageLengthLimit) mailMessage.Subject = mailMessage.Subject.Remove(MessageLengthLimit);
            messageBody = messageBody_;
            messageBodyText = messageBodyText_;
            // The custom body gets the closing markup from GetHtmlEnd, while the built-in body
            // closes its own tags further down.
            messageBodyText += helper.GetHtmlEnd();
        }
        else
        {
            mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

            var dateTimeFormat = personService.GetLanguage(person).DateTimeFormat;
            string emailAppUrl = propertyRepository.WebAppUrl.Value;
            // When the web app URL is null, the link and the status-page sentence are left out.
            // The first link's href is then just the ticket tag's anchor with an empty target.
            if (emailAppUrl != null)
                emailAppUrl += $"/Ticket/{ticketId}";

            messageBody = string.Format(Localization.YourRequestWasRecordedDotTheRequestIdIsParamDot, ticket.sHdTicketMessageTag);
            messageBodyText = helper.GetClearHtmlHead();
            messageBodyText += string.Format(
                helper.GetHtmlFriendly(Localization.YourRequestWasRecordedDotTheRequestIdIsParamDot),
                "<a href=\"" + emailAppUrl + "\">" + ticket.sHdTicketMessageTag + "</a>");

            messageBody += Localization.AdditionalInfoInReplyToEmail;
            messageBodyText += Localization.AdditionalInfoInReplyToEmail;
            messageBody += Environment.NewLine;
            messageBodyText += "<br>";

            if (emailAppUrl != null)
            {
                messageBody += string.Format(Localization.StatusAndProgressCanBeObservedOnRequestPage, string.Empty, ": " + emailAppUrl);
                messageBodyText += string.Format(Localization.StatusAndProgressCanBeObservedOnRequestPage, "<a href=\"" + emailAppUrl + "\">", "</a>.");
                messageBody += Environment.NewLine;
                messageBodyText += "<br>";
            }

            IEnumerable<TicketState> ticketStates = ticketStateRepository.GetSlaPausingStates(ticketId, lcid);

            // The reaction and deadline sentences are only added when none of the SLA-pausing
            // states has behavior id 1.
            if (!ticketStates.Where(s => s.TicketStateBehaviorId == 1).Any())
            {
                if (sla.nSlaReactionHours.HasValue)
                {
                    if (ticket.dHdTicket is not null)
                    {
                        try
                        {
                            messageBody += Environment.NewLine;
                            messageBodyText += "<br>";
                            // The SLA reaction hours are converted into a contact deadline using
                            // the SLA's opening hours. An ArgumentNullException skips the sentence
                            // but leaves the line breaks added above.
                            DateTime reactionDeadline = helper.GetContactDeadline((DateTime)ticket.dHdTicket, (int)sla.nSlaReactionHours, sla.liOpeningHoursId);
                            messageBody += string.Format(Localization.WeWillInformYouNoLaterDot, reactionDeadline.ConvertUtcDateToLocal(timeZoneId).ToStringWithTimeZone(timeZoneId, dateTimeFormat, true));
                            messageBodyText += helper.GetHtmlFriendly(string.Format(Localization.WeWillInformYouNoLaterDot, reactionDeadline.ConvertUtcDateToLocal(timeZoneId).ToStringWithTimeZone(timeZoneId, dateTimeFormat, true)));

                            // An extra break is added only when no resolution deadline follows,
                            // because that block adds its own leading break.
                            if (ticket.dHdTicketDeadline is null)
                            {
                                messageBody += Environment.NewLine;
                                messageBodyText += "<br>";
                            }
                        }
                        catch (ArgumentNullException) { }
                    }
                }

                if (ticket.dHdTicketDeadline is not null)
                {
                    messageBody += Environment.NewLine;
                    messageBodyText += "<br>";
                    messageBody += string.Format(Localization.TheRequestWillBeSolvedUntilParamDot, ((DateTime)ticket.dHdTicketDeadline).ConvertUtcDateToLocal(timeZoneId).ToStringWithTimeZone(timeZoneId, dateTimeFormat, true));
                    messageBodyText += helper.GetHtmlFriendly(string.Format(Localization.TheRequestWillBeSolvedUntilParamDot, ((DateTime)ticket.dHdTicketDeadline).ConvertUtcDateToLocal(timeZoneId).ToStringWithTimeZone(timeZoneId, dateTimeFormat, true)));
                    // AppendDeadlineCanVaryMessagePart gets both bodies by ref and may add a note
                    // based on the pausing states.
                    helper.AppendDeadlineCanVaryMessagePart(ticketId, ref messageBody, ref messageBodyText, ticketStates);

                    messageBody += Environment.NewLine;
                    messageBodyText += "<br>";
                }
            }

            messageBody += string.Format(Localization.BrThankYouForUsingOurServiceDotBrBrParamBr, section.sHdSection);
            messageBodyText += helper.GetHtmlFriendly(string.Format(Localization.BrThankYouForUsingOurServiceDotBrBrParamBr, section.sHdSection));

            if (!string.IsNullOrEmpty(section.sHdSectionPhone))
            {
                messageBody += string.Format(Localization.PhoneColonParamBr, section.sHdSectionPhone);
                messageBodyText += helper.GetHtmlFriendly(string.Format(Localization.PhoneColonParamBr, section.sHdSectionPhone));
            }

            messageBody += Environment.NewLine;

            // create a text of the original message and attach it to the email notification

            bool isUserFrom = act.liActFromPersonId == personId;

            string attachments = helper.GetAttachmentNames(actId);
            messageBody += helper.GetOriginalMessage(act, timeZoneId, culture.DateTimeFormat, true, isUserFrom, attachments);
            messageBodyText += ("<br>" + helper.GetOriginalMessageHtml(act, timeZoneId, culture.DateTimeFormat, true, isUserFrom, attachments));

            messageBodyText += "<br><br></td></tr></table></body></html>";
            messageBodyText = messageBodyText.Replace("\r\n", "<br>");
        }
        if (!string.IsNullOrEmpty(act.sActMessageId))
        {
            //E-mail, se kterým je tato zpráva spojena
            mailMessage.Headers.Add("In-Reply-To", act.sActMessageId);
            //NDR zprávy
            mailMessage.Headers.Add("Auto-Submitted", "auto-replied");
            //Specifické záhlaví aplikace
            mailMessage.Headers.Add("X-Mimerex-Auto-Submitted", "auto-replied");
        }
        else
        {
            //Tato záhlaví jsou použita v novém ticketu
            mailMessage.Headers.Add("Auto-Submitted", "auto-generated");
            mailMessage.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");
        }

        // talk about embedded pictures
        List<Attachment> imageAttachments = [];
        // Images embedded in the HTML are moved into imageAttachments, and the returned body
        // replaces the old one.
        messageBodyText = helper.EncodeEmbeddedPictures(ref messageBodyText, ref imageAttachments);

        helper.AddContentToEmail(ref mailMessage, messageBody, messageBodyText, imageAttachments);

        // The id is created here rather than left to sending so that the same value can be stored
        // in the act record below.
        var messageId = new MessageId();
        mailMessage.MessageId = messageId;
        helper.AddXMimerexMessageIdHeader(ref mailMessage);

        if (!string.IsNullOrEmpty(messageBodyText) && imageAdded)
        {
            mailMessage.Resources.Add(img298_1);
            mailMessage.Resources.Add(img298_2);
        }

        helper.SendEmail(mailMessage);

        // After sending, the notification is stored as an act of kind 1 on the ticket with both
        // bodies. sActTo lists all addresses when there are several recipients, otherwise the
        // requester's name.
        var notification = new tAct()
        {
            dAct = DateTime.UtcNow,
            liActHdTicketId = ticketId,
            liActKindId = 1,
            sAct = mailMessage.Subject,
            mActNotice = messageBody,
            ActHtml = messageBodyText,
            sActTo = mailMessage.To.Count > 1 ? mailMessage.To.ToString() : ticket.sHdTicketUser,
            bNoCharge = false,
            liActToPersonId = personId,
            sActMessageId = messageId.ToString()
        };
        if (string.IsNullOrEmpty(act.sAct))
        {
            act.sActToEmail = ticket.sHdTicketUserEmail;
        }
        // The insert comes after SendEmail, so no record is written if sending throws.
        actRepository.Insert(notification);
    }

    /// <summary>
    /// Sends one message to every main solver of the ticket whose section setting asks for
    /// new-ticket notifications. It uses the section's default language and time zone rather than
    /// each solver's, then saves the sent message to the database.
    /// </summary>
    private void NotifySolvers(tAct act, tHdTicket ticket, tAct startingAct, tHdSection section, tSla sla)
    {
        var actId = act.iActId;
        var ticketId = ticket.iHdTicketId;
        // The filter is passed as SQL text built from the column name, for example
        // "bHdSectionPersonNotifySolverOnHdTicketCreated = 1".
        var solvers = ticketRepository.GetMainSolvers(ticketId, $"{nameof(vHdSectionPerson.bHdSectionPersonNotifySolverOnHdTicketCreated)} = 1");

        var senderEmail = helper.TryMailAddress(section.sHdSectionEmail);

        var attachments = new List<Attachment>();
        var mailMessage = new MailMessage();

        // GetRecipients fills To from the solvers and sets resolveForExchange. Its negation is
        // passed to every date and table formatter below.
        helper.GetRecipients(solvers, senderEmail, ref mailMessage, out bool resolveForExchange);

        // With no valid solver address nothing is built, sent or saved.
        if (mailMessage.To.Count > 0)
        {
            // realize subject, body, attachments
            var culture = helper.GetCultureInfo(section.DefaultLanguageId);
            using var languageChanger = culture.ChangeThreadLanguageTemporarily();

            if (senderEmail is not null) mailMessage.From = senderEmail;

            var notificationModel = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
            string timeZoneId = sectionService.GetTimeZoneWithFallback(section);

            var dateTimeFormat = sectionService.GetLanguage(section).DateTimeFormat;

            // When a custom template loads, it writes the subject and bodies into mailMessage
            // itself, and the built-in body below is skipped.
            bool customNotificationLoaded = ComposeCustomNotification(ref mailMessage,
                "NotifySolverOnHdTicketCreated", customSubject: null, customMessageBody: null, act, culture, notificationModel, ticket, startingAct, timeZoneId);
            if (!customNotificationLoaded)
            {
                mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                // In this method messageBodyText holds the plain text and messageBody the HTML,
                // the reverse of NotifyRequester. AddContentToEmail is still given the plain text
                // first and the HTML second.
                string messageBodyText = Localization.TheNewRequestWasReceived + Environment.NewLine;
                string messageBody = helper.GetClearHtmlHead();
                messageBody += helper.GetHtmlFriendly(Localization.TheNewRequestWasReceived);

                if (sla.nSlaReactionHours.HasValue)
                {
                    if (ticket.dHdTicket is not null)
                    {
                        try
                        {
                            // The first-reaction time is shown only when the SLA defines reaction
                            // hours and the ticket has a creation date. An ArgumentNullException
                            // drops that sentence silently.
                            DateTime reactionDeadline = helper.GetContactDeadline((DateTime)ticket.dHdTicket, (int)sla.nSlaReactionHours, sla.liOpeningHoursId);
                            messageBodyText += Environment.NewLine + string.Format(Localization.TheRequestetFirstReactionIsParamDot, reactionDeadline.ConvertUtcDateToLocal(timeZoneId).ToStringWithTimeZone(timeZoneId, dateTimeFormat, !resolveForExchange));
                            messageBody += "<br>" + helper.GetHtmlFriendly(string.Format(Localization.TheRequestetFirstReactionIsParamDot, reactionDeadline.ConvertUtcDateToLocal(timeZoneId).ToStringWithTimeZone(timeZoneId, dateTimeFormat, !resolveForExchange)));
                            messageBody += "<br>";
                        }
                        catch (ArgumentNullException) { }
                    }
                }

                if (ticket.dHdTicketDeadline is not null)
                {
                    messageBodyText += " " + string.Format(Localization.TheRequestetDeadlineIsParamDot, ((DateTime)ticket.dHdTicketDeadline).ConvertUtcDateToLocal(timeZoneId).ToStringWithTimeZone(timeZoneId, dateTimeFormat, !resolveForExchange));
                    messageBodyText += Environment.NewLine;
                    messageBody += helper.GetHtmlFriendly(" " + string.Format(Localization.TheRequestetDeadlineIsParamDot, ((DateTime)ticket.dHdTicketDeadline).ConvertUtcDateToLocal(timeZoneId).ToStringWithTimeZone(timeZoneId, dateTimeFormat, !resolveForExchange)));
                }

                messageBodyText += Environment.NewLine;
                // The plain-text body repeats the full ticket table and link that the HTML body
                // shows as a table.
                messageBodyText += helper.GetTicketTable(notificationModel, TicketField.AllFields, timeZoneId, culture.DateTimeFormat, !resolveForExchange);
                messageBodyText += helper.GetTicketUrl(ticketId);
                messageBodyText += Environment.NewLine;

                messageBodyText += helper.GetOriginalMessage(act, timeZoneId, culture.DateTimeFormat, true, true, ""); // Is sender/ requester of original act set to true in order to show Cc and Bcc. Attachments are empty in order to show no attachments. 

                messageBody += helper.GetHtmlTicketTable(notificationModel, TicketField.AllFields, timeZoneId, culture.DateTimeFormat, !resolveForExchange);
                messageBody += ("<br>" + helper.GetOriginalMessageHtml(act, timeZoneId, culture.DateTimeFormat, true, true, "")); // Is sender/ requester of original act set to true in order to show Cc and Bcc. Attachments are empty in order to show no attachments. 

                // put back any original message pictures
                messageBody = helper.EncodeEmbeddedPictures(ref messageBody, ref attachments);

                // attach user attachments
                helper.SetAttachments(mailMessage, actId);

                messageBody += "<br><br></td></tr></table></body></html>";
                messageBody = messageBody.Replace("\r\n", "<br>");

                helper.AddContentToEmail(ref mailMessage, messageBodyText, messageBody, attachments);
                helper.AddXMimerexMessageIdHeader(ref mailMessage);
            }

            //NDR zprávy
            mailMessage.Headers.Add("Auto-Submitted", "auto-generated");
            //Specifické záhlaví aplikace
            mailMessage.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");

            // The message is sent and saved even when the custom template was used; the
            // Auto-Submitted headers are set in either case.
            helper.SendEmail(mailMessage);

            // The message is saved after sending, so a send failure leaves no database record.
            helper.SaveMailMessageNotificationToDb(mailMessage, ticketId, false);
        }
    }
}
