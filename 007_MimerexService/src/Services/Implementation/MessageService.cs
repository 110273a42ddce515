/*
 * Turns a received email into work on a helpdesk ticket: either an approval decision, a new
 * message on an existing ticket, or a new ticket in the receiving section. ProcessReceivedAsync is
 * the only entry point; it resolves the sender and the ticket tag in the subject, lets an enabled
 * custom-apps hook consume the message, then routes it to the approval, existing-ticket or
 * new-ticket path. Those paths share PrepareMessageModelForApi to turn the body and attachments
 * into an API model, and IsDaemonAddress to spot mailer-daemon senders. Work runs inside one
 * database scope split into two transactions, and any failure is rethrown wrapped with sender,
 * recipients and subject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.API.Common.Helpers;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Database.AttachmentType;
using Mimerex.API.Common.Model.Database.SectionRight;
using Mimerex.API.Common.Model.Filter;
using Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.Global.Performance.Models;
using Mimerex.Hd;
using Mimerex.Service.Infrastructure.Adapters;
using Mimerex.Service.Models.Common;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Providers;
using Mimerex.Service.Repository;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Logging;
using NLog;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using SdSectionService = Mimerex.API.SD.Service.ISectionService;
using ActKindEnum = Mimerex.API.Common.Model.Database.tActKind.ActKind;

namespace Mimerex.Service.Services.Implementation;

/// <summary>
/// Stateless apart from its injected services; every method works only on its arguments and those
/// services, so one instance can handle successive messages.
/// </summary>
public class MessageService(
    ILogger<MessageService> logger,
    IDbContext dbContext,
    ICustomAppsService customAppsService,
    IPersonService personService,
    IPropertyService propertyService,
    ITicketRepository ticketRepository,
    IActRepository actRepository,
    IDateTimeProvider dateTimeProvider,
    ITicketService ticketService,
    IApprovalService approvalService,
    IReceivedMessageRepository receivedMessageRepository,
    IPersonRightsService personRightsService,
    ILocalizationService localizationService,
    SdSectionService sectionService,
    IActService actService,
    ITenantDiagnosticsLogService tenantDiagnosticsLogService,
    IPerformanceService performanceService,
    ITicketRelationService ticketRelationService,
    IChangeSolverService changeSolverService,
    ICreateTicketService createTicketService,
    INotificationService notificationService,
    IMailMessageService mailMessageService)
    : ServiceBase(logger), IMessageService
{
    #region IMessageService Members

    /// <summary>
    /// Processes one received email for the given section; all database changes for the message are
    /// committed in the second transaction, and the custom-apps copy of the message is deleted
    /// whether processing succeeds or throws.
    /// </summary>
    public async Task ProcessReceivedAsync(MyMailMessageModel oMailMessage, tHdSection section,
        CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        if (oMailMessage == null)
            throw new ArgumentNullException("oMailMessage");

        logger.LogInformation("Processing message: {Subject}", oMailMessage.Subject);

        // Mention conversion runs only on a non-empty HTML body; a plain-text-only message keeps
        // BodyHtml as it is.
        if (!string.IsNullOrEmpty(oMailMessage.BodyHtml))
        {
            oMailMessage.BodyHtml = oMailMessage.BodyHtml.ConvertOutlookMentions();
        }

        // The mail time defaults to the current UTC time and is replaced only when the Date header
        // parses; a missing or unparsable header is swallowed by the empty catch and leaves the
        // default.
        var dMail = dateTimeProvider.UtcNow;

        try
        {
            var s = oMailMessage.Headers["Date"]?.Trim();
            if (s != null)
            {
                dMail = DateTime.Parse(s).ToUniversalTime();
            }
        }
        catch
        {
        }

        // Stays 0 unless custom apps are enabled and the original message object is present; a 0
        // id later skips the OnMessageReceived hook.
        var messageId = 0;
        if (customAppsService.AreEnabled())
        {
            if (oMailMessage.OriginalRebexMessage != null)
            {
                messageId = await customAppsService.SaveReceivedMessageAsync(oMailMessage.OriginalRebexMessage);
            }
        }

        // The scope lives until the method returns, so both transactions below run on it.
        using var scope = dbContext.GetScope();
        try
        {
            scope.BeginTransaction(
                isolationLevel: null
            );

            // Unknown senders fall back to the guest person, so fromPerson is never null after
            // this line.
            var fromPerson = await personService.GetByEmailAsync(oMailMessage.FromEmail, cancellationToken) ?? personService.GetGuest();

            // A tag found on a removed ticket is stripped from both ends of the subject and the
            // ticket is dropped, so the message then creates a new ticket instead of reviving the
            // removed one.
            var ticket = ticketService.GetByMessageTagInText(oMailMessage.Subject);
            if (ticket?.dHdTicketRemoved != null)
            {
                oMailMessage.Subject = oMailMessage.Subject.RemoveTicketMessageTagAtTheEnd(ticket.sHdTicketMessageTag);
                oMailMessage.Subject = oMailMessage.Subject.RemoveTicketMessageTagAtStart(ticket.sHdTicketMessageTag);
                ticket = null;
            }

            // The lookups are committed before the custom-apps hook runs, and a new transaction is
            // opened afterwards for the actual processing.
            var processMessage = true;
            scope.CommitTransaction();

            if (messageId > 0 && customAppsService.AreEnabled())
            {
                // The hook returns whether normal processing should continue; false means the
                // custom action handled the message completely.
                processMessage = customAppsService.OnMessageReceived(fromPerson.iPersonId, messageId,
                    section.iHdSectionId, ticket?.iHdTicketId ?? 0);
            }

            scope.BeginTransaction(
                isolationLevel: null
            );

            if (processMessage)
            {
                // Returns false when the subject carried a valid approve or reject command, which
                // ends processing here.
                processMessage = ProcessApprovalMail(oMailMessage, ticket, fromPerson);
            }

            if (processMessage)
            {
                var stopWatch = new Stopwatch();
                var operationStart = DateTime.UtcNow;

                if (ticket != null)
                {
                    stopWatch.Restart();
                    await ExistingTicketAsync(ticket, section, fromPerson, dMail, oMailMessage, cancellationToken);
                    stopWatch.Stop();
                    performanceService.CreateAndAddPerfRecord(AppOperation.OperationType.HdExistingTicketMessageReceived,
                        new AppOperationData("TicketId", ticket.iHdTicketId),
                        new AppOperationData("MessageId", messageId), start: operationStart,
                        userCodeStopWatch: stopWatch);
                }
                else
                {
                    stopWatch.Restart();
                    // NewTicket returns null when the section rejects the sender for missing SLA,
                    // hence the 0 ticket id in the performance record.
                    ticket = NewTicket(section.iHdSectionId, fromPerson, dMail, oMailMessage, null);
                    stopWatch.Stop();
                    performanceService.CreateAndAddPerfRecord(AppOperation.OperationType.HdNewTicketMessageReceived,
                        new AppOperationData("TicketId", ticket == null ? 0 : ticket.iHdTicketId),
                        new AppOperationData("MessageId", messageId), start: operationStart,
                        userCodeStopWatch: stopWatch);
                }

                // Guests are skipped; for a known sender, every distinct To and CC address except
                // the section's own mailbox is recorded as an address this person has written to.
                // The comparison with the section address is case-sensitive.
                if (!fromPerson.bPersonGuest)
                {
                    var recipients = oMailMessage.To.Concat(oMailMessage.CC);
                    foreach (var mail in recipients.Distinct())
                    {
                        if (!mail.Address.Equals(section.sHdSectionEmail))
                        {
                            personService.InsertToEmailUsage(fromPerson.iPersonId, mail.Address);
                        }
                    }
                }
            }
            else
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Info(
                    "Message {Subject} was skipped because it was fully processed by OnMessageReceived custom action or it was an approval mail.",
                    oMailMessage.Subject);
            }

            // Commits the approval, act or ticket creation and the email-usage records together;
            // an exception before this leaves them uncommitted.
            scope.CommitTransaction();
        }
        catch (Exception ex)
        {
            // The original exception is kept as the inner exception, and sender, non-empty To list
            // and subject are added to Data for diagnostics.
            var exception = new Exception("Error while processing mail.", ex);
            exception.Data.Add("From", oMailMessage.FromName + " " + oMailMessage.FromEmail);

            var sb = new StringBuilder();
            sb.ExpandObject(oMailMessage.To);
            if (sb.Length > 0)
                exception.Data.Add("To", sb.ToString());

            exception.Data.Add("Subject", oMailMessage.Subject);

            throw exception;
        }
        finally
        {
            await customAppsService.DeleteReceivedMessageAsync(messageId, cancellationToken);
        }
    }

    /// <summary>
    /// Returns true when the message should continue through normal processing, false when it was
    /// used as an approval decision. Example: subject "Re: request #approve:42" gives group 1
    /// "approve" and group 2 "42"; the mail approves only if item 42 is among the ticket's current
    /// approval items, the ticket has an approval, and the sender is an approval authority for it.
    /// </summary>
    private bool ProcessApprovalMail(MyMailMessageModel mailMessage, tHdTicket ticket, tPerson person)
    {
        // Only messages matched to an existing ticket can carry an approval.
        if (ticket == null)
            return true;

        const string pattern = ".*#(approve|reject):(\\d*)$";
        var match = Regex.Match(mailMessage.Subject, pattern);
        if (!match.Success || match.Groups.Count != 3)
            return true;

        var approved = match.Groups[1].Value.Equals("approve");
        // The pattern allows an empty number, as in "#reject:", which fails to parse and falls
        // back to normal processing.
        if (!int.TryParse(match.Groups[2].Value, out var approvalItemId))
            return true;

        var currentApprovalItems = approvalService.GetCurrentApprovalItems(ticket.iHdTicketId);
        if (!currentApprovalItems.Any(i => i.iHdTicketApprovalItemId == approvalItemId) ||
            ticket.ApprovalId == null ||
            !personRightsService.IsTicketApprovalAuthority(person.iPersonId, ticket.iHdTicketId))
        {
            return true;
        }

        // The plain-text body is converted to HTML when there is no HTML body, so the approval
        // comment keeps its inline images.
        var modelToApi =
            PrepareMessageModelForApi(mailMessage.BodyHtml ?? StringLib.PlainTextToHtml(mailMessage.Body),
                mailMessage.Attachments);
        if (approved)
        {
            approvalService.Approve(ticket.iHdTicketId, modelToApi, person.iPersonId);
        }
        else
        {
            approvalService.Reject(ticket.iHdTicketId, modelToApi, person.iPersonId, sendApprovalPersonNotification: true);
        }

        return false;
    }

    /// <summary>
    /// Wraps every attachment for the API and rewrites inline image references in the HTML to
    /// placeholders naming the wrapped attachment. Example: an attachment with content id "img1"
    /// whose adapter's unique name is "a.png" turns "cid:img1" into "[$cid:a.png$]". Attachments
    /// without a content id are added but leave the text unchanged.
    /// </summary>
    private static HtmlTextModel PrepareMessageModelForApi(string message, AttachmentCollection attachments)
    {
        var attachmentsToApi = new List<IAttachment>();
        foreach (var attachment in attachments)
        {
            var attachmentToApi = new ApiMailAttachmentAdapter(attachment);
            attachmentsToApi.Add(attachmentToApi);

            if (message != null && attachment.ContentId != null)
            {
                message = message.Replace("cid:" + attachment.ContentId,
                    "[$cid:" + attachmentToApi.UniqueName + "$]");
            }
        }

        return new HtmlTextModel(message, attachmentsToApi);
    }

    /// <summary>
    /// Adds the message as an act on an existing ticket, and when the sender may not reopen it, can
    /// open a follow-up ticket bound to the original.
    /// </summary>
    private async Task ExistingTicketAsync(tHdTicket ticket, tHdSection section, tPerson fromPerson, DateTime dMail,
        MyMailMessageModel oMailMessage, CancellationToken cancellationToken)
    {
        // 0 is the default notification type; -1 in createNewBoundTicketIntoService means no
        // section to open a bound ticket in.
        var sendNewMessageNotificationType = 0;
        var createNewBoundTicketIntoService = -1;

        logger.LogInformation("Message will be attached to the existing ticket: {TicketId}", ticket.iHdTicketId);

        var senderCanReopen =
            await ticketRepository.CanUserReopenTicketAsync(ticket.iHdTicketId, fromPerson.iPersonId,
                oMailMessage.FromEmail, cancellationToken);
        // A result of 1 or more means the sender may reopen and nothing else happens here; 0 or a
        // negative value becomes the notification type, and only 0 later leads to the bound-ticket
        // branch.
        if (senderCanReopen < 1)
        {
            sendNewMessageNotificationType = senderCanReopen;

            // The follow-up section is the configured target, or this section when no target is
            // set; -1 when follow-up requests are turned off.
            createNewBoundTicketIntoService = section.CreateNewFollowingRequest
                ? section.CreateNewFollowingRequestToSection ?? section.iHdSectionId
                : -1;
        }

        // Non-deliverable reports and daemon senders override the type with int.MinValue, which
        // turns off the sent notification for the new act.
        sendNewMessageNotificationType = CheckNonDeliverableMessage(oMailMessage, sendNewMessageNotificationType);
        // The act is always created, even for auto-replies; only the steps below depend on the
        // auto-reply check.
        var actId = await CreateActFromEmailAsync(oMailMessage, ticket, fromPerson, dMail, section.DefaultLanguageId,
            sendNewMessageNotificationType, cancellationToken);

        // The block is skipped only when the message is detected as an auto-reply and
        // auto-submitted detection is switched on.
        if (!mailMessageService.IsAutoReply(oMailMessage) || !propertyService.AutoSubmittedEmails_Detect)
        {
            PassOnReceivedMail(ticket, fromPerson);

            if (oMailMessage.FromEmail != null)
            {
                // Run only when a sender address exists, since the waiting-for-email update is
                // keyed on that address.
                await ticketRepository.UpdateWaitingForEmailAsync(ticket.iHdTicketId, oMailMessage.FromEmail,
                    cancellationToken);
                await actRepository.ClearWaitingForUserAsync(actId, cancellationToken);
            }

            if (senderCanReopen == 0)
            {
                tHdTicket boundTicket = null;
                int accept_email;

                // A bound ticket is opened only when a target section exists and the sender has
                // the open-request role there; otherwise the sender is told the reopen was
                // rejected.
                if (createNewBoundTicketIntoService != -1 &&
                    personRightsService.IsSectionRoleMember(fromPerson.iPersonId, createNewBoundTicketIntoService,
                        SectionRoles.OpenRequest))
                {
                    boundTicket = NewTicket(createNewBoundTicketIntoService, fromPerson, dMail, oMailMessage, ticket);
                    if (boundTicket == null)
                    {
                        accept_email = 2; /*Create new ticket - but it was rejected*/
                    }
                    else
                    {
                        // Relates the original ticket to the new one with relation kind 3 as the
                        // system person, and records an act on the original that names the new
                        // ticket's tag.
                        ticketRelationService.Create(ticket.iHdTicketId, boundTicket.iHdTicketId, 3,
                            personService.GetSystem().iPersonId);
                        actService.CreateActAboutNewBoundTicket(ticket.iHdTicketId, boundTicket.sHdTicketMessageTag);
                        accept_email = 1; /*Create new ticket success*/
                    }
                }
                else
                {
                    accept_email = 2; /*Create new ticket - but persons not enough rights*/
                }

                // Each branch above sets 1 or 2; 1 sends the new ticket's tag with the
                // notification, 2 sends no tag.
                if (accept_email != 0)
                {
                    NotifyOnOpenRejected(ticket.iHdTicketId, section.iHdSectionId, oMailMessage,
                        accept_email, boundTicket);
                }
            }
        }
    }

    /// <summary>
    /// Builds the act settings from the message headers and creates a StartMail act on the ticket,
    /// returning the new act id.
    /// </summary>
    private async Task<int> CreateActFromEmailAsync(MyMailMessageModel oMailMessage, tHdTicket ticket,
        tPerson fromPerson, DateTime dMail, int? sectionDefaultLanguage, int sendNewMessageNotificationType,
        CancellationToken cancellationToken)
    {
        var messageModel =
            PrepareMessageModelForApi(oMailMessage.BodyHtml ?? StringLib.PlainTextToHtml(oMailMessage.Body),
                oMailMessage.Attachments);

        // The guest person object passed in is overwritten with the sender's name and address so
        // the act shows the real sender; it stays unchanged when both are empty.
        if (fromPerson.bPersonGuest)
        {
            if (!string.IsNullOrEmpty(oMailMessage.FromName) || !string.IsNullOrEmpty(oMailMessage.FromEmail))
            {
                fromPerson.sPerson = oMailMessage.FromName.TruncateString254();
                fromPerson.sPersonEmail = oMailMessage.FromEmail.TruncateString254();
            }
        }

        var subject = oMailMessage.Subject;
        if (string.IsNullOrEmpty(subject))
        {
            // An empty subject is replaced by the localized "without subject" text, using the
            // section's default language or the database locale; the thread language is restored
            // when the using block ends.
            var language = sectionDefaultLanguage ?? await localizationService.GetDbLocaleIdAsync(cancellationToken);
            var ci = System.Globalization.CultureInfo.GetCultureInfo(language);
            using (LanguageUtil.ChangeThreadLanguageTemporarily(ci))
            {
                subject = Hd.Db.GetSharedResourceString(Hd.Db.SharedResourceString.WithoutSubject);
            }
        }

        // Subject is cut to 1023 characters and the To and CC lists to 3999; empty lists are
        // stored as null.
        subject = StringLib.Trunc(subject, 1023);

        var actTo = StringLib.Trunc(MessageHelper.GetAddressList(oMailMessage.To), 3999);
        var actCc = StringLib.Trunc(MessageHelper.GetAddressList(oMailMessage.CC), 3999);

        // Rights are ignored because the act is created for an incoming mail rather than by the
        // sender in the application.
        var actSettings = new ActCreateSettings
        {
            ActCreated = dMail,
            ActMark = null,
            MessageId = oMailMessage.Headers["Message-ID"].TruncateString254(),
            ActTo = string.IsNullOrEmpty(actTo) ? null : actTo,
            ActCc = string.IsNullOrEmpty(actCc) ? null : actCc,
            ActAutoSubmitted = (oMailMessage.Headers["Auto-Submitted"] ?? oMailMessage.Headers["X-Mimerex-Auto-Submitted"]).TruncateString254(),
            ActSpamLevel = oMailMessage.Headers["X-Spam-Level"].TruncateString254(),
            ActSpamStatus = oMailMessage.Headers["X-Spam-Status"].TruncateString254(),
            ActCreatedByMachine = Environment.MachineName,
            ActCreatedByProcessId = Environment.ProcessId,
            IgnoreRights = true,
            RemoveServiceMail = false,
            SenderEmail = oMailMessage.FromEmail.TruncateString254(),
            SendNotifyOnMessageSent = true,
            SendNewMessageNotificationType = sendNewMessageNotificationType,
            SendNotifyOnReplyReceivedToActId =
                await NotifyIfIsReplyToMessageFromSD(oMailMessage, ticket, fromPerson.iPersonId, cancellationToken)
        };

        // int.MinValue is the non-deliverable marker from CheckNonDeliverableMessage.
        if (sendNewMessageNotificationType == int.MinValue)
        {
            actSettings.SendNotifyOnMessageSent = false;
        }

        return actService.Create(ticket.iHdTicketId, subject, messageModel, fromPerson, null, ActKindEnum.StartMail,
            actSettings).iActId;
    }

    /// <summary>
    /// When the setting is on, a sender with change-solver rights on the ticket becomes its solver,
    /// but only while the ticket has no solver yet.
    /// </summary>
    private void PassOnReceivedMail(tHdTicket ticket, tPerson fromPerson)
    {
        if (!propertyService.PassRequestOnReceivedMail)
        {
            return;
        }

        var toPersonHasChangeSolverRights =
            personRightsService.IsSectionRoleMemberForTicket(fromPerson.iPersonId, ticket.iHdTicketId,
                SectionRoles.ChangeSolver);
        if (toPersonHasChangeSolverRights)
        {
            if (ticket.liHdTicketSolverPersonId == null)
            {
                changeSolverService.Change(ticket.iHdTicketId, fromPerson.iPersonId, -1);
            }
        }
    }

    /// <summary>
    /// A daemon sender's address is blanked on the message itself before the ticket is created, so
    /// later uses of this message see the empty address.
    /// </summary>
    private tHdTicket NewTicket(
        int sectionId,
        tPerson fromPerson,
        DateTime dMail,
        MyMailMessageModel oMailMessage,
        tHdTicket boundTicket = null)
    {
        if (IsDaemonAddress(oMailMessage.FromEmail))
            oMailMessage.FromEmail = "";

        return CreateTicketFromEmail(sectionId, fromPerson, dMail, oMailMessage, boundTicket);
    }

    /// <summary>
    /// Creates a ticket from the message in the given section, optionally as a follow-up of
    /// boundTicket; returns null when creation fails for missing SLA, and other exceptions
    /// propagate.
    /// </summary>
    private tHdTicket CreateTicketFromEmail(int sectionId,
        tPerson fromPerson,
        DateTime dMail,
        MyMailMessageModel oMailMessage,
        tHdTicket boundTicket = null)
    {
        var subject = oMailMessage.Subject;

        // The original ticket's tag is removed first in parentheses, then bare. Example: with tag
        // "T1", "Re: broken printer (T1)" becomes "Re: broken printer ", and TrimLeft_Re_Fw then
        // handles the reply prefix before the 1023 cut.
        if (boundTicket != null)
        {
            var tag = "(" + boundTicket.sHdTicketMessageTag + ")";
            if (subject.Contains(tag))
                subject = subject.Replace(tag, "");
            if (subject.Contains(boundTicket.sHdTicketMessageTag))
                subject = subject.Replace(boundTicket.sHdTicketMessageTag, "");
        }

        var ticket = new tHdTicket
        {
            liHdTicketUserPersonId = fromPerson.iPersonId,
            dHdTicket = dMail,
            dHdTicketReceived = DateTime.UtcNow,
            sHdTicket = MessageHelper.TrimLeft_Re_Fw(subject).Trunc(1023),
            liHdTicketHdSectionId = sectionId,
        };

        // A guest follow-up copies all requester contact fields from the original ticket, since
        // the guest record itself carries no details.
        if (fromPerson.bPersonGuest && boundTicket != null)
        {
            ticket.sHdTicketUser = boundTicket.sHdTicketUser;
            ticket.sHdTicketUserEmail = boundTicket.sHdTicketUserEmail;
            ticket.UserEmail2 = boundTicket.UserEmail2;
            ticket.sHdTicketUserPhone = boundTicket.sHdTicketUserPhone;
            ticket.UserPhone2 = boundTicket.UserPhone2;
            ticket.mHdTicketUserContact = boundTicket.mHdTicketUserContact;
            ticket.sHdTicketUserMobile = boundTicket.sHdTicketUserMobile;
            ticket.sHdTicketUserOffice = boundTicket.sHdTicketUserOffice;
            ticket.sHdTicketUserDepartment = boundTicket.sHdTicketUserDepartment;
            ticket.sHdTicketUserWorkPosition = boundTicket.sHdTicketUserWorkPosition;
            ticket.sHdTicketUserCompany = boundTicket.sHdTicketUserCompany;
        }
        else
        {
            // Guests get the display name from the message; a known person's details are loaded by
            // LoadRequesterData below.
            if (fromPerson.bPersonGuest)
            {
                ticket.sHdTicketUser = oMailMessage.FromName.TruncateString254();
            }

            ticket.sHdTicketUserEmail = oMailMessage.FromEmail.TruncateString254();

            var requestPerson = personService.GetById(fromPerson.iPersonId);
            // When the sender wrote from the person's second address, the primary address is
            // stored as the ticket's second email.
            if (ticket.sHdTicketUserEmail == requestPerson.Email2)
            {
                ticket.UserEmail2 = requestPerson.sPersonEmail.TruncateString254();
            }
        }

        var description = oMailMessage.BodyHtml ?? StringLib.PlainTextToHtml(oMailMessage.Body);
        // Required columns are skipped and incoming-message rules are applied; the initial act
        // sends no email.
        var newTicketSettings = new NewTicketModel
        {
            Ticket = ticket,
            LoadRequesterData = true,
            Description = PrepareMessageModelForApi(description, oMailMessage.Attachments),
            InitialActModel = new InitialActSettings
            {
                ActKind = ActKindEnum.StartMail,
                StartingMailAct = true,
                SendEmail = false,
                ActCreated = dMail,
                ActTo = StringLib.Trunc(MessageHelper.GetAddressList(oMailMessage.To), 3999),
                ActCc = StringLib.Trunc(MessageHelper.GetAddressList(oMailMessage.CC), 3999),
                MessageId = oMailMessage.Headers["Message-ID"].TruncateString254(),
                ActAutoSubmitted = (oMailMessage.Headers["Auto-Submitted"] ?? oMailMessage.Headers["X-Mimerex-Auto-Submitted"]).TruncateString254(),
                ActSpamLevel = oMailMessage.Headers["X-Spam-Level"].TruncateString254(),
                ActSpamStatus = oMailMessage.Headers["X-Spam-Status"].TruncateString254(),
                ActCreatedByMachine = Environment.MachineName,
                ActCreatedByProcessId = Environment.ProcessId,
                RemoveServiceMail = false,
                SenderEmail = ticket.sHdTicketUserEmail
            },
            IgnoreRequiredColumns = true,
            ProcessIncommmingMessageRules = true,
            IncommingMessageSender = oMailMessage.FromName + " " + oMailMessage.FromEmail
        };

        try
        {
            logger.LogInformation("Creating new ticket.");
            var ticket2 = createTicketService.Create(newTicketSettings);
            logger.LogInformation("New ticket created: {TicketId}", ticket2.iHdTicketId);
            return ticket2;
        }
        catch (SlaAccessException)
        {
            // The section is read back for its name and id for the log entry and the rejection
            // notice.
            var sectionById = sectionService.GetById(newTicketSettings?.Ticket?.liHdTicketHdSectionId ?? sectionId);
            var fromName = oMailMessage.FromName + " " + oMailMessage.FromEmail;

            tenantDiagnosticsLogService.GetDiagnosticsLogger().Info(
                $"An email from the sender {fromName.Trim()} was rejected because of missing SLA on the service {sectionById.sHdSection}.");

            // The rejection notice is not sent to section mailboxes or daemon addresses.
            if (!sectionService.IsSectionEmail(oMailMessage.FromEmail) && !IsDaemonAddress(oMailMessage.FromEmail))
            {
                notificationService.NotifyUserOnMessageRejected(sectionById.iHdSectionId, oMailMessage.FromName, oMailMessage.FromEmail,
                    oMailMessage.To.ToString(), oMailMessage.Headers["Date"], oMailMessage.Headers["Message-ID"],
                    oMailMessage.Subject, oMailMessage.Body, oMailMessage.BodyHtml, oMailMessage.Attachments);
            }
        }

        return null;
    }

    private bool IsDaemonAddress(string address)
    {
        if (address == null)
            return false;

        var addresses = propertyService.MailerDaemons.Split(';');
        foreach (var item in addresses)
        {
            if (item.Contains('@'))
            {
                if (address.ToUpper().Equals(item.ToUpper()))
                    return true;
            }
            else
            {
                if (address.ToUpper().StartsWith(item.ToUpper() + "@"))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns int.MinValue if oMailMessage is a non-deliverable email, otherwise sendNewMessageNotification.
    /// </summary>
    private int CheckNonDeliverableMessage(MyMailMessageModel oMailMessage, int sendNewMessageNotification)
    {
        // A missing Content-Type is treated as empty, so only the daemon check can match.
        var tmp = oMailMessage.Headers["Content-Type"] ?? string.Empty;

        // Whitespace is removed and case lowered so "Multipart/Report; Report-Type =
        // Delivery-Status" still contains the searched text.
        tmp = tmp.ReplaceWhitespaces().ToLower();

        if (tmp.Contains("report-type=delivery-status") || IsDaemonAddress(oMailMessage.FromEmail))
        {
            return int.MinValue;
        }

        return sendNewMessageNotification;
    }

    /// <summary>
    /// Returns the id of the earlier act this mail replies to, when reply notifications should go
    /// to its author; otherwise null.
    /// </summary>
    private async Task<int?> NotifyIfIsReplyToMessageFromSD(MyMailMessageModel oMailMessage, tHdTicket ticket, int fromPersonId, CancellationToken cancellationToken)
    {
        var inReplyTo = oMailMessage.Headers["In-Reply-To"];
        // Without an In-Reply-To header the mail is not treated as a reply.
        if (string.IsNullOrEmpty(inReplyTo)) return null;

        // Looks up the original act by the In-Reply-To value on this ticket, also passing the To
        // and CC lists and the sender.
        var originalMessageAct = await receivedMessageRepository.GetOriginalMessageActForInReplyTo(ticket.iHdTicketId, inReplyTo, MessageHelper.GetAddressList(oMailMessage.To), MessageHelper.GetAddressList(oMailMessage.CC), fromPersonId, cancellationToken);
        if (originalMessageAct == null || originalMessageAct.liActFromPersonId == null) return null;

        // An approval authority is excluded even if it also holds one of the roles below; any
        // other author qualifies with owner, solver, section solver team or approval-authority
        // roles, section roles included.
        bool isApprovalAuthority = personRightsService.IsTicketApprovalAuthority(originalMessageAct.liActFromPersonId.Value, ticket.iHdTicketId);
        if (!isApprovalAuthority &&
            personRightsService.HaveTicketRole(originalMessageAct.liActFromPersonId.Value, originalMessageAct.liActHdTicketId, null, TicketRoles.OwnerSolver | personRightsService.SectionSolverTeamRoles() | TicketRoles.Owner | TicketRoles.TicketApprovalAuthority, checkSectionRoles: true))
        {
            return originalMessageAct.iActId;
        }

        return null;
    }

    /// <summary>
    /// Sends the sender the reopen-rejected notice; openRejected 1 with a created ticket passes
    /// that ticket's tag as body text, otherwise no tag is passed.
    /// </summary>
    private void NotifyOnOpenRejected(int ticketId, int sectionId, MyMailMessageModel oMailMessage, int openRejected, tHdTicket newTicket)
    {
        string bodyText = null;
        if (openRejected == 1 && newTicket != null)
        {
            bodyText = newTicket.sHdTicketMessageTag;
        }

        // A missing Message-ID header is passed as an empty string, while the Date header is
        // passed as read.
        notificationService.NotifyUserOnOpenRejected(
            ticketId, sectionId,
            oMailMessage.FromName, oMailMessage.FromEmail, oMailMessage.To.ToString(), oMailMessage.CC.ToString(),
            oMailMessage.Headers["Date"], oMailMessage.Headers["Message-ID"] ?? "", oMailMessage.Subject,
            oMailMessage.Body, bodyText);
    }

    #endregion
}
