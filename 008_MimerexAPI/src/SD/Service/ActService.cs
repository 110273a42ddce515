/*
 * Creates ticket acts (emails, notes and other kinds) and answers two queries: whether a person
 * may read an act, and the quoted text of an earlier message. The three Create overloads resolve
 * ids to entities and meet in the entity overload. That overload runs in one transaction: it
 * validates input, saves attachments, builds the act, runs email-specific processing, checks
 * rights and inserts the act. It then raises events, may reopen the ticket, queues the mail and
 * sends notifications before committing. For email acts, ProcessEmailAct resolves the recipients,
 * builds the outgoing message and sets the read and reopen flags. The instance flag ReopenTicket
 * carries the reopen decision from SetReopen back to Create.
 */
using Mimerex.API.AI.Service;
using static Mimerex.API.Common.Email;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Every public Create path ends in the entity overload, so all validation, rights checks and
    /// side effects live there.
    /// </summary>
    internal class ActService : ServiceBase, IActService
    {
        private readonly IDbContext dbContext;
        private readonly IWebServiceContext webServiceContext;
        private readonly IActRepository actRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly IPersonRepository personRepository;
        private readonly IDocumentRepository documentRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IAccountRepository accountRepository;
        private readonly IPersonRightsService personRightsService;
        private readonly ISectionRepository sectionRepository;
        private readonly IEmailServiceFactory emailServiceFactory;
        private readonly IStateChangeServiceFactory stateChangeServiceFactory;
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly IMailQueueService mailQueueService;
        private readonly IPropertyRepository propertyRepository;
        private readonly ITicketParticipantRepository ticketParticipantRepository;
        private readonly INotificationServiceFactory notificationServiceFactory;
        private readonly ISectionService sectionService;
        private readonly IPersonEventDisplayService personEventDisplayService;
        private readonly ITicketAIService ticketAIService;

        /// <summary>
        /// CreateMailMessage cuts longer subjects to this many characters. For example, a
        /// 200-character act subject becomes its first 150 characters in the outgoing mail, while
        /// the stored act keeps the full subject.
        /// </summary>
        private const int SubjectLenghtLimit = 150;

        /// <summary>
        /// Set to true only by SetReopen during ProcessEmailAct. Create reads it afterwards, may
        /// clear it for auto-replies, and acts on it. Create resets it at the start of every call,
        /// so a previous call's decision does not carry over.
        /// </summary>
        private bool ReopenTicket { get; set; }

        public ActService(IDbContext dbContext, IWebServiceContext webServiceContext, IActRepository actRepository, ITicketRepository ticketRepository,
            IPersonRepository personRepository, IDocumentRepository documentRepository, ICurrentPersonService currentPersonService, IAccountRepository accountRepository,
            IPersonRightsService personRightsService, ISectionRepository sectionRepository, IEmailServiceFactory emailServiceFactory,
            IStateChangeServiceFactory stateChangeServiceFactory, ITicketStateRepository ticketStateRepository, IMailQueueService mailQueueService,
            IPropertyRepository propertyRepository, ITicketParticipantRepository ticketParticipantRepository, INotificationServiceFactory notificationServiceFactory,
            ISectionService sectionService, IPersonEventDisplayService personEventDisplayService, ITicketAIService ticketAIService)
        {
            this.dbContext = dbContext;
            this.webServiceContext = webServiceContext;
            this.actRepository = actRepository;
            this.ticketRepository = ticketRepository;
            this.personRepository = personRepository;
            this.documentRepository = documentRepository;
            this.currentPersonService = currentPersonService;
            this.accountRepository = accountRepository;
            this.personRightsService = personRightsService;
            this.sectionRepository = sectionRepository;
            this.emailServiceFactory = emailServiceFactory;
            this.stateChangeServiceFactory = stateChangeServiceFactory;
            this.ticketStateRepository = ticketStateRepository;
            this.mailQueueService = mailQueueService;
            this.propertyRepository = propertyRepository;
            this.ticketParticipantRepository = ticketParticipantRepository;
            this.notificationServiceFactory = notificationServiceFactory;
            this.sectionService = sectionService;
            this.personEventDisplayService = personEventDisplayService;
            this.ticketAIService = ticketAIService;
        }

        /// <summary>
        /// Resolves the ids and delegates. A null toPersonId gives a null recipient, which is
        /// valid. If the ticket or sender lookup yields null, the entity overload throws
        /// ArgumentNullException.
        /// </summary>
        public tAct Create(int ticketId, string subject, HtmlTextModel message, int fromPersonId,
            int? toPersonId, tActKind.ActKind actKind, ActCreateSettings settings)
        {

            tPerson fromPerson = personRepository.GetById(fromPersonId);
            tPerson toPerson = toPersonId != null ? personRepository.GetById(toPersonId.Value) : null;
            tHdTicket ticket = ticketRepository.GetById(ticketId);

            return Create(ticket, subject, message, fromPerson, toPerson, actKind, settings);
        }

        /// <summary>
        /// Same as the id overload, but the caller supplies the person entities; only the ticket is
        /// looked up.
        /// </summary>
        public tAct Create(int ticketId, string subject, HtmlTextModel message, tPerson fromPerson, tPerson toPerson, tActKind.ActKind actKind,
            ActCreateSettings settings)
        {
            tHdTicket ticket = ticketRepository.GetById(ticketId);

            return Create(ticket, subject, message, fromPerson, toPerson, actKind,
            settings);
        }

        public tAct Create(tHdTicket ticket, string subject, HtmlTextModel message, tPerson fromPerson, tPerson toPerson, tActKind.ActKind actKind,
            ActCreateSettings settings)
        {
            // The transaction begins before the argument checks. Any exception thrown below leaves
            // the method without reaching CommitTransaction at the end.
            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                if (ticket == null)
                {
                    throw new ArgumentNullException(nameof(ticket));
                }

                // An empty subject is rejected just like a null one, and both raise
                // ArgumentNullException.
                if (string.IsNullOrEmpty(subject))
                {
                    throw new ArgumentNullException(nameof(subject));
                }

                if (message == null)
                {
                    throw new ArgumentNullException(nameof(message));
                }

                if (fromPerson == null)
                {
                    throw new ArgumentNullException(nameof(fromPerson));
                }

                Log.Trace($"{{IHdTicketId}} {{IPersonId}} {{Subject}}", ticket.iHdTicketId, fromPerson.iPersonId, subject);

                this.ReopenTicket = false;

                // Callers may pass null settings and get default behaviour.
                settings = settings ?? new ActCreateSettings();

                // Attachments are stored before the act exists. UpdateAttachmentsAfterActSave
                // links them to the act once it has been inserted.
                message.SaveAttachmentsToDB(dbContext, documentRepository);

                // Notes never keep a recipient, even when toPerson is given. ActMark is carried
                // over as a nullable byte, so an unset mark stays null.
                ActModel actModel = new ActModel()
                {
                    FromPerson = fromPerson,
                    ToPerson = actKind == tActKind.ActKind.Note ? null : toPerson,
                    ActKind = actKind,
                    Ticket = ticket,
                    Subject = subject,
                    Text = message,
                    Cost = settings.Cost,
                    ActOperation = settings.ActOperation,
                    Date = settings.ActCreated,
                    WaitingForUser = settings.WaitingForUser,
                    ActMarkId = settings.ActMark.HasValue ? (byte?)settings.ActMark.GetValueOrDefault() : null,
                    ActTo = settings.ActTo,
                    ActCc = settings.ActCc,
                    MessageId = settings.MessageId,
                    ActAutoSubmitted = settings.ActAutoSubmitted,
                    ActCreatedByMachine = settings.ActCreatedByMachine,
                    ActCreatedByProcessId = settings.ActCreatedByProcessId,
                    ActSpamLevel = settings.ActSpamLevel,
                    ActSpamStatus = settings.ActSpamStatus,
                    SenderEmail = settings.SenderEmail,
                    UserRead = settings.ShowToRequester
                };

                tAct act = ActUtils.CreateActFromModel(actModel, currentPersonService, personRepository, accountRepository);

                Rebex.Mail.MailMessage mailMessage = null;

                // A guest recipient without an explicit address falls back to the ticket's
                // requester email. This must happen before ProcessEmailAct, which builds the To
                // list from sActToEmail.
                if (actKind == tActKind.ActKind.Email)
                {
                    if (toPerson != null && toPerson.bPersonGuest && act.sActToEmail == null)
                    {
                        act.sActToEmail = ticket.sHdTicketUserEmail;
                    }

                    (act, mailMessage) = ProcessEmailAct(act, ticket, fromPerson, message, settings);
                }

                // The rights check uses the currently signed-in person, not fromPerson. Without a
                // current person, CanCreateAct returns false and the call fails unless
                // IgnoreRights is set.
                if (!settings.IgnoreRights)
                {
                    if (!CanCreateAct(currentPersonService.Get()?.iPersonId, ticket.iHdTicketId))
                    {
                        throw new MissingPermissionException(string.Format(Resources.Localization.AccessDeniedTextExtended, ticket.iHdTicketId));
                    }
                }

                // ProcessEmailAct has already built any mail body from ActHtml. Dropping the HTML
                // here affects only the stored act.
                if (settings.SaveOnlyPlainText)
                {
                    act.ActHtml = null;
                }

                act.ActHtml = act.ActHtml.StripJavaScript();

                actRepository.Insert(act);
                message.UpdateAttachmentsAfterActSave(act, dbContext, documentRepository);

                MarkAsReadForCreator(act);

                // State changes, ticket creation and tickets received by mail do not raise the
                // custom-app event or notify the AI service; every other act kind does.
                var actKindId = act.liActKindId;
                if (actKindId != (int)tActKind.ActKind.StateChange && actKindId != (int)tActKind.ActKind.TicketCreated && actKindId != (int)tActKind.ActKind.TicketReceivedByMail)
                {
                    if (settings.CallCustomApps)
                    {
                        webServiceContext.Events.AddActCreatedEvent(act);
                    }

                    ticketAIService.OnActChanged(act.iActId);
                }

                // When auto-submitted email detection is enabled, an auto-reply header, an
                // auto-reply subject or an Outlook reaction email cancels the reopen.
                if (this.ReopenTicket && this.propertyRepository.AutoSubmittedEmails_Detect.Value)
                {
                    IEmailService emailService = this.emailServiceFactory.Create();

                    if (emailService.IsAutoReplyHeader(settings.ActAutoSubmitted) ||
                        emailService.IsAutoReplySubject(subject) ||
                        emailService.IsOutlookReactionEmail(message.HtmlText))
                    {
                        this.ReopenTicket = false;
                    }
                }

                if (this.ReopenTicket)
                {
                    // Reopening moves the ticket to the system state whose behaviour is Reopen. If
                    // no such state exists, the ticket is left as it is.
                    int? reopenStateId = this.ticketStateRepository.GetSystemStateByBehaviorId(TicketStateBehavior.BehaviorId.Reopen)?.id;
                    if (reopenStateId != null)
                    {
                        var stateChangeService = this.stateChangeServiceFactory.Create();

                        // The message is passed to the state change. A guest sender is also named
                        // as the act author there; for other senders ActAuthor stays null.
                        ChangeTicketStateSettingsModel changeTicketStateSettings = new ChangeTicketStateSettingsModel()
                        {
                            Message = message,
                            ActAuthor = fromPerson.bPersonGuest ? fromPerson : null
                        };

                        stateChangeService.Change(ticket.iHdTicketId, reopenStateId.Value, fromPerson.iPersonId, changeTicketStateSettings);
                    }
                }

                // The mail is queued only when sending is requested, ProcessEmailAct built a
                // message and it has at least one To or CC address. The notifications below depend
                // only on their own settings.
                if (actKind == tActKind.ActKind.Email)
                {
                    if (settings.SendEmail && mailMessage != null)
                    {
                        if (mailMessage.To.Count > 0 || mailMessage.CC.Count > 0)
                        {
                            this.mailQueueService.Queue(mailMessage, MailQueuePriority.Standard);
                        }
                    }

                    INotificationService notificationService = this.notificationServiceFactory.Create();

                    if (settings.SendNotifyOnMessageSent)
                    {
                        notificationService.NotifyOnMessageSent(act.iActId, settings.SendNewMessageNotificationType);
                    }

                    if (settings.SendNotifyOnReplyReceivedToActId != null)
                    {
                        notificationService.NotifyOnReplyReceived(settings.SendNotifyOnReplyReceivedToActId.Value, act.iActId);
                    }
                }

                // Queueing, notifications and the state change all run before this commit, inside
                // the same scope.
                scope.CommitTransaction();

                return act;
            }
        }

        /// <summary>
        /// Adds a system-authored act of kind TicketCreated, without a transaction scope or rights
        /// check. The subject and text come from resources in the ticket section's language, and
        /// ticketMark fills the placeholder in the text template.
        /// </summary>
        public void CreateActAboutNewBoundTicket(int ticketId, string ticketMark)
        {
            CultureInfo cultureInfo = this.sectionService.GetTicketSectionLanguage(ticketId);

            var system = personRepository.GetSystem();

            var act = new tAct()
            {
                liActKindId = (int)tActKind.ActKind.TicketCreated,
                dAct = DateTime.UtcNow,
                sAct = Localization.ResourceManager.GetString("NewTicketCreated", cultureInfo),
                mActNotice = string.Format(Localization.ResourceManager.GetString("NewTicketCreatedText", cultureInfo), ticketMark),
                liActFromPersonId = system.iPersonId,
                liActHdTicketId = ticketId,
                sActFrom = system.sPerson,
                bNoCharge = false,
                dRecordCreated = DateTime.UtcNow
            };

            this.actRepository.Insert(act);
        }

        /// <summary>
        /// Works out the sender's roles on the ticket, decides the recipients, validates them,
        /// normalises the To and Cc fields on the act, and builds the mail message when one should
        /// be sent. Returns the act together with that message, which may be null.
        /// </summary>
        private (tAct act, Rebex.Mail.MailMessage mailMessage) ProcessEmailAct(tAct act, tHdTicket ticket, tPerson fromPerson, HtmlTextModel message, ActCreateSettings settings)
        {
            List<EmailModel> uniqueTo = null;
            List<EmailModel> uniqueCC = null;
            int removedSectionMailsCountTo = 0;
            int removedSectionMailsCountCc = 0;
            bool isBySolver = this.personRightsService.HaveTicketRole(personId: act.liActFromPersonId.Value, ticketId: act.liActHdTicketId, sectionId: null,
                roles: this.personRightsService.SectionSolverTeamRoles() | TicketRoles.TicketSolver | TicketRoles.TicketSolverGroupMember);
            bool isByRequester = this.personRightsService.HaveTicketRole(personId: act.liActFromPersonId.Value, ticketId: act.liActHdTicketId, sectionId: null,
                roles: TicketRoles.TicketRequesterOrRequesterManager | TicketRoles.TicketRequestParticipant | TicketRoles.TicketReaderDueToSectionSla |
                TicketRoles.TicketRequestParticipantManager | TicketRoles.TicketReaderDueToParentTicket);
            bool isBySectionFollower = this.personRightsService.HaveTicketRole(personId: act.liActFromPersonId.Value, ticketId: act.liActHdTicketId, sectionId: null,
                roles: TicketRoles.SectionReader | TicketRoles.TicketFollower);
            bool isBySystem = this.personRepository.IsSystem(fromPerson.iPersonId);
            bool isByRequestParticipant = this.personRightsService.HaveTicketRole(personId: act.liActFromPersonId.Value, ticketId: act.liActHdTicketId, sectionId: null,
                roles: TicketRoles.TicketRequestParticipant);

            // True for non-guests, and for guests whose email matches the ticket's requester
            // email. Combined with the role check, this decides whether the act may reopen the
            // ticket.
            var user_guestRequester = CheckGuestRequester(ticket, fromPerson);
            bool isByRequesterOrParticipant =
                user_guestRequester &&
                personRightsService.HaveTicketRole(
                    personId: act.liActFromPersonId.Value,
                    ticketId: act.liActHdTicketId,
                    sectionId: null,
                    roles: TicketRoles.TicketRequester | TicketRoles.TicketRequestParticipant);

            string sectionEmail = this.sectionRepository.GetByTicketId(act.liActHdTicketId).sHdSectionEmail;
            EmailModel defaultEmail = new EmailModel(sectionEmail);

            // When the ticket's own requester or a request participant writes, the act counts as
            // read by the user. If the act is also being sent, it no longer waits for the user.
            if (act.liActFromPersonId == ticket.liHdTicketUserPersonId || isByRequestParticipant)
            {
                if (settings.SendEmail)
                {
                    act.bWaitingForUser = false;
                }
                act.UserRead = true;
            }

            // A pure requester reply (not a solver or follower, not the starting mail) whose To is
            // empty or equals the section address goes to the section address alone. For example,
            // with sActTo empty, uniqueTo becomes the section email and uniqueCC stays null, so
            // sActCc is cleared below and no mail message is built.
            var useDefaultEmail = isByRequester && !isBySolver && !isBySectionFollower && !settings.StartingMailAct &&
                           settings.SendEmail && (string.IsNullOrEmpty(act.sActTo) || act.sActTo == sectionEmail);
            if (useDefaultEmail)
            {
                uniqueTo = new List<EmailModel> { defaultEmail };
                act.sActTo = defaultEmail.Address;
            }
            else
            {
                var emailService = this.emailServiceFactory.Create();

                // If a separate To address exists, it is combined with the display text into one
                // entry. Otherwise the raw sActTo string, which may hold several addresses, is
                // parsed as it is.
                string emailTo =
                    string.IsNullOrEmpty(act.sActToEmail)
                        ? act.sActTo ?? string.Empty
                        : new EmailModel(act.sActToEmail, act.sActTo).ToString();

                (uniqueTo, _, removedSectionMailsCountTo) = emailService.ParseMultiAndValidate(emailTo, settings.RemoveServiceMail);
                (uniqueCC, _, removedSectionMailsCountCc) = emailService.ParseMultiAndValidate(act.sActCc ?? string.Empty, settings.RemoveServiceMail);
            }

            // Validation runs before the recipient fields are rewritten, so a failure leaves them
            // as the caller gave them.
            ValidateEmailMessage(act, fromPerson.iPersonId, ticket.liHdTicketHdSectionId, settings.StartingMailAct, settings.IgnoreRights,
                uniqueTo, uniqueCC, removedSectionMailsCountTo, removedSectionMailsCountCc);

            // Several recipients are joined with "; " into sActTo, and the separate address is
            // cleared. A single recipient is split into display text and address. No recipients
            // clears both fields.
            if (uniqueTo != null && uniqueTo.Count > 1)
            {
                act.sActTo = uniqueTo.Reduce("; ", item => (string)item);
                act.sActToEmail = null;
            }
            else if (uniqueTo != null && uniqueTo.Count == 1)
            {
                act.sActTo = uniqueTo[0].Text;
                act.sActToEmail = uniqueTo[0].Address;
            }
            else
            {
                act.sActTo = null;
                act.sActToEmail = null;
            }

            if (uniqueCC != null && uniqueCC.Any())
            {
                act.sActCc = uniqueCC.Reduce("; ", item => (string)item);
            }
            else
            {
                act.sActCc = null;
            }

            Rebex.Mail.MailMessage mailMessage = null;
            // Senders who hold none of these four roles still get the act stored, but no mail is
            // built. For example, a person holding only the approval-authority role passes the
            // rights checks but sends nothing.
            if (!useDefaultEmail && settings.SendEmail && (isByRequester || isBySolver || isBySectionFollower || isBySystem))
            {
                mailMessage = CreateMailMessage(act, uniqueTo, uniqueCC, sectionEmail, ticket);
                mailMessage = ProcessAttachments(mailMessage, act, message);
            }

            // This runs after the recipient fields are normalised, because SetUserRead matches
            // emails against the final sActTo, sActToEmail and sActCc values.
            act = SetUserRead(act);
            SetReopen(ticket, act, isByRequesterOrParticipant);

            return (act, mailMessage);
        }

        /// <summary>
        /// A null sender or a non-guest always passes. A guest passes only if its email equals the
        /// ticket's requester email, compared in lower case. Two null emails also count as equal.
        /// </summary>
        private bool CheckGuestRequester(tHdTicket ticket, tPerson fromPerson)
        {
            if (fromPerson?.bPersonGuest ?? false)
            {
                if (fromPerson.sPersonEmail?.ToLower() != ticket.sHdTicketUserEmail?.ToLower())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a UTF-8 message with the plain-text body, every To and CC recipient, and the
        /// section address as sender when one is set.
        /// </summary>
        private Rebex.Mail.MailMessage CreateMailMessage(tAct act, List<EmailModel> uniqueTo, List<EmailModel> uniqueCC, string sectionEmail, tHdTicket ticket)
        {
            Rebex.Mail.MailMessage mailMessage = new Rebex.Mail.MailMessage()
            {
                DefaultCharset = System.Text.Encoding.UTF8,
                Subject = act.sAct.Length > SubjectLenghtLimit ? act.sAct.Remove(SubjectLenghtLimit) : act.sAct,
                BodyText = act.mActNotice
            };

            uniqueTo.Map(item =>
            {
                mailMessage.To.Add(new Rebex.Mime.Headers.MailAddress(item.Address, item.Text));
                return true;
            });

            uniqueCC.Map(item =>
            {
                mailMessage.CC.Add(new Rebex.Mime.Headers.MailAddress(item.Address, item.Text));
                return true;
            });

            if (!string.IsNullOrEmpty(sectionEmail))
            {
                mailMessage.From.Add(sectionEmail);
            }

            // A new message id is created only when the act has none. It is set on the message,
            // copied into a custom header and stored on the act.
            if (act.sActMessageId == null)
            {
                Rebex.Mime.Headers.MessageId messageId = new Rebex.Mime.Headers.MessageId();

                mailMessage.MessageId = messageId;
                mailMessage.Headers.Add("X-Mimerex-MessageId", messageId.ToString());
                act.sActMessageId = messageId.ToString();
            }

            return mailMessage;
        }

        /// <summary>
        /// Embedded images become linked resources, and their placeholders in the HTML become cid
        /// references. Every non-embedded attachment is added as a normal attachment. The HTML body
        /// is set only when the act has HTML.
        /// </summary>
        private Rebex.Mail.MailMessage ProcessAttachments(Rebex.Mail.MailMessage mailMessage, tAct act, HtmlTextModel message)
        {
            if (act.ActHtml != null)
            {
                string actHtml = act.ActHtml;

                // An embedded image is included only if its placeholder appears in the act HTML;
                // unreferenced embedded images are left out of the mail.
                foreach (var attachment in message.Attachments.Where(x => x.EmbeddedImage))
                {
                    if (act.ActHtml.Contains("[$cid:" + attachment.DocumentId + "$]"))
                    {
                        // The content id is the Base64 form of a new GUID with '=', '+' and '/'
                        // removed. The 16 GUID bytes give 24 Base64 characters, ending in "==", so
                        // the id has at most 22 characters.
                        Guid g = Guid.NewGuid();
                        string GuidString = Convert.ToBase64String(g.ToByteArray());
                        GuidString = GuidString.Replace("=", "");
                        GuidString = GuidString.Replace("+", "");
                        GuidString = GuidString.Replace("/", "");

                        // doplneni pripony obrazku, kvuli nekterym serverum kde pak obrazek nenacita
                        int dotIndex = attachment.Name.LastIndexOf(".");
                        // With a file name like "logo.png", the id gets ".png" appended. A name
                        // with no dot, or with its only dot at position 0, gets no extension.
                        if (dotIndex > 0)
                        {
                            GuidString += attachment.Name.Substring(dotIndex, attachment.Name.Length - dotIndex);
                        }

                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The source stream is rewound before copying so the copy starts from
                            // the beginning whatever was read before. The copy is rewound again so
                            // Rebex reads it from the start.
                            attachment.GetStream().Seek(0, SeekOrigin.Begin);
                            attachment.GetStream().CopyTo(ms);
                            ms.Seek(0, SeekOrigin.Begin);

                            Rebex.Mail.LinkedResource resource = new Rebex.Mail.LinkedResource(ms, attachment.Name, attachment.ContentType.ToString())
                            {
                                ContentId = GuidString
                            };

                            mailMessage.Resources.Add(resource);
                        }
                        // The replacement is made on the local copy, while the search above still
                        // checks the unchanged act HTML.
                        actHtml = actHtml.Replace("[$cid:" + attachment.DocumentId + "$]", "cid:" + GuidString);
                    }
                }

                mailMessage.BodyHtml = actHtml;
            }

            // Normal attachments are added even when the act has no HTML. They use
            // quoted-printable encoding, and non-printable characters are removed from their
            // names.
            foreach (var attachment in message.Attachments.Where(x => !x.EmbeddedImage))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    attachment.GetStream().Seek(0, SeekOrigin.Begin);
                    attachment.GetStream().CopyTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);

                    var stream = new Rebex.Mail.Attachment()
                    {
                        Options = Rebex.Mime.MimeOptions.UseQuotedPrintable
                    };
                    stream.SetContent(ms, attachment.Name.StripNonPrintableCharacters(), attachment.ContentType.ToString());
                    mailMessage.Attachments.Add(stream);
                }
            }

            return mailMessage;
        }

        /// <summary>
        /// Throws ValidationException in three cases, checked in order.
        /// </summary>
        private void ValidateEmailMessage(tAct act, int fromPersonId, int sectionId, bool startingMailAct, bool ignoreRights,
            List<EmailModel> uniqueTo, List<EmailModel> uniqueCc, int removedSectionMailsCountTo, int removedSectionMailsCountCc)
        {
            // kontrola prav
            if (!startingMailAct && !ignoreRights)
            {
                if (!this.CanSendMessageToTicket(fromPersonId, act.liActHdTicketId, sectionId))
                {
                    throw new ValidationException(string.Format(Localization.AccessDeniedTextExtended, act.liActHdTicketId));
                }
            }
            // kontola odesilani do servisniho e-mailu, nebo pokud je prijemcem pouze guest uctu s totoznym servisnim emailem
            if (uniqueTo != null && !uniqueTo.Any() && uniqueCc != null && !uniqueCc.Any())
            {
                if (removedSectionMailsCountTo > 0 || removedSectionMailsCountCc > 0)
                {
                    throw new ValidationException(removedSectionMailsCountTo > 0 ? "sActTo" : "sActCc", Localization.CannotSendEmailToServiceEmail);
                }
            }
            // kontrola prazdneho e-mailu prijemce poznamky nebo zpravy s emailem
            if ((uniqueTo == null || (uniqueTo != null && !uniqueTo.Any())) && (uniqueCc == null || (uniqueCc != null && !uniqueCc.Any())))
            {
                throw new ValidationException("", Localization.EnterValidEmailOrListWithNames);
            }
        }

        /// <summary>
        /// A missing person id is refused. Otherwise the person needs any of the listed ticket
        /// roles, or must be the system person.
        /// </summary>
        private bool CanCreateAct(int? personId, int ticketId)
        {
            if (personId == null)
            {
                return false;
            }

            return
                this.personRightsService.HaveTicketRole(personId.Value, ticketId, roles: this.personRightsService.SectionSolverTeamRoles() |
                    TicketRoles.TicketSolver | TicketRoles.TicketApprovalAuthority | TicketRoles.TicketRequesterOrRequesterManager | TicketRoles.TicketReaderDueToSectionSla |
                    TicketRoles.TicketReaderDueToParentTicket | TicketRoles.SectionReader | TicketRoles.TicketFollower | TicketRoles.TicketRequestParticipant |
                    TicketRoles.TicketRequestParticipantManager | TicketRoles.TicketSolverGroupMember) ||
                 this.personRepository.IsSystem(personId.Value);
        }

        /// <summary>
        /// Uses the same ticket-role set as CanCreateAct but has no system-person shortcut. It also
        /// accepts a requester role on the ticket's section, checked with no ticket id.
        /// </summary>
        private bool CanSendMessageToTicket(int personId, int ticketId, int? sectionId)
        {
            return this.personRightsService.HaveTicketRole(personId, ticketId, roles: this.personRightsService.SectionSolverTeamRoles() |
                    TicketRoles.TicketSolver | TicketRoles.TicketApprovalAuthority | TicketRoles.TicketRequesterOrRequesterManager | TicketRoles.TicketReaderDueToSectionSla |
                    TicketRoles.TicketReaderDueToParentTicket | TicketRoles.SectionReader | TicketRoles.TicketFollower | TicketRoles.TicketRequestParticipant |
                    TicketRoles.TicketRequestParticipantManager | TicketRoles.TicketSolverGroupMember) ||
                this.personRightsService.HaveTicketRole(personId, ticketId: null, sectionId, roles: TicketRoles.SectionRequester);
        }

        /// <summary>
        /// Acts that are not yet read get UserRead set when any valid address of a requester or
        /// participant appears in To, the To address or CC. The callback returns false after a
        /// match and true otherwise.
        /// </summary>
        private tAct SetUserRead(tAct act)
        {
            // Check if act created by Ticket requester or Participant and set UserRead to TRUE
            if (!act.UserRead)
            {
                // The pool of addresses is the ticket's requester emails plus each participant's
                // primary and secondary email, skipping nulls.
                List<string> allRequesterEmails = this.ticketRepository.GetRequesterEmails(act.liActHdTicketId).ToList();

                var ticketParticipants = this.ticketParticipantRepository.Get(act.liActHdTicketId);
                foreach (tPerson participant in ticketParticipants)
                {
                    if (participant.sPersonEmail != null)
                    {
                        allRequesterEmails.Add(participant.sPersonEmail);
                    }

                    if (participant.Email2 != null)
                    {
                        allRequesterEmails.Add(participant.Email2);
                    }
                }

                allRequesterEmails.Map(item =>
                {
                    if (this.emailServiceFactory.Create().Validate(item, false))
                    {
                        if ((act.sActTo?.ContainsIgnoreCase(item) ?? false) ||
                            (act.sActToEmail?.ContainsIgnoreCase(item) ?? false) ||
                            ((act.sActCc?.ContainsIgnoreCase(item) ?? false)))
                        {
                            act.UserRead = true;
                            return false;
                        }
                    }
                    return true;
                });
            }

            return act;
        }

        /// <summary>
        /// All four conditions must hold. The ticket is resolved, with a resolution date no later
        /// than the act date. The sender is a requester or participant, and a guest sender must
        /// match the ticket's requester email. The repository allows the requester to reopen. This
        /// method never sets the flag back to false.
        /// </summary>
        private void SetReopen(tHdTicket ticket, tAct act, bool requesterOrTicketParticipant)
        {
            if (ticket.dHdTicketResolved != null && act.dAct != null && ticket.dHdTicketResolved <= act.dAct &&
                requesterOrTicketParticipant &&
                this.ticketRepository.CanRequesterReopen(ticket.iHdTicketId))
            {
                this.ReopenTicket = true;
            }
        }

        /// <summary>
        /// A missing act is unreadable. An act with no ticket is readable by any person id, because
        /// it returns before the person lookup. An unknown person is refused. All other cases go to
        /// the repository with the current locale.
        /// </summary>
        public bool CanRead(int personId, int actId)
        {
            var act = actRepository.GetById(actId);
            if (act == null)
            {
                return false;
            }
            else if (act.liActHdTicketId == null)
            {
                return true;
            }

            if ((personRepository.GetById(personId) == null))
            {
                return false;
            }

            return actRepository.CanRead(actId, personId, currentPersonService.GetLocaleId(), act.liActHdTicketId);
        }

        /// <summary>
        /// Returns null when the repository finds no message to the requester, because
        /// GetOriginalMessage returns null for a null act.
        /// </summary>
        public string GetLastMessageToRequester(int ticketId, string timezone, IFormatProvider formatProvider)
        {
            Log.Trace($"{{TicketId}} {{Timezone}}", ticketId, timezone);

            tAct lastAct = actRepository.GetLastMessageToRequester(ticketId);

            return GetOriginalMessage(lastAct, timezone, formatProvider);
        }

        /// <summary>
        /// Builds the quoted header and body of an earlier act from the localized template. The
        /// slots are filled in order: sender name, sender address, date, To line, Cc line, subject
        /// and body.
        /// </summary>
        public string GetOriginalMessage(tAct act, string timezone, IFormatProvider formatProvider)
        {
            Log.Trace($"{{IActId}} {{Timezone}}", act?.iActId, timezone);

            if (act == null)
            {
                return null;
            }

            // The act date is stored in UTC and is converted to the requested time zone before
            // formatting with the zone shown.
            string dateStr = act.dAct.Value.ConvertUtcDateToLocal(timezone).ToStringWithTimeZone(timezone, formatProvider, true);

            string from = act.sActFrom;
            // Non-empty parts get their spacing and brackets here. A name becomes "name " and an
            // address becomes "<address>", so the template needs no conditional logic.
            if (!string.IsNullOrEmpty(from)) from += " ";

            string fromEmail = act.sActFromEmail;
            if (!string.IsNullOrEmpty(fromEmail)) fromEmail = "<" + fromEmail + ">";

            string to = act.sActTo;
            if (!string.IsNullOrEmpty(to)) to += " ";

            string toEmail = string.Empty;
            string toEmailAddr = act.sActToEmail;
            if (!string.IsNullOrEmpty(toEmailAddr)) toEmailAddr = "<" + toEmailAddr + ">";
            // The To line is added only when a name or an address exists. For example, sActTo
            // "Support" with no address gives a line break, the localized To label, ": " and
            // "Support ".
            if (!string.IsNullOrEmpty(to + toEmailAddr)) toEmail = "\r\n" + Localization.To + ": " + to + toEmailAddr;

            string cc = act.sActCc;
            // The Cc line follows the same pattern and is left out when sActCc is empty.
            if (!string.IsNullOrEmpty(cc)) cc = "\r\n" + Localization.Cc + ": " + cc;

            return string.Format(Localization.OriginalMessageTemplate, from, fromEmail, dateStr, toEmail, cc, act.sAct, act.mActNotice);
        }

        /// <summary>
        /// Runs after the insert so the act has its id. Acts without a creating person are not
        /// marked read for anyone.
        /// </summary>
        private void MarkAsReadForCreator(tAct act)
        {
            if (act.CreatedByPersonId != null)
            {
                personEventDisplayService.MarkActAsRead(act.iActId, act.CreatedByPersonId.Value);
            }
        }
    }
}
