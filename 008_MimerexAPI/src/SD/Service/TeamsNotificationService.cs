/*
 * Sends service-desk ticket events to people as Microsoft Teams cards. Each public Notify method
 * picks a recipient set from the repositories and passes it, with the name of a localization key,
 * to CheckAndSend. CheckAndSend drops duplicate person ids and calls CheckAndSendSingle for each
 * person, which only enqueues a Hangfire job. That job later checks the person's Teams setting,
 * localizes the title, builds a CardModel and hands it to SendNotificationByTeams.
 * SendNotificationByTeams resolves and caches the person's bot chat id through Microsoft Graph,
 * posts the card as JSON to the add-in web app, and reacts to refusal replies by clearing the
 * cached chat or switching the person's Teams setting off and emailing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using static Mimerex.API.Common.Email;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Setting;
using Mimerex.API.Utils;
using Hangfire;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Mimerex.API.Setting.Hangfire;
using Mimerex.Global;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Holds no mutable state beyond its injected collaborators, so its public methods can be
    /// called in any order. Every card is sent from a background job, never inline with the caller.
    /// </summary>
    internal class TeamsNotificationService : Common.Service.ServiceBase, ITeamsNotificationService
    {
        private readonly ITicketParticipantRepository ticketParticipantRepository;
        private readonly INotificationHelperService helper;
        private readonly ISubscriberRepository subscriberRepository;
        private readonly ITicketService ticketService;
        private readonly ITicketRepository ticketRepository;
        private readonly IPersonRepository personRepository;
        private readonly IPersonRightsRepository personRightsRepository;
        private readonly IPersonService personService;
        private readonly ISectionRepository sectionRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IRoleRepository roleRepository;
        private readonly IActRepository actRepository;
        private readonly ITicketApprovalItemRepository ticketApprovalItemRepository;
        private readonly ITicketRelationRepository ticketRelationRepository;
        private readonly IProfileValueRepository profileValueRepository;
        private readonly IMSEntraTenantService entraTenantService;
        private readonly IBackgroundJobService backgroundJobService;
        private readonly IMailQueueService mailQueueService;
        /// <summary>
        /// Creates a fresh HttpClient for each Graph lookup and for each post to the add-in. Each
        /// client is disposed once its request has finished.
        /// </summary>
        private readonly IHttpClientFactory httpClientFactory;

        /// <summary>
        /// Hangfire's Enqueue&lt;ITeamsNotificationService&gt; resolves the service again through
        /// its job activator when a job runs. The job methods therefore use the fields of that
        /// resolved instance, not the fields of the instance that enqueued the job.
        /// </summary>
        public TeamsNotificationService(ITicketParticipantRepository ticketParticipantRepository,
            INotificationHelperService helper, 
            ITicketRepository ticketRepository, 
            IPersonRepository personRepository,
            IPersonRightsRepository personRightsRepository,
            ISectionRepository sectionRepository, 
            IPropertyRepository propertyRepository, 
            IRoleRepository roleRepository, 
            IActRepository actRepository,
            ISubscriberRepository subscriberRepository, 
            ITicketApprovalItemRepository ticketApprovalItemRepository,
            ITicketRelationRepository ticketRelationRepository, ITicketService ticketService,
            IProfileValueRepository profileValueRepository,
            IMSEntraTenantService entraTenantService,
            IBackgroundJobService backgroundJobService, IPersonService personService,
            IMailQueueService mailQueueService,
            IHttpClientFactory httpClientFactory)
        {
            this.ticketParticipantRepository = ticketParticipantRepository;
            this.helper = helper;
            this.ticketRepository = ticketRepository;
            this.personRepository = personRepository;
            this.personRightsRepository = personRightsRepository;
            this.sectionRepository = sectionRepository;
            this.subscriberRepository = subscriberRepository;
            this.ticketApprovalItemRepository = ticketApprovalItemRepository;
            this.ticketRelationRepository = ticketRelationRepository;
            this.ticketService = ticketService;
            this.propertyRepository = propertyRepository;
            this.roleRepository = roleRepository;
            this.actRepository = actRepository;
            this.profileValueRepository = profileValueRepository;
            this.entraTenantService = entraTenantService;
            this.backgroundJobService = backgroundJobService;
            this.personService = personService;
            this.mailQueueService = mailQueueService;
            this.httpClientFactory = httpClientFactory;
        }

        // Notification on ticket resolved
        public void NotifyOnTicketResolved(int actId, tHdTicket ticket, tPerson requester, vHdSectionPerson requesterSettings)
        {   
            Log.Trace("{ActId} {Ticket} {Requester} {RequesterSettings}", actId, ticket, requester, requesterSettings);

            // The requester and participants are told only when the requester's section settings
            // enable resolved notices and the requester's account is active. Participants are
            // further filtered by their own section setting. Subscribers are notified afterwards
            // whatever these checks decide.
            if (requesterSettings != null && requesterSettings.bHdSectionPersonNotifyUserOnHdTicketResolved && !requester.bPersonAccountDisabled)
            {
                var recipientsWithSettings = ticketParticipantRepository.GetWithSectionSettings(ticket.iHdTicketId,true).Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketResolved);

                //If requester = participant, we need to send message to him too
                CheckAndSendSingle(requester, ticket, nameof(Localization.RequestResolvedShortAlert));
                CheckAndSend(recipientsWithSettings.Select(m => m.Person), ticket, nameof(Localization.RequestResolvedShortAlert));
            }
        
            NotifySubscribersOnTicketResolved(actId, ticket); 
        }

        // Notify Subscribers on ticket resolved
        public void NotifySubscribersOnTicketResolved(int actId, tHdTicket ticket)
        {
            Log.Trace("{ActId} {Ticket}", actId, ticket);
            // Subscribers are looked up by the resolving act, not by the ticket.
            var recipients = subscriberRepository.GetForAct(actId, true);
            CheckAndSend(recipients, ticket, nameof(Localization.SubscriberRequestResolvedShortAlert));
        }

        // Notification on ticket accepted
        public void NotifyOnTicketAccepted(tHdTicket ticket)
        {
            Log.Trace("{Ticket}", ticket);

            // The approved, rejected, expired and approval-cancelled notices all go to the solver
            // or operators of the ticket's starting act. The condition "1 = 1" is the same value
            // NotifyOnMessageSent uses to ignore notification settings. A missing starting act id
            // is passed as 0.
            var recipients = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId.GetValueOrDefault(0), true);
            CheckAndSend(recipients, ticket, nameof(Localization.RequestApprovedShortAlert));
        }

        // Notification on ticket rejected
        public void NotifyOnTicketRejected(tHdTicket ticket)
        {
            Log.Trace("{Ticket}", ticket);

            var recipients = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId.GetValueOrDefault(0), true);
            CheckAndSend(recipients, ticket, nameof(Localization.RequestRejectedShortAlert));
        }

        // Notification on ticket expired
        public void NotifyOnTicketExpired(tHdTicket ticket)
        {
            Log.Trace("{Ticket}", ticket);

            var recipients = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId.GetValueOrDefault(0), true);
            CheckAndSend(recipients, ticket, nameof(Localization.RequestApprovalExpiredShortAlert));
        }

        // Notification on ticket approval cancel
        public void NotifyOnTicketApprovalCanceled(tHdTicket ticket)
        {
            Log.Trace("{Ticket}", ticket);

            var recipients = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId.GetValueOrDefault(0), true);
            CheckAndSend(recipients, ticket, nameof(Localization.RequestApprovalCancelledShortAlert));
        }

        // Notification when approval is waiting for authority action
        public void NotifyOnTicketApprovalItem(tHdTicket ticket, int ticketApprovalItemId, int? personId)
        {
            Log.Trace("{Ticket} {TicketApprovalItemId} {PersonId}", ticket, ticketApprovalItemId, personId);

            var recipients = ticketApprovalItemRepository.GetApprovalAuthorities(personId, ticketApprovalItemId, true);
            CheckAndSend(recipients, ticket, nameof(Localization.ApprovalShortAlert));
        }

        // Notification when approval step finished
        public void NotifyOnTicketApprovalItemFinished(tHdTicket ticket, int ticketApprovalItemId, tHdTicketApprovalItem approvalItem)
        {
            Log.Trace("{Ticket} {TicketApprovalItemId} {ApprovalItem}", ticket, ticketApprovalItemId, approvalItem);

            // The stored result id is cast straight to the ApprovalResult enum, so it must match
            // one of that enum's values.
            var approvalResult = (tHdTicketApprovalItem.ApprovalResult)approvalItem.liHdTicketApprovalItemHdTicketApprovalItemResultId;
            var recipients = ticketApprovalItemRepository.GetApprovalAuthorities(null, ticketApprovalItemId, true);

            // When the step ended as Accepted or Rejected, the person who recorded the decision is
            // removed, so that person is not told the approval no longer waits for them. Any other
            // result keeps every authority in the list.
            if (approvalResult.Equals(tHdTicketApprovalItem.ApprovalResult.Accepted) || approvalResult.Equals(tHdTicketApprovalItem.ApprovalResult.Rejected))
            {
                recipients = recipients.Where(m => m.iPersonId != approvalItem.liHdTicketApprovalItemPersonId);
            }
                
            CheckAndSend(recipients, ticket, nameof(Localization.RequestApprovalNoLongerWaitsShortAlert));
        }

        // Notification on ticket state change (for requester and subscribers)
        public void NotifyOnTicketStateChange(tHdTicket ticket)
        {
            Log.Trace("{Ticket}", ticket);

            // Subscribers come first and the requester is appended last, and only when the
            // notification lookup returns a person.
            List<tPerson> recipients = subscriberRepository.GetForTicket(ticket.iHdTicketId, true).ToList();
            tPerson requester = personRepository.GetByIdForNotification(ticket.liHdTicketUserPersonId, true);

            if (requester != null)
            {
                recipients.Add(requester);
            }

            foreach (var recipient in recipients)
            {
                CheckAndSendSingle(recipient, ticket, nameof(Localization.RequestStatusChangedShortAlert));

                // Participants other than the requester are sent the notice inside the loop, on
                // the turn of the recipient whose id equals the ticket's requester id. If no such
                // recipient is in the list, participants receive nothing.
                if (recipient.iPersonId == ticket.liHdTicketUserPersonId)
                {
                    var sentTo = ticketParticipantRepository.GetExceptRequester(ticket.iHdTicketId, true);
                    CheckAndSend(sentTo, ticket, nameof(Localization.RequestStatusChangedShortAlert));
                }
            }
        }

        // Notification when child or blocker ticket is resolved
        public void NotifyOnChildOrBlocksResolvedTicket(tHdTicket resolvedTicket)
        {
            Log.Trace("{ResolvedTicket}", resolvedTicket);

            var relations = ticketRelationRepository.GetTicketChildAndBlocksRelations(resolvedTicket.iHdTicketId);

            foreach (var relation in relations)
            {
                var relationType = relation.RelationTypeId;
                // Only relation types 2 and 4 produce a notice. Every other relation returned by
                // the repository is skipped.
                if (relationType != 2 && relationType != 4) continue;

                // Type 2 notifies the relation's begin ticket and uses the child message. Type 4
                // notifies the end ticket and uses the blocking message. The resolved ticket
                // itself is not notified here.
                var ticket = ticketRepository.GetById(relationType == 2 ? relation.BeginTicketId : relation.EndTicketId);
                // Solvers or operators and subscribers are merged. Whatever Union keeps,
                // CheckAndSend still collapses repeated iPersonId values, so nobody gets the same
                // card twice from this call.
                var recipients = ticketService.GetTicketSolverOrOperators("1 = 1", ticket.liHdTicketStartingActId.GetValueOrDefault(0), true)
                    .Union(subscriberRepository.GetForTicket(ticket.iHdTicketId, true));
                string message = relationType == 2 ? nameof(Localization.ChildRequestResolvedShortAlert) : nameof(Localization.BlockingRequestResolvedShortAlert);

                CheckAndSend(recipients, ticket, message);
            }
        }

        // Notification on ticket creation by requester
        public void NotifyOnTicketCreated(tAct act, tHdTicket ticket, bool notifyUser, bool notifySolvers = true)
        {
            Log.Trace("{Act} {Ticket} {NotifyUser} {NotifySolvers}", act, ticket, notifyUser, notifySolvers);
           
            // With both flags false no lookups are done at all.
            if (!notifyUser && !notifySolvers)
            {
                return;
            }

            if (notifyUser)
            {
                NotifyRequester(act, ticket);
            }

            // Solvers hear about a new ticket only when it has no approval, no solver person and
            // no solver group. Tickets that already have an owner or are waiting for approval skip
            // this notice.
            if (notifySolvers
                && ticket.ApprovalId == null
                && ticket.liHdTicketSolverPersonId == null
                && ticket.SolverGroupRoleId == null
                && (act.liActFromPersonId != ticket.liHdTicketSolverPersonId))
            {
                NotifySolvers(ticket);
            }
        }

        // Notify requester on ticket creation
        private void NotifyRequester(tAct act, tHdTicket ticket)
        {
            Log.Trace("{Act} {Ticket}", act, ticket);

            var requestId = ticket.iHdTicketId;
            int personId = ticket.liHdTicketUserPersonId;
            tPerson requester = personRepository.GetById(personId);
            vHdSectionPerson requesterSettings = sectionRepository.GetSettingsForPerson(ticket.liHdTicketHdSectionId, personId);

            // Three conditions must hold. The act must not be auto-submitted: an empty value
            // passes, and so does any value starting with "no" in any letter case. The requester's
            // section setting must be enabled. The daily count plus this ticket must not exceed
            // 30: a count of 29 gives 30 and passes, while 30 gives 31 and suppresses the notice.
            if ((string.IsNullOrWhiteSpace(act.sActAutoSubmitted) || act.sActAutoSubmitted.ToLower().StartsWith("no"))
                && requesterSettings != null && requesterSettings.bHdSectionPersonNotifyUserOnHdTicketCreated
                && ticketRepository.GetCreatedTicketCountByUserInLastDay(requestId) + 1 <= 30)
            { 
                var recipientsWithSettings = ticketParticipantRepository.GetWithSectionSettings(requestId,true).Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketCreated);

                CheckAndSendSingle(requester, ticket, nameof(Localization.RequestAcceptedShortAlert));
                CheckAndSend(recipientsWithSettings.Select(m => m.Person), ticket, nameof(Localization.RequestAcceptedShortAlert));
            }
            
        }

        // Notify solvers on ticket creation
        private void NotifySolvers(tHdTicket ticket)
        {
            Log.Trace("{Ticket}", ticket);

            var ticketId = ticket.iHdTicketId;
            // Main solvers are filtered by the condition text, so only those who enabled created
            // notices in the section are included.
            var recipients = ticketRepository.GetMainSolvers(ticketId, "bHdSectionPersonNotifySolverOnHdTicketCreated = 1",true);

            CheckAndSend(recipients, ticket, nameof(Localization.RequestSubmittedShortAlert));
        }

        /// <summary>
        /// Routes a new-message notice in up to three steps plus subscribers. Approvers hear first
        /// when they did not send the message. The requester hears when the solver or an approver
        /// sent it. Otherwise the solver and operators hear. sendNewMessageNotification has two
        /// special values: -1 on a solver's message sends only to the requester, and -2 drops the
        /// solver notification-setting filter.
        /// </summary>
        public void NotifyOnMessageSent(tHdTicket ticket, tAct act, int sendNewMessageNotification)
        {
            Log.Trace("{Ticket} {Act} {SendNewMessageNotification}", ticket, act, sendNewMessageNotification);

            // A missing creator becomes 0, so the exclusion filters below then compare ids against
            // 0.
            int creatorId = act.CreatedByPersonId ?? 0;
            var forwardMessages = propertyRepository.ServiceDesk_ForwardMessagesToRequester.Value;
            tPerson requester = personRepository.GetById(ticket.liHdTicketUserPersonId);

            // act.liActFromPersonId must have a value here; .Value throws
            // InvalidOperationException when it is null.
            bool isAuthority = personRightsRepository.IsTicketApprovalAuthority(act.liActFromPersonId.Value, ticket.iHdTicketId);

            // Collects the approvers notified in step 1, so that step 3 and the subscriber step
            // skip them.
            List<int> sentToIds = new List<int>();
            if (ticket.ApprovalId != null && !isAuthority)
            {
                // 1. Notify main approver(s) in line (if the current user is not one of them)
                var recipients = ticketRepository.GetApprovalAuthorities(ticket.iHdTicketId, true).Where(m => m.iPersonId != creatorId && m.iPersonId != act.liActFromPersonId);
                CheckAndSend(recipients, ticket, nameof(Localization.MessageReceivedShortAlert));
                sentToIds.AddRange(recipients.Select(m => m.iPersonId));
            }

            // Example: the solver sends a message with sendNewMessageNotification 0 and forwarding
            // is on. The requester is notified here and then step 3 still runs.
            if(act.liActFromPersonId == ticket.liHdTicketSolverPersonId || (ticket.ApprovalId != null && isAuthority))
            {
                // 2. If the message is sent from solver (or approver), notify requester
                if (forwardMessages)
                {
                    // A null requester counts as disabled because of `?? true`. The case of a
                    // solver message with -1 is left to the check below, so the requester receives
                    // exactly one card.
                    if(!(requester?.bPersonAccountDisabled ?? true)
                        && !(act.liActFromPersonId == ticket.liHdTicketSolverPersonId && sendNewMessageNotification == -1))
                        CheckAndSendSingle(requester, ticket, nameof(Localization.MessageReceivedShortAlert));
                }
            }

            // Example: the solver sends a message with -1 to an active requester, and forwarding
            // is on. The requester gets the card here and the else branch is skipped, so the
            // solver and operators are not notified. If any part of this condition fails, step 3
            // runs instead.
            if (act.liActFromPersonId == ticket.liHdTicketSolverPersonId && sendNewMessageNotification == -1 && forwardMessages
                && !(requester?.bPersonAccountDisabled ?? true))
            {
                CheckAndSendSingle(requester, ticket, nameof(Localization.MessageReceivedShortAlert));
            }
            else
            {
                // 3. Notify main solver and team operators
                string solverSectionSettings = "bHdSectionPersonNotifySolverOnNewMessageReceived = 1";

                if (sendNewMessageNotification == -2) //ignore notification settings
                {
                    solverSectionSettings = "1 = 1";
                }

                // The creator, the sender and the approvers already notified in step 1 are removed
                // from the solver and operator list.
                var recipients = ticketService.GetTicketSolverOrOperators(solverSectionSettings, act.iActId, true).Where(m =>
                    m.iPersonId != creatorId && m.iPersonId != act.liActFromPersonId && !sentToIds.Contains(m.iPersonId));
                CheckAndSend(recipients, ticket, nameof(Localization.MessageReceivedShortAlert));
            }

            //Notify Subscribers
            NotifySubscribersOnMessageSent(act, ticket, sentToIds);
        }

        private void NotifySubscribersOnMessageSent(tAct act, tHdTicket ticket, IEnumerable<int> alreadySentTo)
        {
            Log.Trace("{Act} {Ticket}", act, ticket);

            // alreadySentTo holds only the approvers from step 1. A subscriber who was also
            // notified in step 2 or step 3 can still receive a card here.
            var recipients = subscriberRepository.GetForAct(act.iActId, true).Where(m => !alreadySentTo.Contains(m.iPersonId));
            CheckAndSend(recipients, ticket, nameof(Localization.MessageReceivedShortAlert));
        }

        /// <summary>
        /// A solver id or group id of 0 means none. The acting person defaults to the act's sender,
        /// or to 0 when the act has no sender. There are two outputs. The ex-owner notice goes to
        /// the main solvers plus the old solver or the old group members. The passed notice goes to
        /// the new solver or operators.
        /// </summary>
        public void NotifyOnTicketPassed(tAct act, tHdTicket ticket, int oldSolverPersonId, int newSolverPersonId, int oldSolverGroupId, int newSolverGroupId, int? actingPersonId = null)
        {
            Log.Trace("{Act} {Ticket} {OldSolverPersonId} {NewSolverPersonId} {OldSolverGroupId} {NewSolverGroupId} {ActingPersonId}", act, ticket, oldSolverPersonId, newSolverPersonId, oldSolverGroupId, newSolverGroupId, actingPersonId);

            // If neither the solver person nor the group changed, nothing is sent.
            if (oldSolverPersonId == newSolverPersonId && oldSolverGroupId == newSolverGroupId)
            {
                return;
            }

            // "Assigned" flags are true only for a non-zero id that differs from the old one. For
            // example, old solver 5 and new solver 7 gives personHaveBeenAssigned true, while old
            // 5 and new 5 gives false.
            var ticketHasSolver = oldSolverPersonId > 0;
            var personHaveBeenAssigned = newSolverPersonId > 0 && !(oldSolverPersonId == newSolverPersonId);

            var ticketHasSolverGroup = oldSolverGroupId > 0;
            var solverGroupHaveBeenAssigned = newSolverGroupId > 0 && !(oldSolverGroupId == newSolverGroupId);

            var noSolverHaveBeenAssigned = newSolverPersonId == 0 && newSolverGroupId == 0;

            int ticketId = ticket.iHdTicketId;
            int sectionId = ticket.liHdTicketHdSectionId;

            tHdSection ticketSection = sectionRepository.GetById(sectionId);

            IEnumerable<tPerson> recipientsReceivingGrantedActionNotification = new List<tPerson>();
            IEnumerable<tPerson> recipientsReceivingPassedActionNotification = new List<tPerson>();

            // Choosing a new person or group selects people with the passed setting. Clearing both
            // ids selects people with the returned-to-operators setting. Any other change leaves
            // this list empty.
            if ((personHaveBeenAssigned || solverGroupHaveBeenAssigned))
            {
                recipientsReceivingPassedActionNotification = ticketService.GetTicketSolverOrOperators("bHdSectionPersonNotifySolverOnHdTicketPassed = 1", act.iActId, true);
            }
            else if (noSolverHaveBeenAssigned)
            {
                recipientsReceivingPassedActionNotification = ticketService.GetTicketSolverOrOperators("bNotifySolverOnHdTicketReturnedToOperators = 1", act.iActId, true);
            }

            tPerson exOwner = ticketHasSolver ? personRepository.GetById(oldSolverPersonId) : null;
            tAct lastActionFromUser = actRepository.GetLastProcessFromRequester(ticketId);
            
            // An explicit actingPersonId overrides the act's sender.
            int actingPersonIdInvolvedInAction = actingPersonId ?? (act.liActFromPersonId ?? 0);
            helper.TryMailAddress(ticketSection.sHdSectionEmail, null);

            // We need to notify team operators just when solver group have been changed WITHOUT ticket solver.
            if (ticketHasSolverGroup && oldSolverGroupId != newSolverGroupId)
            {
                // Members of the old group who enabled passed notices in this section become the
                // candidates for the old-group notice.
                recipientsReceivingGrantedActionNotification = roleRepository.GetMembersWithPassedNotificationEnabled(oldSolverGroupId, sectionId);
            }

            // The acting person never receives a card about their own pass.
            recipientsReceivingPassedActionNotification = recipientsReceivingPassedActionNotification.Where(p => p.iPersonId != actingPersonIdInvolvedInAction);
            
            // Remove person who have been assigned to the ticket from received notification list.
            recipientsReceivingGrantedActionNotification = recipientsReceivingGrantedActionNotification.Where(p => p.iPersonId != actingPersonIdInvolvedInAction && p.iPersonId != newSolverPersonId);

            // The ex-owner decision uses the section's first notification settings, not the old
            // solver's own settings. A null result disables both flags.
            var firstSectionSettings = sectionRepository.GetFirstNotificationSettings(sectionId);
            bool oldSolverReceivesNotification = firstSectionSettings?.bHdSectionPersonNotifySolverOnHdTicketPassed ?? false;
            // The comparison is lifted over a nullable value, so a null settings row gives false.
            bool oldGroupMembersReceivesNotification = firstSectionSettings?.bNotifySolverOnHdTicketReturnedToOperators > 0;

            // Notify Old user and solver group. Old user can be null.
            bool notifyExOwnerSolver = ticketHasSolver && oldSolverPersonId != newSolverPersonId && oldSolverPersonId != actingPersonIdInvolvedInAction && ((personHaveBeenAssigned && oldSolverReceivesNotification) || (newSolverPersonId == 0 && oldGroupMembersReceivesNotification));
            // The old group is told only when the ticket had a group but no solver person, and at
            // least one member remains after the acting person and the new solver are removed.
            bool notifyExOwnerGroup = ticketHasSolverGroup && !ticketHasSolver && recipientsReceivingGrantedActionNotification.Any();          

            if (notifyExOwnerSolver || notifyExOwnerGroup)
            {
                var usersToBeNotified = new List<tPerson>();
                // The main solvers with the passed setting are placed in the list before the old
                // owner or the old group members are added.
                var mainSolversList = ticketRepository.GetMainSolvers(ticket.iHdTicketId, "bHdSectionPersonNotifySolverOnHdTicketPassed = 1", true).ToList();

                usersToBeNotified = helper.AddUniqueUsersToList(mainSolversList, usersToBeNotified);

                // Notify old solver user.
                if (notifyExOwnerSolver)
                {
                    usersToBeNotified.Add(exOwner);
                }
                //Notify old group
                else
                {
                    usersToBeNotified.AddRange(recipientsReceivingGrantedActionNotification);
                }
                // Person assignment takes precedence over group assignment. When neither was
                // assigned, both ids were cleared and the ticket returned to the main solver.
                string message = "";
                if (personHaveBeenAssigned)
                {
                    message = nameof(Localization.AssignedToAnotherUserShortAlert);
                }
                else if(solverGroupHaveBeenAssigned)
                {
                    message = nameof(Localization.AssignedToAnotherGroupShortAlert);
                }
                else
                {
                    message = nameof(Localization.ReturnedToMainSolverShortAlert);
                }
                CheckAndSend(usersToBeNotified, ticket, message);

            }

            //Assigned to person | group pass
            if (!noSolverHaveBeenAssigned
                && (newSolverPersonId == actingPersonIdInvolvedInAction || newSolverPersonId == oldSolverPersonId)
                && (!solverGroupHaveBeenAssigned || newSolverPersonId != 0))
                return;

            // This point is reached unless a solver or group was set and the new solver is the
            // acting person or unchanged, with the exception of a group-only pass. Example: old
            // group 3, new group 4, no solver, acting person 9. Here new solver 0 equals old
            // solver 0, but because the group was assigned and the new solver is 0 there is no
            // early return, and group members get AssignedToYourSolverGroup.
            if (recipientsReceivingPassedActionNotification.Any())
            {
                // The default text applies when both ids were cleared.
                string message = nameof(Localization.ReturnedToMainSolverShortAlert);

                if (personHaveBeenAssigned)
                {
                    message = nameof(Localization.AssignedToYouShortAlert);
                }
                else if (solverGroupHaveBeenAssigned)
                {
                    message = nameof(Localization.AssignedToYourSolverGroupShortAlert);
                }

                CheckAndSend(recipientsReceivingPassedActionNotification, ticket, message);
            }
        }

        public void NotifyOnTicketSectionChanged(tAct act, tHdTicket ticket)
        {
            Log.Trace("{Act} {Ticket}", act, ticket);

            // Besides the section-change setting, the condition text requires the ticket to have
            // no solver, or a solver other than the act's sender. The main solvers are then merged
            // in through helper.AddUniqueUsersToList.
            List<tPerson> usersToBeNotified = ticketService.GetTicketSolverOrOperators(
                " bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = 1 AND \r\n                    (HDT.liHdTicketSolverPersonId IS NULL OR HDT.liHdTicketSolverPersonId <> A.liActFromPersonId) "
                , act.iActId, true).ToList();

            List<tPerson> mainSolversList = ticketRepository.GetMainSolvers(ticket.iHdTicketId, "bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = 1", true).ToList();

            usersToBeNotified = helper.AddUniqueUsersToList(mainSolversList, usersToBeNotified);
            if (usersToBeNotified.Any())
            {
                CheckAndSend(usersToBeNotified, ticket, nameof(Localization.MovedToAnotherServiceShortAlert));
            }
        }

        public void NotifyOnTicketDeadlineChanged(int actId, tHdTicket ticket, DateTime newDeadline, vHdSectionPerson requesterSettings, bool notifyRequester)
        {
            Log.Trace("{ActId} {Ticket} {NewDeadline} {RequesterSettings}", actId, ticket, newDeadline, requesterSettings);

            // The requester and participants are considered only when the caller asks for it and
            // the requester's section setting allows it. Subscribers are notified regardless.
            if (notifyRequester && requesterSettings != null && requesterSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged)
            {
                var requester = personRepository.GetById(ticket.liHdTicketUserPersonId);
                var recipientsWithSettings = ticketParticipantRepository.GetWithSectionSettings(ticket.iHdTicketId, false).Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged);

                // DateTime.MinValue marks a cancelled deadline. Any other value is treated as a
                // new due date.
                var message = newDeadline == DateTime.MinValue ? nameof(Localization.DueDateCancelledShortAlert) : nameof(Localization.DueDateChangedShortAlert);

                if (!requester.bPersonAccountDisabled)
                {
                    //If requester = participant, we need to send message to him too
                    CheckAndSendSingle(requester, ticket, message);

                    if (requester.iPersonId == ticket.liHdTicketUserPersonId)
                    {
                        CheckAndSend(recipientsWithSettings.Select(m => m.Person), ticket, message);
                    }
                }
            }
            NotifySubscribersOnTicketDeadlineChanged(actId, ticket, newDeadline);
        }

        public void NotifySubscribersOnTicketDeadlineChanged(int actId, tHdTicket ticket, DateTime newDeadline)
        {
            Log.Trace("{ActId} {Ticket} {NewDeadline}", actId, ticket, newDeadline);

            var recipients = subscriberRepository.GetForAct(actId, true);
            // Subscribers get their own pair of texts, chosen by the same MinValue rule.
            var message = newDeadline == DateTime.MinValue ? nameof(Localization.RequestDueDateCancelledShortAlert) : nameof(Localization.RequestDueDateChangedShortAlert);
            CheckAndSend(recipients, ticket, message);
        }

        public void NotifyOnTicketUserOpen(int actId, tHdTicket ticket, bool sendToSubscribers)
        {
            Log.Trace("{ActId} {Ticket} {SendToSubscribers}", actId, ticket, sendToSubscribers);

            // The solver and operators with the open setting get the reopened-by-requester notice
            // when the list is not empty.
            var recipients = ticketService.GetTicketSolverOrOperators("bHdSectionPersonNotifySolverOnHdTicketOpen = 1", actId, true);
            // The solver is loaded only for the out-of-office check below. With no solver id it
            // stays null, and the main solvers are not notified.
            tPerson solver = ticket.liHdTicketSolverPersonId.HasValue ? personRepository.GetById(ticket.liHdTicketSolverPersonId.Value) : null;
                
            if (recipients.Any())
            {
                CheckAndSend(recipients, ticket, nameof(Localization.RequestOpenedByRequesterShortAlert));
            }

            //Notify Subscribers
            if (sendToSubscribers)
                NotifySubscribersOnTicketOpen(actId, ticket);

            //Notify main solvers if solver is out of office
            if (solver?.IsOutOfOffice ?? false)
            {
                NotifyMainSolversOnTicketOpen(ticket);
            }
        }

        public void NotifyOnTicketSolverOpen(tHdTicket ticket, int actId, vHdSectionPerson requesterSettings)
        {
            Log.Trace("{Ticket} {ActId} {RequesterSettings}", ticket, actId, requesterSettings);

            // The requester and participants are told only when the requester's settings enable
            // reopen notices, and only when the requester's account is active. Subscribers are
            // notified in every case.
            if (requesterSettings != null && requesterSettings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen)
            {
                var recipientsWithSettings = ticketParticipantRepository.GetWithSectionSettings(ticket.iHdTicketId, false).Where(rps => rps.Settings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen);
                var recipient = personRepository.GetById(ticket.liHdTicketUserPersonId);

                if (!recipient.bPersonAccountDisabled)
                {
                    //If requester = participant, we need to send message to him too
                    CheckAndSendSingle(recipient, ticket, nameof(Localization.RequestReopenedShortAlert));

                    if (recipient.iPersonId == ticket.liHdTicketUserPersonId)
                    {
                        CheckAndSend(recipientsWithSettings.Select(m => m.Person), ticket, nameof(Localization.RequestReopenedShortAlert));
                    }
                }
            }
            NotifySubscribersOnTicketOpen(actId, ticket);
        }

        //Notify Subscribers on ticket open by user
        public void NotifySubscribersOnTicketOpen(int actId, tHdTicket ticket)
        {
            Log.Trace("{ActId} {Ticket}", actId, ticket);

            var recipients = subscriberRepository.GetForAct(actId, true);
            CheckAndSend(recipients, ticket, nameof(Localization.RequestOpenedByRequesterShortAlert));
        }

        private void NotifyMainSolversOnTicketOpen(tHdTicket ticket)
        {
            Log.Trace("{Ticket}", ticket);

            var ticketId = ticket.iHdTicketId;
            // Main solvers are filtered by the created-notice setting, not a reopen setting, and
            // receive the absent-solver text.
            var recipients = ticketRepository.GetMainSolvers(ticketId, "bHdSectionPersonNotifySolverOnHdTicketCreated = 1",true);

            CheckAndSend(recipients, ticket, nameof(Localization.RequestWithAbsentSolverReopenedShortAlert));
        }

        public void NotifyOnMention(tHdTicket ticket, IEnumerable<int> mentionedPersonIds, MentionContext context, int actId = 0, string authorName = null)
        {
            Log.Trace("{Ticket} {MentionedPersonIds} {Context}", ticket, mentionedPersonIds, context);

            // A null or empty mention list returns before any lookup.
            if (mentionedPersonIds == null || !mentionedPersonIds.Any())
            {
                return;
            }

            var recipients = GetRecipientList(mentionedPersonIds);
            // The mention text is built already localized, so it is sent with localize false and
            // used as the title unchanged. The act id travels on the card.
            string message = MentionAlertHelper.GetMentionAlertText(context, authorName);
            CheckAndSend(recipients, ticket, message, false, CardType.TicketMentionNotification, actId);
        }

        /// <returns>conversation id of user's chat with the MimerexTeamsBot</returns>
        private async Task<string> GetTeamsConversationId(tPerson user, string azureTenantId)
        {
            Log.Trace("{IPersonId}", user.iPersonId);

            // A stored conversation id is reused without any Graph call. An empty value, which
            // HandleResponse writes, forces a fresh lookup.
            if (!string.IsNullOrEmpty(user.TeamsConversationId))
                return user.TeamsConversationId;

            var httpClient = httpClientFactory.CreateClient();
            try
            {
                // A bearer value for the Graph default scope is obtained for the person's tenant
                // and sent on every request made with this client.
                string authorizationHeaderValue = ProviderSetting.WebServiceAuthenticationProvider.GetAuthorizationHeaderValue("https://graph.microsoft.com/.default",
                    IWebServiceAuthenticationProvider.ApplicationType.TeamsNotification, azureTenantId);
                httpClient.DefaultRequestHeaders.Add("Authorization", authorizationHeaderValue);

                // Graph is asked for the person's installed apps, filtered on the configured
                // TeamsAppId matched against the catalog app id. An "error" object in the reply is
                // turned into an exception carrying its message.
                var apps = JObject.Parse(await (await httpClient.GetAsync($"https://graph.microsoft.com/v1.0/users/{user.AzureAdObjectId}/teamwork/installedApps?$expand=teamsApp&$filter=teamsApp/id eq '{propertyRepository.TeamsAppId.Value}'")).Content.ReadAsStringAsync());
                if (apps["error"] != null)
                    throw new Exception(apps["error"]["message"].ToString());

                // When nothing matches by id, the same TeamsAppId is tried against the app's
                // externalId.
                if (apps["value"] == null || !apps["value"].Any())
                {
                    apps = JObject.Parse(await (await httpClient.GetAsync($@"https://graph.microsoft.com/v1.0/users/{user.AzureAdObjectId}/teamwork/installedApps?$expand=teamsApp&$filter=teamsApp/externalId eq '{propertyRepository.TeamsAppId.Value}'")).Content.ReadAsStringAsync());
                }

                if (apps["value"] == null || !apps["value"].Any())
                    throw new Exception("Application with the given indetifier does not exist, or you do not have permissions to view it.");

                // The first matching installation is used, and its chat is fetched to obtain the
                // conversation id.
                var appId = apps["value"][0]["id"].ToObject<string>();

                var appChat = JObject.Parse(await (await httpClient.GetAsync($"https://graph.microsoft.com/v1.0/users/{user.AzureAdObjectId}/teamwork/installedApps/{appId}/chat")).Content.ReadAsStringAsync());
                var conversationId = appChat["id"].ToObject<string>();

                // The id is stored on the person so that later sends skip Graph.
                personRepository.SetTeamsConversationId(user.iPersonId, conversationId);

                return conversationId;
            }
            catch (Exception ex)
            {
                Log.Trace(ex);
                // Any failure, including a missing "id" in the reply, is logged and rethrown as
                // TeamsNotificationException with the Azure message, keeping the original as the
                // inner exception.
                throw new TeamsNotificationException(Localization.TeamsNotificationAzureException, ex);
            }
            finally
            {
                // The client is disposed on success and on failure alike.
                httpClient.Dispose();
            }
        }

        private void CheckAndSend(IEnumerable<tPerson> recipients, tHdTicket ticket, string message, bool localize = true, CardType cardType = CardType.TicketNotification, int actId = 0)
        {
            Log.Trace("{Recipients} {Ticket} {Message} {Localize} {CardType} {ActId}", recipients, ticket, message, localize, cardType, actId);

            // Duplicates are collapsed by iPersonId, keeping the first occurrence, so a person
            // listed twice gets one job.
            foreach (tPerson recipient in recipients.GroupBy(p => p.iPersonId).Select(g => g.First()))
            {
                CheckAndSendSingle(recipient, ticket, message, localize, cardType, actId);
            }
        }

        private string GetTitle(CultureInfo culture, string message, bool localize)
        {
            string title = message;

            if (localize)
            {
                // The message is a resource key name such as
                // nameof(Localization.ApprovalShortAlert). It is looked up in the person's
                // culture, and the key itself is used as the title when the lookup gives null or
                // empty.
                title = Localization.ResourceManager.GetString(message, culture);

                if (string.IsNullOrEmpty(title))
                {
                    title = message;
                }
            }

            return title;
        }

        [JobExpiration(1)]
        public async Task SendSingleCommonHangfireTask(tPerson user, tHdTicket ticket, string message, bool localize, CardType cardType = CardType.TicketNotification, int actId = 0)
        {
            Log.Trace("{IPersonId} {Ticket} {Message}", user.iPersonId, ticket, message);

            // People without an Azure AD object id, or without Teams enabled in their profile, are
            // skipped silently and the job completes.
            if (!CheckUserTeamsBotSettings(user))
                return;

            var culture = personService.GetLanguage(user);
            var title = GetTitle(culture, message, localize);

            // PrepareCard returns null on failure, and SendNotificationByTeams then returns
            // without sending.
            var card = PrepareCard(title, ticket, culture.LCID, cardType, actId);
            await SendNotificationByTeams(user, card);
        }
        
        [JobExpiration(1)]
        public async Task SendSummaryCommonHangfireTask(tPerson user, List<int> tickets, string message)
        {
            Log.Trace("{IPersonId} {TicketsCount} {Message}", user.iPersonId, tickets?.Count ?? 0, message);

            if (!CheckUserTeamsBotSettings(user))
                return;

            var culture = personService.GetLanguage(user);
            var title = GetTitle(culture, message, true);

            var card = PrepareSummaryCard(title, tickets, culture.LCID);
            await SendNotificationByTeams(user, card);
        }

        [JobExpiration(1)]
        public async Task SendCustomHangfireTask(int toPersonId, string subject, string notificationText, string buttonText, string buttonLink, int? iconId, int? iconColor)
        {
            // Unlike the ticket jobs, this job skips the profile setting check. It throws for an
            // unknown person and sends with ignoreExceptions false, so failures propagate out of
            // the job.
            tPerson user = personRepository.GetById(toPersonId);
            if (user == null)
            {
                throw new TeamsNotificationException(Localization.TeamsNotificationUserDataException);
            }

            var card = PrepareCustomCard(user.iPersonId, subject, notificationText, buttonText, buttonLink, iconId, iconColor);
            await SendNotificationByTeams(user, card, false);
        }

        public void CheckAndSendSingleSummary(tPerson user, List<int> tickets, string message)
        {
            Log.Trace("{IPersonId} {TicketsCount} {Message}", user.iPersonId, tickets?.Count ?? 0, message);

            // Hangfire serializes the person, the id list and the text into the job. The card is
            // built when the job runs, so tickets are read at that moment.
            backgroundJobService.BackgroundJobClient.Enqueue<ITeamsNotificationService>(s => s.SendSummaryCommonHangfireTask(user, tickets, message));
        }

        public void CheckAndSendSingle(tPerson user, tHdTicket ticket, string message, bool localize = true, CardType cardType = CardType.TicketNotification, int actId = 0)
        {
            Log.Trace("{IPersonId} {Ticket} {Message}", user.iPersonId, ticket, message);

            // Only enqueues. The person and ticket objects are serialized into the job as they are
            // now, and all filtering happens in SendSingleCommonHangfireTask.
            backgroundJobService.BackgroundJobClient.Enqueue<ITeamsNotificationService>(s => s.SendSingleCommonHangfireTask(user, ticket, message, localize, cardType, actId));
        }

        public void SendSingleCustom(int toPersonId, string subject, string notificationText, string buttonText, string buttonLink, int? iconId, int? iconColor)
        {
            Log.Trace("{ToPersonId} {IconId} {IconColor}", toPersonId, iconId, iconColor);

            backgroundJobService.BackgroundJobClient.Enqueue<ITeamsNotificationService>(s => s.SendCustomHangfireTask(toPersonId, subject, notificationText, buttonText, buttonLink, iconId, iconColor));
        }

        public void SendSingleCustom(int toPersonId, string cardJson)
        {
            Log.Trace("{ToPersonId}", toPersonId);


            tPerson user = personRepository.GetById(toPersonId);
            CardModel card = null;

            // An unknown person id returns without error, in contrast to SendCustomHangfireTask.
            if (user == null)
            {
                return;
            }

            try
            {
                card = JsonConvert.DeserializeObject<CardModel>(cardJson);
                // The card type is forced to custom whatever the JSON says. Invalid JSON throws
                // TeamsNotificationException to the caller synchronously, before anything is
                // enqueued.
                card.Type = CardType.CustomNotification;
            }
            catch (Exception ex)
            {
                throw new TeamsNotificationException(Localization.TeamsNotificationDataException, ex);
            }

            if (card != null)
            {
                // This job runs with ignoreExceptions false, so send failures surface in the job.
                backgroundJobService.BackgroundJobClient.Enqueue<ITeamsNotificationService>(s => s.SendNotificationByTeams(user, card, false));
            }
        }

        private CardModel PrepareCard(string title, tHdTicket ticket, int localeId, CardType cardType = CardType.TicketNotification, int actId = 0)
        {
            Log.Trace("{Title} {Ticket}", title, ticket);

            try
            {
                tHdSection section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);

                // The icon colour and icon come from the ticket's section. The text is the message
                // tag, a space and the sHdTicket field.
                CardModel card =  new CardModel(title, cardType, localeId)
                {
                    IconBackgroundHex = $"#{section.TileColor.GetTileColorHexaString()}",
                    Text = ticket.sHdTicketMessageTag + " " + ticket.sHdTicket,
                    TicketId = ticket.iHdTicketId,
                    ActId = actId,
                    SectionId = section.iHdSectionId,
                    IconId = section.LibraryIconId
                };

                return card;
            }
            catch (Exception ex)
            {
                Log.Trace(ex);
                // Any failure, such as a missing section, yields null, and the job then sends
                // nothing.
                return null;
            }
        }

        private CardModel PrepareCustomCard(int toPersonId, string subject, string notificationText, string buttonText, string buttonLink, int? iconId, int? iconColor)
        {
            Log.Trace("{ToPersonId} {Subject} {IconId} {IconColor}", toPersonId, subject, iconId, iconColor);

            try
            {
                var card = new CardModel(subject, CardType.CustomNotification, 1033) //1033 - english (because of Card localization)
                {
                    IconBackgroundHex = $"#{iconColor.GetTileColorHexaString()}",
                    IconId = iconId,
                    Text = notificationText,
                    Title = subject,
                    TicketId = 0,
                    SectionId = 0,
                    ButtonLink = buttonLink,
                    ButtonText = buttonText
                };
               
                return card;
            }
            catch (Exception ex)
            {
                // Here failures are rethrown as TeamsNotificationException instead of returning
                // null.
                throw new TeamsNotificationException(Localization.TeamsNotificationDataException, ex);
            }
        }


        private CardModel PrepareSummaryCard(string title, List<int> tickets, int localeId)
        {
            Log.Trace("{Title} {TicketsCount}", title, tickets?.Count ?? 0);

            try
            {
                var card = new CardModel(title, CardType.SummaryNotification, localeId);

                // A null list or a missing ticket throws inside the loop and yields a null card,
                // so the whole summary is dropped instead of sending a partial list.
                foreach(var ticketId in tickets)
                {
                    var ticket = ticketRepository.GetById(ticketId);
                    var basicInfo = new BasicTicketInfo(ticket.sHdTicketMessageTag + " " + ticket.sHdTicket, ticket.iHdTicketId);
                    card.Tickets.Add(basicInfo);
                }
                return card;
            }
            catch (Exception ex)
            {
                Log.Trace(ex);
                return null;
            }
        }

        [JobExpiration(1)]
        public async Task SendNotificationByTeams(tPerson azurePerson, CardModel card, bool ignoreExceptions = true)
        {
            Log.Trace("{IPersonId} {Card}", azurePerson.iPersonId, card);

            // A null card comes from a failed card build and is skipped without an error.
            if (card == null)
            {
                return;
            }

            try
            {
                // A missing tenant id becomes 0. If that lookup finds nothing, a null tenant id is
                // passed on.
                string azureTenantId = entraTenantService.GetById(azurePerson.AzureAdTenantId.GetValueOrDefault())?.AzureTenantId;

                card.ConversationId = await GetTeamsConversationId(azurePerson, azureTenantId);

                // The card's TenantId is set only when an authentication provider supplies
                // settings for this tenant.
                var appStorage = ProviderSetting.WebServiceAuthenticationProvider?.GetAadSetting(IWebServiceAuthenticationProvider.ApplicationType.Default, azureTenantId);
                if (appStorage != null)
                {
                    card.TenantId = appStorage.TenantId;
                }

                var json = JsonConvert.SerializeObject(card);

                using (var requestBodyContent = new StringContent(json, Encoding.UTF8, "application/json"))
                {
                    // Exactly one slash separates the base URL from the path. A base ending in "/"
                    // gets "api/notification" appended, and any other base gets
                    // "/api/notification".
                    string notificationApiEndpoint = propertyRepository.AddinWebUrl.Value.EndsWith("/")
                        ? propertyRepository.AddinWebUrl.Value + "api/notification"
                        : propertyRepository.AddinWebUrl.Value + "/api/notification";

                    using var client = httpClientFactory.CreateClient();
                    var response = await client.PostAsync(notificationApiEndpoint, requestBodyContent);
                    // The response status is not checked for success. Only the refusal codes are
                    // acted on.
                    await HandleResponse(azurePerson, response);
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex);

                // With the default true, errors are logged and swallowed so the job completes.
                // Custom sends pass false and receive a TeamsNotificationException.
                if (!ignoreExceptions)
                {
                    throw new TeamsNotificationException(Localization.TeamsNotificationAzureException, ex);
                }
            }
        }

        private async Task HandleResponse(tPerson azurePerson, HttpResponseMessage response)
        {
            // Only TooManyRequests responses are examined, and their body text names the reason.
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                var content = await response.Content.ReadAsStringAsync();

                switch (content)
                {
                    case "ConversationBlockedByUser":
                        // 0 is written under the same profile key that CheckUserTeamsBotSettings
                        // reads, and the person is emailed about the change.
                        profileValueRepository.InsertOrUpdate(azurePerson.iPersonId, @"Software\ALC\Service Desk\SendNotificationByTeams", null, 0, false);
                        SendNotificationsDisabledEmail(azurePerson);
                        break;
                    case "BotNotInConversationRoster":
                    case "ConversationNotFound":
                        // An empty id makes GetTeamsConversationId ask Graph again on the next
                        // send.
                        personRepository.SetTeamsConversationId(azurePerson.iPersonId, string.Empty);
                        break;
                }
            }
        }

        private void SendNotificationsDisabledEmail(tPerson person)
        {
            // The email links to the person's notification settings page in the web app.
            string linkToSettings = StringLib.CombineUrl(propertyRepository.WebAppUrl.Value, "Person", "Notifications");
            string bodyContent = string.Format(Localization.TeamsNotificationDisabledBody, linkToSettings);
            // The configured HTMLHeader is inlined as a style block around the localized body.
            string finalBodyContent = $"<!DOCTYPE html><html><head>" +
                                      $"<style type=\"text/css\">{propertyRepository.HTMLHeader.Value}</style>" +
                                      $"</head><body>" +
                                      $"{bodyContent}" +
                                      $"</body></html>";

            MailMessage mailMessage = new MailMessage()
            {
                From = propertyRepository.MimerexStandardSenderAddress.Value,
                To = person.PersonEmail,
                Subject = Localization.TeamsNotificationDisabledSubject,
                BodyHtml = finalBodyContent
            };

            // The email is queued at standard priority, not sent inline.
            mailQueueService.Queue(mailMessage, MailQueuePriority.Standard);
        }

        private bool CheckUserTeamsBotSettings(tPerson person)
        {
            Log.Trace("{IPersonId}", person.iPersonId);

            // Without an Azure AD object id the Graph user lookup cannot be built, so such people
            // never receive Teams cards.
            if (string.IsNullOrEmpty(person.AzureAdObjectId))
                return false;

            int? userSetting = profileValueRepository.Get(person.iPersonId, @"Software\ALC\Service Desk\SendNotificationByTeams", false)?.IntValue;
            // A missing profile value counts the same as Never. Any other value enables sending.
            if(userSetting == null || userSetting == (int)tPerson.eAzureNotification.Never)
                return false;

            return true;
        }

        public IEnumerable<tPerson> GetRecipientList(IEnumerable<int> recipients)
        {
            // Resolves the person ids to people through the notification variant of the person
            // repository. NotifyOnMention uses this to build its recipients.
            return personRepository.GetNotificationRecipientList(recipients, true);
        }
    }
}
