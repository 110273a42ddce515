/*
 * Takes in an e-mail received by a service section and either adds it as an act to the ticket
 * whose message tag appears in the subject or creates a new ticket from it. ProcessReceivedAsync
 * is the entry point. It resolves the sender, falling back to the guest person, and finds the
 * tagged ticket. It then lets custom apps see and possibly consume the message and checks for an
 * approve/reject subject before branching to ExistingTicketAsync or NewTicket. Both branches build
 * the body through PrepareMessageModelForApi and copy the same mail headers into act settings.
 * Work runs in one database scope whose transaction is committed before custom apps run and
 * reopened afterwards, so they can read the data saved so far.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.Context.DB;
using Microsoft.Extensions.Logging;
using Api = Mimerex.API;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.Global.Performance.Models;
using Mimerex.Hd;
using Mimerex.Context;
using Mimerex.Service.Infrastructure.Adapters;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Utils;
using IPersonService = Mimerex.Service.Services.Interfaces.IPersonService;
using ISectionService = Mimerex.API.SD.Service.Interfaces.ISectionService;
using ITicketService = Mimerex.API.SD.Service.Interfaces.ITicketService;
using IApprovalService = Mimerex.API.SD.Service.Interfaces.IApprovalService;
using Attachment = System.Net.Mail.Attachment;

namespace Mimerex.Service.Services
{
    /// <summary>
    /// Service that turns a received mail model into service-desk data: acts, tickets, approval
    /// decisions, solver changes, notifications, performance records and remembered e-mail usage.
    /// </summary>
    public class MessageService : ServiceBase, IMessageService
    {
        private readonly IDbContext dbContext;
        private readonly ICustomAppsService customAppsService;
        private readonly IPersonService personService;
        private readonly IPropertyService propertyService;
        private readonly ITicketRepository ticketRepository;
        private readonly IActRepository actRepository;
        private readonly IDateTimeProvider dateTimeProvider;
        private readonly ITicketService ticketService;
        private readonly IApprovalService approvalService;
        private readonly IReceivedMessageRepository receivedMessageRepository;
        private readonly IPersonRightsService personRightsService;
        private readonly ILocalizationService localizationService;
        private readonly ISectionService sectionService;
        private readonly IActService actService;
        private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
        private readonly IPerformanceService performanceService;
        private readonly ITicketRelationService ticketRelationService;
        private readonly IChangeSolverService changeSolverService;
        private readonly ICreateTicketService createTicketService;
        private readonly INotificationService notificationService;
        private readonly IMailMessageService mailMessageService;

        /// <summary>
        /// Stores each injected dependency unchanged; none is checked here, so a null dependency
        /// surfaces only when the member that uses it runs.
        /// </summary>
        public MessageService(ILogger<MessageService> logger, IDbContext dbContext,
            ICustomAppsService customAppsService, IPersonService personService,
            IPropertyService propertyService, ITicketRepository ticketRepository,
            IActRepository actRepository,
            IDateTimeProvider dateTimeProvider, ITicketService ticketService,
            IApprovalService approvalService, IReceivedMessageRepository receivedMessageRepository,
            IPersonRightsService personRightsService, ILocalizationService localizationService,
            ISectionService sectionService, IActService actService, ITenantDiagnosticsLogService tenantDiagnosticsLogService,
            IPerformanceService performanceService, ITicketRelationService ticketRelationService,
            IChangeSolverService changeSolverService, ICreateTicketService createTicketService, INotificationService notificationService,
            IMailMessageService mailMessageService) : base(logger)
        {
            this.dbContext = dbContext;
            this.customAppsService = customAppsService;
            this.personService = personService;
            this.propertyService = propertyService;
            this.ticketRepository = ticketRepository;
            this.actRepository = actRepository;
            this.dateTimeProvider = dateTimeProvider;
            this.ticketService = ticketService;
            this.approvalService = approvalService;
            this.receivedMessageRepository = receivedMessageRepository;
            this.personRightsService = personRightsService;
            this.localizationService = localizationService;
            this.sectionService = sectionService;
            this.actService = actService;
            this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
            this.performanceService = performanceService;
            this.ticketRelationService = ticketRelationService;
            this.changeSolverService = changeSolverService;
            this.createTicketService = createTicketService;
            this.notificationService = notificationService;
            this.mailMessageService = mailMessageService;
        }

        /// <summary>
        /// Handles one received mail for the section that received it. Throws ArgumentNullException
        /// for a null message, and wraps any later failure in an exception that carries sender,
        /// recipients and subject in its Data.
        /// </summary>
        public async Task ProcessReceivedAsync(MyMailMessageModel oMailMessage, tHdSection section, CancellationToken cancellationToken)
        {
            logger.LogTrace("");

            if (oMailMessage is null)
            {
                throw new ArgumentNullException(nameof(oMailMessage));
            }

            logger.LogInformation("Processing message: {Subject}", oMailMessage.Subject);

            // Runs before any body conversion, because PrepareMessageModelForApi expects the
            // mention-converted HTML; plain-text mails have no BodyHtml and skip it.
            if (!string.IsNullOrEmpty(oMailMessage.BodyHtml))
            {
                oMailMessage.BodyHtml = OutlookMentionConverter.ConvertOutlookMentions(oMailMessage.BodyHtml);
            }

            // Defaults to the current UTC time. A Date header replaces it after DateTime.Parse and
            // ToUniversalTime, so a header carrying an offset ends up in UTC. A missing or
            // unparsable header keeps the receive time because the exception is swallowed.
            DateTime dMail = dateTimeProvider.UtcNow;
            try
            {
                var sMailDate = oMailMessage.Headers["Date"]?.Trim();
                if (sMailDate != null)
                {
                    dMail = DateTime.Parse(sMailDate).ToUniversalTime();
                }
            }
            catch { }

            // save the received message for the custom apps
            var messageId = 0;
            // messageId stays 0 when custom apps are disabled or there is no original message
            // object, and 0 later skips OnMessageReceived while still reaching the delete call in
            // finally.
            if (customAppsService.AreEnabled())
            {
                if (oMailMessage.OriginalRebexMessage is not null)
                {
                    messageId = await customAppsService.SaveReceivedMessageAsync(oMailMessage.OriginalRebexMessage);
                }
            }

            using IConnectionScope scope = dbContext.GetScope();
            try
            {
                // The first transaction covers only the sender and ticket lookups, which must be
                // visible before custom apps are triggered.
                scope.BeginTransaction(null, false);

                // locate person
                var person = await personService.GetByEmailAsync(oMailMessage.FromEmail, cancellationToken);

                // unknown sender - the guest is used as message creator
                person ??= personService.GetGuest();
                // Returns null when the subject holds no known tag, which routes the mail to the
                // new-ticket path.
                var ticket = ticketService.GetByMessageTagInText(oMailMessage.Subject);

                // the ticket was removed - strip its tag and handle the message as a new one
                if (ticket?.dHdTicketRemoved != null)
                {
                    // Both the trailing and the leading tag are removed so the new ticket does not
                    // carry the tag of the removed one; clearing ticket then forces the new-ticket
                    // branch.
                    oMailMessage.Subject = MessageHelper.RemoveTicketMessageTagAtTheEnd(oMailMessage.Subject, ticket.sHdTicketMessageTag);
                    oMailMessage.Subject = MessageHelper.RemoveTicketMessageTagAtStart(oMailMessage.Subject, ticket.sHdTicketMessageTag);
                    ticket = null;
                }

                // if the email should be processed (false when fully processed by custom app)
                var shouldBeProcessed = true;
                // Starts as the receiving section; it is only replaced when the tagged ticket
                // belongs to a different section.
                var actualReceivedSection = section;

                // is message for group ticket? correct the real section in which the ticket is exists
                if (ticket is not null && ticket.liHdTicketHdSectionId != section.iHdSectionId)
                {
                    // actualReceivedSection feeds custom apps and ExistingTicketAsync. The
                    // new-ticket path and the e-mail usage filter still use the receiving section.
                    actualReceivedSection = sectionService.GetById(ticket.liHdTicketHdSectionId);
                }

                // commit so the custom apps can use the data
                scope.CommitTransaction();

                // trigger custom app if any & possibly cancel ticket processing
                if (messageId > 0 && customAppsService.AreEnabled())
                {
                    // A false result means the custom app fully handled the message, and every
                    // later step inside the shouldBeProcessed checks is skipped; 0 is passed when
                    // there is no ticket.
                    shouldBeProcessed = customAppsService.OnMessageReceived(person.iPersonId, messageId, actualReceivedSection.iHdSectionId, ticket?.iHdTicketId ?? 0);
                }

                // Reopened because the first transaction was committed for the custom apps;
                // everything below runs in this second transaction.
                scope.BeginTransaction(null, false);

                // ProcessApprovalMail returns false only when it applied an approval or rejection,
                // so a handled approval mail is neither added as an act nor turned into a ticket.
                if (shouldBeProcessed)
                {
                    // Is approval response?
                    shouldBeProcessed = ProcessApprovalMail(oMailMessage, ticket, person);
                }

                if (shouldBeProcessed)
                {
                    // operationStart is taken before either branch and the stopwatch times only
                    // the branch call, and both are written into the performance record.
                    Stopwatch stopWatch = new Stopwatch();
                    DateTime operationStart = DateTime.UtcNow;

                    // process by if the message belongs to some request
                    if (ticket is not null)
                    {
                        stopWatch.Restart();
                        // existing ticket
                        await ExistingTicketAsync(ticket, actualReceivedSection, person, dMail, oMailMessage, cancellationToken);
                        stopWatch.Stop();

                        performanceService.CreateAndAddPerfRecord(AppOperation.OperationType.AS_LoadMailToExistingTicket, new[] { new AppOperationData("TicketId", ticket.iHdTicketId), new AppOperationData("MessageId", messageId) },
                            operationStart: operationStart, serverDuration: stopWatch);
                    }
                    else
                    {
                        stopWatch.Restart();
                        // new ticket
                        ticket = NewTicket(section.iHdSectionId, person, dMail, oMailMessage);
                        stopWatch.Stop();

                        performanceService.CreateAndAddPerfRecord(AppOperation.OperationType.AS_NewTicketFromMail, new[] { new AppOperationData("TicketId", ticket == null ? 0 : ticket.iHdTicketId), new AppOperationData("MessageId", messageId) },
                            operationStart: operationStart, serverDuration: stopWatch);
                    }

                    // remember the e-mail addresses used by known users
                    if (!person.bPersonGuest)
                    {
                        IEnumerable<MailAddress> recipients = oMailMessage.To.Concat(oMailMessage.CC);
                        foreach (MailAddress to in recipients.Distinct())
                        {
                            if (!string.Equals(to.Address, section.sHdSectionEmail))
                            {
                                personService.InsertToEmailUsage(person.iPersonId, to.Address);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when a custom app consumed the message or ProcessApprovalMail
                    // handled it.
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Info("Message {Subject} was skipped because it was fully processed by OnMessageReceived custom action or it was an approval mail.", oMailMessage.Subject);
                }

                // Commits the second transaction; on an exception this is skipped and the scope is
                // disposed by the using declaration.
                scope.CommitTransaction();
            }
            catch (Exception e)
            {
                // Pass information about mail
                var e2 = new Exception("Error while processing mail.", e);
                e2.Data.Add("From", oMailMessage.FromName + " " + oMailMessage.FromEmail);
                StringBuilder builder = new StringBuilder();
                LogHelper.ExpandObject(builder, oMailMessage.To);
                if (builder.Length > 0)
                {
                    e2.Data.Add("To", builder.ToString());
                }
                e2.Data.Add("Subject", oMailMessage.Subject);

                throw e2;
            }
            finally
            {
                // custom app receiving
                await customAppsService.DeleteReceivedMessageAsync(messageId, cancellationToken);
            }
        }

        /// <summary>
        /// Returns true when normal processing should continue and false when the mail was consumed
        /// as an approval response. Mails without a ticket always continue.
        /// </summary>
        private bool ProcessApprovalMail(MyMailMessageModel mailMessage, tHdTicket? ticket, tPerson person)
        {
            if (ticket is null)
            {
                return true;
            }

            // Matches subjects ending with "#approve:" or "#reject:" followed by digits. For
            // example, "Re: Order #reject:42" gives group 1 "reject" and group 2 "42".
            const string patern = @".*#(approve|reject):(\d*)$";

            Match match = Regex.Match(mailMessage.Subject, patern);
            if (!match.Success || match.Groups.Count != 3)
            {
                return true;
            }

            // The comparison is case-sensitive; any matched verb other than "approve" is handled
            // as a rejection.
            var isApprovalResponse = match.Groups[1].Value.Equals("approve");
            var approvalItemId = int.Parse(match.Groups[2].Value);

            IEnumerable<tHdTicketApprovalItem> currentApprovalItems = approvalService.GetCurrentApprovalItems(ticket.iHdTicketId);
            // Falls back to normal processing unless the item id is among the ticket's current
            // approval items, the ticket has an approval, and the sender is an approval authority
            // for it.
            if (!currentApprovalItems.Any(i => i.iHdTicketApprovalItemId == approvalItemId)
                || ticket.ApprovalId is null
                || !personRightsService.IsTicketApprovalAuthority(person.iPersonId, ticket.iHdTicketId))
            {
                return true;
            }

            // The HTML body is preferred; plain-text mails are converted to HTML first.
            var messageModel = PrepareMessageModelForApi(mailMessage.BodyHtml ?? StringLib.PlainTextToHtml(mailMessage.Body), mailMessage.Attachments);

            if (isApprovalResponse)
            {
                approvalService.Approve(ticket.iHdTicketId, messageModel, person.iPersonId, null, false, true, false);
            }
            else
            {
                approvalService.Reject(ticket.iHdTicketId, messageModel, person.iPersonId, true);
            }

            return false;
        }

        /// <summary>
        /// Wraps each mail attachment in an adapter and rewrites inline image references. For an
        /// attachment with ContentId "logo", every "cid:logo" in the HTML becomes "[$cid:" plus the
        /// adapter's UniqueName plus "$]". A null message stays null while the attachments are
        /// still collected.
        /// </summary>
        private static HtmlTextModel PrepareMessageModelForApi(string? message, AttachmentCollection attachments)
        {
            // prepare formated email body
            // precondition: converted OutlookMentions - for generated text from body
            var apiAttachments = new List<IAttachment>();
            foreach (Attachment att in attachments)
            {
                var attachment = new ApiMailAttachmentAdapter(att);
                apiAttachments.Add(attachment);

                // should be only in body html
                if (message != null && att.ContentId != null)
                {
                    message = message.Replace("cid:" + att.ContentId, "[$cid:" + attachment.UniqueName + "$]");
                }
            }

            return new HtmlTextModel(message, apiAttachments);
        }

        /// <summary>
        /// Append/import message in existing ticket
        /// </summary>
        private async Task ExistingTicketAsync(tHdTicket ticket, tHdSection section, tPerson fromPerson, DateTime dMail, MyMailMessageModel oMailMessage, CancellationToken cancellationToken)
        {
            // 0 is the default notification type; -1 means no section is set for a new bound
            // ticket.
            var sendNewMessageNotificationType = 0;
            var createNewBoundTicketIntoService = -1;

            logger.LogInformation("Message will be attached to the existing ticket: {TicketId}", ticket.iHdTicketId);

            //Not all users can reopen
            int senderCanReopen = await ticketRepository.CanUserReopenTicketAsync(ticket.iHdTicketId, fromPerson.iPersonId, oMailMessage.FromEmail, cancellationToken);
            if (senderCanReopen < 1)
            {
                sendNewMessageNotificationType = senderCanReopen;
                // When following requests are enabled, the target is the configured section or, if
                // none is set, the ticket's section. For example, enabled with no target and
                // section 5 gives 5; disabled gives -1.
                createNewBoundTicketIntoService = section.CreateNewFollowingRequest ?
                    (section.CreateNewFollowingRequestToSection ?? section.iHdSectionId) : -1;
            }
            // A bounce or daemon sender overrides whatever was set above with int.MinValue.
            sendNewMessageNotificationType = CheckNonDeliverableMessage(oMailMessage, sendNewMessageNotificationType);

            // Add new acts
            int actId = await CreateActFromEmailAsync(oMailMessage, ticket, fromPerson, dMail, section.DefaultLanguageId, sendNewMessageNotificationType, cancellationToken);

            // Follow-ups run for normal mails, and also for auto-replies when auto-submitted
            // detection is turned off.
            if (!mailMessageService.IsAutoReply(oMailMessage) || !propertyService.AutoSubmittedEmails_Detect)
            {
                PassOnReceivedMail(ticket, fromPerson);
                if (oMailMessage.FromEmail != null)
                {
                    // Waiting-for-email state is updated only when the sender address is known;
                    // the act's waiting-for-user flag is cleared together with it.
                    await ticketRepository.UpdateWaitingForEmailAsync(ticket.iHdTicketId, oMailMessage.FromEmail, cancellationToken);
                    await actRepository.ClearWaitingForUserAsync(actId, cancellationToken);
                }

                // Only a result of exactly 0 leads here; in this case the mail is already stored
                // on the old ticket.
                if (senderCanReopen == 0)
                {
                    //Not user does not have the right to reopen ticket. New ticket suppose to be created
                    tHdTicket? newTicket = null;
                    int isRejected;
                    // A bound ticket is created only when a target section is configured and the
                    // sender is a principal solver member of that section.
                    if (createNewBoundTicketIntoService != -1 &&
                        personRightsService.IsSectionRoleMember(fromPerson.iPersonId, createNewBoundTicketIntoService, SectionRoles.PrincipalSolver))
                    {
                        newTicket = NewTicket(createNewBoundTicketIntoService, fromPerson, dMail, oMailMessage, ticket);
                        if (newTicket is not null)
                        {
                            // Links the old and new tickets with relation kind 3, recorded as done
                            // by the system person, and adds an act announcing the new ticket's
                            // tag.
                            ticketRelationService.Create(ticket.iHdTicketId, newTicket.iHdTicketId, 3, personService.GetSystem().iPersonId);
                            actService.CreateActAboutNewBoundTicket(ticket.iHdTicketId, newTicket.sHdTicketMessageTag);
                            isRejected = 1;//New ticket created
                        }
                        else
                        {
                            isRejected = 2;
                        }
                    }
                    else
                    {
                        isRejected = 2;
                    }
                    // isRejected is 1 when a new ticket was created and 2 otherwise; both values
                    // lead to a notification, and only 1 passes the new ticket.
                    if (isRejected > 0)
                    {
                        NotifyOnOpenRejected(ticket.iHdTicketId, section.iHdSectionId, oMailMessage, isRejected, newTicket);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the mail as an EmailSent act on the ticket and returns the new act's id.
        /// </summary>
        private async Task<int> CreateActFromEmailAsync(MyMailMessageModel oMailMessage, tHdTicket ticket, tPerson fromPerson, DateTime dMail, int? sectionDefaultLanguage, int sendNewMessageNotificationType, CancellationToken cancellationToken)
        {
            // prepare formated email body
            var messageModel = PrepareMessageModelForApi(oMailMessage.BodyHtml ?? StringLib.PlainTextToHtml(oMailMessage.Body), oMailMessage.Attachments);

            // update guest name if somebody is posting as a guest but has different adresses
            if (fromPerson.bPersonGuest)
            {
                if (!string.IsNullOrEmpty(oMailMessage.FromName) || !string.IsNullOrEmpty(oMailMessage.FromEmail))
                {
                    fromPerson.sPerson = MessageHelper.TruncateString254(oMailMessage.FromName);
                    fromPerson.sPersonEmail = MessageHelper.TruncateString254(oMailMessage.FromEmail);//Save alternative address
                }
            }

            // get subject
            string subject = oMailMessage.Subject;
            // An empty subject is replaced by the localized shared "empty subject" text. The
            // culture is the section's default language or the database locale, applied to the
            // thread only inside the using block.
            if (String.IsNullOrEmpty(subject))
            {
                int language = sectionDefaultLanguage ?? await localizationService.GetDbLocaleIdAsync(cancellationToken);

                using (LanguageUtil.ChangeThreadLanguageTemporarily(CultureInfo.GetCultureInfo(language)))
                {
                    subject = Hd.Db.GetSharedResourceString(Hd.Db.SharedResourceString.emptySubject);
                }
            }
            // Subjects longer than 1023 characters are cut to 1023.
            subject = subject.Trunc(1023);

            // Empty address lists become null in the settings below rather than empty strings.
            string toAddress = (MessageHelper.GetAddressList(oMailMessage.To)).Trunc(3999); //...Trunc(3999), for nvarchar(4000)
            string ccAddress = (MessageHelper.GetAddressList(oMailMessage.CC)).Trunc(3999);

            // Auto-Submitted falls back to the custom auto-submitted header. Header values are cut
            // to 254 characters. The reply-notification act id is awaited inside the initializer.
            ActCreateSettings actCreateSettings = new ActCreateSettings
            {
                ActCreated = dMail,
                ActMark = null,
                MessageId = MessageHelper.TruncateString254(oMailMessage.Headers["Message-ID"]),
                ActTo = string.IsNullOrEmpty(toAddress) ? null : toAddress,
                ActCc = string.IsNullOrEmpty(ccAddress) ? null : ccAddress,
                ActAutoSubmitted = MessageHelper.TruncateString254(oMailMessage.Headers["Auto-Submitted"] ?? oMailMessage.Headers["X-Mimerex-Auto-Submitted"]),
                ActSpamLevel = MessageHelper.TruncateString254(oMailMessage.Headers["X-Spam-Level"]),
                ActSpamStatus = MessageHelper.TruncateString254(oMailMessage.Headers["X-Spam-Status"]),
                ActCreatedByMachine = Environment.MachineName,
                ActCreatedByProcessId = Environment.ProcessId,
                IgnoreRights = true,
                RemoveServiceMail = false,
                SenderEmail = MessageHelper.TruncateString254(oMailMessage.FromEmail),
                SendNotifyOnMessageSent = true,
                SendNewMessageNotificationType = sendNewMessageNotificationType,
                SendNotifyOnReplyReceivedToActId = await NotifyIfIsReplyToMessageFromSD(oMailMessage, ticket, fromPerson.iPersonId, cancellationToken)
            };

            // int.MinValue is the marker set by CheckNonDeliverableMessage for bounces and daemon
            // senders.
            if (sendNewMessageNotificationType == int.MinValue)   //don't send notification to rejected message about invalid email address
            {
                actCreateSettings.SendNotifyOnMessageSent = false;
            }

            // Save new Mail in Service Desk
            tAct newAct = actService.Create(ticket.iHdTicketId, subject, message: messageModel, fromPerson: fromPerson, toPerson: null,
                actKind: tActKind.ActKind.EmailSent, settings: actCreateSettings);

            return newAct.iActId;
        }

        /// <summary>
        /// When the PassRequestOnReceivedMail property is on and the ticket has no solver, a sender
        /// who is an agent or solver for the ticket's section becomes its solver.
        /// </summary>
        private void PassOnReceivedMail(tHdTicket ticket, tPerson fromPerson)
        {
            if (!propertyService.PassRequestOnReceivedMail)
            {
                return;
            }

            var isAgentOrSolver = personRightsService.IsSectionRoleMemberForTicket(fromPerson.iPersonId, ticket.iHdTicketId, SectionRoles.Agent | SectionRoles.Solver);
            if (isAgentOrSolver && ticket.liHdTicketSolverPersonId is null)
            {
                changeSolverService.Change(ticket.iHdTicketId, fromPerson.iPersonId, -1);
            }
        }

        // Create new ticket
        private tHdTicket? NewTicket(int sectionId, tPerson fromPerson, DateTime dMail, MyMailMessageModel oMailMessage, tHdTicket? boundTicket = null)
        {
            if (IsDaemonAddress(oMailMessage.FromEmail))
            {
                oMailMessage.FromEmail = "";
            }

            return CreateTicketFromEmail(sectionId, fromPerson, dMail, oMailMessage, boundTicket);
        }

        /// <summary>
        /// Create new ticket from email
        /// </summary>
        private tHdTicket? CreateTicketFromEmail(int sectionId, tPerson fromPerson, DateTime dMail, MyMailMessageModel oMailMessage, tHdTicket? boundTicket = null)
        {
            string sSubject = oMailMessage.Subject;
            // For a bound ticket, the old tag is removed from the subject, first in parentheses
            // and then bare. For example, "Re: Printer (T-7)" with tag "T-7" becomes "Re: Printer
            // ".
            if (boundTicket is not null)
            {
                string sMessageTagWithRndNumber = "(" + boundTicket.sHdTicketMessageTag + ")";
                if (sSubject.Contains(sMessageTagWithRndNumber))
                {
                    sSubject = sSubject.Replace(sMessageTagWithRndNumber, "");
                }

                if (sSubject.Contains(boundTicket.sHdTicketMessageTag))
                {
                    sSubject = sSubject.Replace(boundTicket.sHdTicketMessageTag, "");
                }
            }

            // dHdTicket keeps the mail's own date while dHdTicketReceived records the processing
            // time, so the two differ when the Date header was parsed.
            var ticket = new tHdTicket
            {
                liHdTicketUserPersonId = fromPerson.iPersonId,
                dHdTicket = dMail,//Creation of ticket is the time when we received the email
                dHdTicketReceived = DateTime.UtcNow,//This is actual time when ticket was received
                sHdTicket = sSubject.TrimLeft_Re_Fw().Trunc(1023),
                liHdTicketHdSectionId = sectionId
            };

            // A guest posting a follow-up inherits every requester contact field of the bound
            // ticket, because the guest person has no contact data of its own.
            if (fromPerson.bPersonGuest && boundTicket is not null)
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
                // Only guests take the requester name from the mail. The sender address is copied
                // for everyone, and when it equals the person's Email2 the primary address is
                // stored as the second e-mail.
                if (fromPerson.bPersonGuest)
                {
                    ticket.sHdTicketUser = MessageHelper.TruncateString254(oMailMessage.FromName);
                }
                ticket.sHdTicketUserEmail = MessageHelper.TruncateString254(oMailMessage.FromEmail);

                tPerson person = personService.GetById(fromPerson.iPersonId);
                if (ticket.sHdTicketUserEmail == person.Email2)
                {
                    ticket.UserEmail2 = MessageHelper.TruncateString254(person.sPersonEmail);
                }
            }

            // prepare formated email body
            var messageHtml = oMailMessage.BodyHtml ?? StringLib.PlainTextToHtml(oMailMessage.Body);
            // Despite its name this holds the whole HTML description model, body plus attachments,
            // passed as Description.
            var api_attachments = PrepareMessageModelForApi(messageHtml, oMailMessage.Attachments);

            // LoadRequesterData fills requester details from the person. The initial act records
            // the mail without sending one. Incoming-message rules run with the sender name and
            // address as the sender text.
            var newTicketModel = new Api.SD.Model.NewTicketModel
            {
                Ticket = ticket,
                LoadRequesterData = true,
                Description = api_attachments,
                InitialActModel = new Api.SD.Model.InitialActSettings
                {
                    ActKind = tActKind.ActKind.EmailSent,
                    StartingMailAct = true,
                    SendEmail = false,
                    ActCreated = dMail,
                    ActTo = MessageHelper.GetAddressList(oMailMessage.To).Trunc(3999), //...Trunc(3999), for nvarchar(4000)
                    ActCc = MessageHelper.GetAddressList(oMailMessage.CC).Trunc(3999),
                    MessageId = MessageHelper.TruncateString254(oMailMessage.Headers["Message-ID"]),
                    ActAutoSubmitted = MessageHelper.TruncateString254(oMailMessage.Headers["Auto-Submitted"] ?? oMailMessage.Headers["X-Mimerex-Auto-Submitted"]),
                    ActSpamLevel = MessageHelper.TruncateString254(oMailMessage.Headers["X-Spam-Level"]),
                    ActSpamStatus = MessageHelper.TruncateString254(oMailMessage.Headers["X-Spam-Status"]),
                    ActCreatedByMachine = Environment.MachineName,
                    ActCreatedByProcessId = Environment.ProcessId,
                    RemoveServiceMail = false,
                    SenderEmail = ticket.sHdTicketUserEmail,
                },
                IgnoreRequiredColumns = true,
                ProcessIncommmingMessageRules = true,
                IncommingMessageSender = oMailMessage.FromName + " " + oMailMessage.FromEmail
            };

            try
            {
                logger.LogInformation("Creating new ticket.");
                tHdTicket newTicket = createTicketService.Create(newTicketModel);
                logger.LogInformation("New ticket created: {TicketId}", newTicket.iHdTicketId);

                return newTicket;
            }
            catch (Api.SD.Exceptions.SlaAccessException)
            {
                // Resolves the section for the log and notification from the ticket model, falling
                // back to the sectionId argument.
                var section = sectionService.GetById(newTicketModel?.Ticket?.liHdTicketHdSectionId ?? sectionId);
                var sender = oMailMessage.FromName + " " + oMailMessage.FromEmail;

                tenantDiagnosticsLogService.GetDiagnosticsLogger().Info($"An email from the sender {sender.Trim()} was rejected because of missing SLA on the service {section.sHdSection}.");

                // The rejection notice is not sent back to a section mailbox or a mailer daemon.
                if (!sectionService.IsSectionEmail(oMailMessage.FromEmail) && !IsDaemonAddress(oMailMessage.FromEmail))
                {
                    notificationService.NotifyUserOnMessageRejected(section.iHdSectionId, oMailMessage.FromName, oMailMessage.FromEmail,
                        oMailMessage.To.ToString(), oMailMessage.Headers["Date"], oMailMessage.Headers["Message-ID"], oMailMessage.Subject,
                        oMailMessage.Body, oMailMessage.BodyHtml, oMailMessage.Attachments);
                }
            }

            return null;
        }

        /// <summary>
        /// Checks whether the address belongs to a mailer daemon
        /// </summary>
        private bool IsDaemonAddress(string? address)
        {
            if (address is null)
            {
                return false;
            }

            foreach (string sMDaemon in propertyService.MailerDaemons.Split(';'))
            {
                if (sMDaemon.Contains('@'))
                {
                    if (address.ToUpper().Equals(sMDaemon.ToUpper()))
                    {
                        return true;
                    }
                }
                else if (address.ToUpper().StartsWith(sMDaemon.ToUpper() + "@"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns int.MinValue for delivery-status reports or daemon senders, otherwise the passed
        /// value. Content-Type is passed through ReplaceWhitespaces and lowercased before the
        /// substring test, and a missing header counts as empty.
        /// </summary>
        private int CheckNonDeliverableMessage(MyMailMessageModel oMailMessage, int sendNewMessageNotification)
        {
            string contentType = oMailMessage.Headers["Content-Type"] ?? string.Empty;
            contentType = StringLib.ReplaceWhitespaces(contentType).ToLower();

            if (contentType.Contains("report-type=delivery-status") || IsDaemonAddress(oMailMessage.FromEmail))
            {
                return int.MinValue;
            }

            return sendNewMessageNotification;
        }

        /// <summary>
        /// Returns the id of the act this mail replies to when that act's author holds a
        /// principal-solver, solver-team, administrator or ticket-admin role on the act's ticket
        /// and is not an approval authority; otherwise null. The id becomes
        /// SendNotifyOnReplyReceivedToActId.
        /// </summary>
        private async Task<int?> NotifyIfIsReplyToMessageFromSD(MyMailMessageModel oMailMessage, tHdTicket ticket, int fromPersonId, CancellationToken cancellationToken)
        {
            string? messageTag = oMailMessage.Headers["In-Reply-To"];
            if (string.IsNullOrEmpty(messageTag))
            {
                return null;
            }

            // The original act is looked up by the In-Reply-To value together with the To, CC and
            // sender, within the current ticket.
            tAct? originalMessage = await receivedMessageRepository.GetOriginalMessageActForInReplyTo(ticket.iHdTicketId, messageTag, MessageHelper.GetAddressList(oMailMessage.To), MessageHelper.GetAddressList(oMailMessage.CC), fromPersonId, cancellationToken);
            if (originalMessage is null || originalMessage.liActFromPersonId is null)
            {
                return null;
            }

            if (!personRightsService.IsTicketApprovalAuthority(originalMessage.liActFromPersonId.Value, ticket.iHdTicketId) &&
                personRightsService.HaveTicketRole(originalMessage.liActFromPersonId.Value, originalMessage.liActHdTicketId,
                    null, TicketRoles.PrincipalSolver | personRightsService.SectionSolverTeamRoles() | TicketRoles.Administrator | TicketRoles.TicketAdmin, true))
            {
                return originalMessage.iActId;
            }

            return null;
        }

        //Rejected messages
        private void NotifyOnOpenRejected(int ticketId, int sectionId, MyMailMessageModel oMailMessage, int openRejected, tHdTicket? newTicket)
        {
            string? subject = null;
            if (openRejected == 1 && newTicket is not null)
            {
                subject = newTicket.sHdTicketMessageTag;
            }

            // A missing Message-ID header is passed as an empty string, while a missing Date
            // header is passed as null.
            notificationService.NotifyUserOnOpenRejected(ticketId, sectionId, oMailMessage.FromName,
                oMailMessage.FromEmail, oMailMessage.To.ToString(), oMailMessage.CC.ToString(),
                oMailMessage.Headers["Date"], oMailMessage.Headers["Message-ID"] ?? "", oMailMessage.Subject,
                oMailMessage.Body, subject);
        }
    }
}
