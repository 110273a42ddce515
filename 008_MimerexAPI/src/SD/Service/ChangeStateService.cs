/*
 * Moves a help-desk ticket to a new workflow state inside one database transaction. Change loads
 * the ticket and both states and rejects moves that would do nothing or are not allowed. It then
 * checks required fields and pending approvals, writes the new state and queues change events.
 * After that it may notify the requester and runs the follow-up action for the target state's
 * behavior: resolve, close, reopen, remove or restore. Those actions use services created from
 * factories and handed back in finally blocks. Resolve can call Change again to reach the
 * section's close state, and a section change maps the ticket to an equivalent state of the new
 * section.
 */
using Mimerex.API.SD.Repository;
using Mimerex.API.Common.Model.Settings;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Mimerex.API.SD.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.Context.DB;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using static Mimerex.API.SD.Ticket;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Every field is an injected dependency that the constructor stores unchanged. The class keeps
    /// no per-call state, so the same instance can be reached again recursively, as when Resolve
    /// calls Change.
    /// </summary>
    internal class ChangeStateService : Common.Service.Implementation.ServiceBase, IStateChangeService
    {
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly ITicketChangeService ticketChangeService;
        private readonly ITicketRepository ticketRepository;
        private readonly IWebServiceContext webServiceContext;
        private readonly IEnterApprovalService enterApprovalService;
        private readonly IChangeSolverService solverChangeService;
        private readonly IActService actService;
        private readonly IActRepository actRepository;
        private readonly ISectionRepository sectionRepository;
        private readonly ISectionService sectionService;
        private readonly IDbContext dbContext;
        /// <summary>
        /// Creates the resolve, close and remove services per call. Each one is returned through
        /// the matching Dispose method in a finally block.
        /// </summary>
        private readonly IChangeStateDependencyFactory stateChangeDependencyFactory;
        private readonly IPersonRightsService personRightsService;
        /// <summary>
        /// Supplies a separate state-change service for ChangeWorkflowToNewStateIfProcessChanged,
        /// which runs Change through that instance rather than this one.
        /// </summary>
        private readonly IStateChangeServiceFactory stateChangeServiceFactory;
        private readonly IApprovalService approvalService;
        private readonly IPersonRepository personRepository;
        private readonly ITicketService ticketService;
        private readonly ITicketApprovalItemRepository ticketApprovalItemRepository;
        private readonly IActivationKeyService activationKeyService;
        private readonly IPropertyRepository propertyRepository;
        private readonly INotificationServiceFactory notificationServiceFactory;
        private readonly IRoleRepository roleRepository;
        private readonly ITicketTypeServiceFactory ticketTypeServiceFactory;
        private readonly ITicketParticipantService ticketParticipantService;
        private readonly IWebhookContext webhookContext;
        private readonly ILocalizationService localizationService;

        public ChangeStateService(ITicketStateRepository ticketStateRepository, ICurrentPersonService currentPersonService, ITicketChangeService ticketChangeService, ITicketRepository ticketRepository,
            IWebServiceContext webServiceContext, IEnterApprovalService enterApprovalService, IChangeSolverService solverChangeService,
            IActService actService, ISectionRepository sectionRepository, ISectionService sectionService, IDbContext dbContext, IChangeStateDependencyFactory stateChangeDependencyFactory, IPersonRightsService personRightsService,
            IStateChangeServiceFactory stateChangeServiceFactory, IApprovalService approvalService, IPersonRepository personRepository, ITicketService ticketService,
            ITicketApprovalItemRepository ticketApprovalItemRepository, IActivationKeyService activationKeyService,
            IPropertyRepository propertyRepository, INotificationServiceFactory notificationServiceFactory, IRoleRepository roleRepository,
            ITicketTypeServiceFactory ticketTypeServiceFactory, ITicketParticipantService ticketParticipantService, IWebhookContext webhookContext, ILocalizationService localizationService, IActRepository actRepository)
        {
            Log.Trace("Service created.");
            this.ticketStateRepository = ticketStateRepository;
            this.currentPersonService = currentPersonService;
            this.ticketChangeService = ticketChangeService;
            this.ticketRepository = ticketRepository;
            this.webServiceContext = webServiceContext;
            this.enterApprovalService = enterApprovalService;
            this.solverChangeService = solverChangeService;
            this.actService = actService;
            this.sectionRepository = sectionRepository;
            this.sectionService = sectionService;
            this.dbContext = dbContext;
            this.stateChangeDependencyFactory = stateChangeDependencyFactory;
            this.personRightsService = personRightsService;
            this.stateChangeServiceFactory = stateChangeServiceFactory;
            this.approvalService = approvalService;
            this.personRepository = personRepository;
            this.ticketService = ticketService;
            this.ticketApprovalItemRepository = ticketApprovalItemRepository;
            this.activationKeyService = activationKeyService;
            this.propertyRepository = propertyRepository;
            this.notificationServiceFactory = notificationServiceFactory;
            this.roleRepository = roleRepository;
            this.ticketTypeServiceFactory = ticketTypeServiceFactory;
            this.ticketParticipantService = ticketParticipantService;
            this.webhookContext = webhookContext;
            this.localizationService = localizationService;
            this.actRepository = actRepository;
        }

        /// <summary>
        /// Returns true only after the state is written and committed. Returns false when no change
        /// is made: same state, leaving a closed state other than by reopen, a move the repository
        /// disallows, a requester not allowed to reopen, or a reopen blocked by a pending approval.
        /// Throws ArgumentException when the ticket, the target state or the ticket's current state
        /// cannot be found.
        /// </summary>
        public bool Change(int ticketId, int newStateId, int authorId, ChangeTicketStateSettingsModel settings)
        {
            Log.Trace($"{nameof(Change)} - {nameof(ticketId)} = {ticketId}, {nameof(newStateId)} = {newStateId}, {nameof(authorId)} = {authorId}");

            using (var scope = this.dbContext.GetScope())
            {
                // Both early-exit paths and the success path run inside this transaction. Reads
                // made for the rejection checks therefore share it with the later writes.
                scope.BeginTransaction();

                var ticket = this.ticketRepository.GetById(ticketId);

                if (ticket == null)
                    throw new ArgumentException(nameof(ticketId));

                var newState = this.ticketStateRepository.GetById(newStateId);

                if (newState == null)
                    throw new ArgumentException(nameof(newStateId));

                // A current state that cannot be found is reported against ticketId, because the
                // bad reference sits on the ticket and not on the requested state.
                var oldState = this.ticketStateRepository.GetById(ticket.TicketStateId);

                if (oldState == null)
                    throw new ArgumentException(nameof(ticketId));

                // Any authorId below 1, such as 0 or -1, means the caller wants the current person
                // recorded as author.
                if (authorId < 1)
                    authorId = this.currentPersonService.Get().iPersonId;

                // Null settings become a default model, so every later settings.X read needs no
                // null check.
                settings = settings ?? new ChangeTicketStateSettingsModel();

                // True for any target whose behavior is Reopen, whoever starts the move. It lets a
                // reopen bypass the closed-state check and the repository's CanMoveToState check
                // below.
                var solverReopen = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Reopen;

                // && binds tighter than ||, so this is four separate rejections. Example: old
                // state behaves as Close and the target is an ordinary Open state, so the second
                // clause is true and the method returns false. A target with Reopen behavior skips
                // the second and third clauses and is only refused when the author is just the
                // requester or a participant and the repository disallows a requester reopen.
                if (ticket.TicketStateId == newState.id
                    || oldState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close && !solverReopen
                    || !this.ticketRepository.CanMoveToState(ticket.iHdTicketId, newStateId) && !solverReopen
                    || solverReopen && this.personRightsService.IsOnlyTicketRequesterOrTicketParticipant(authorId, ticketId, ticket.liHdTicketHdSectionId) && !this.ticketRepository.CanRequesterReopen(ticketId))
                {
                    // Nothing has been written yet, so committing here only ends the transaction
                    // cleanly before leaving.
                    scope.CommitTransaction();
                    // Asking to reopen into the state the ticket already has is reported as an
                    // error. Every other rejection returns false without a message.
                    if (ticket.TicketStateId == newState.id && solverReopen)
                    {
                        throw new ValidationException(Localization.RequestIsAlreadyOpen);
                    }

                    return false;
                }

                // Runs before any field is changed. A RequiredFieldsException therefore leaves the
                // ticket untouched.
                if (!settings.IgnoreRequiredColumns)
                    CheckRequiredColumns(ticket, newState);

                // Throws when an approval is still pending and this is not a reopen. When it is a
                // reopen, it returns true and Change returns false without changing the ticket.
                if (CheckApprovalInProgress(ticket, solverReopen))
                    return false;

                ticket.TicketStateId = newState.id;
                // Entering any new state detaches the ticket from its previous approval. A new
                // approval can start later in CallSpecialActions.
                ticket.ApprovalId = null;

                // Moving back from a resolve-behavior state to an earlier state in the workflow
                // order clears the resolution. Example: Resolve at order 5 to a state at order 2
                // clears the date and person, while a move to order 7 keeps them.
                if (oldState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve && newState.Order < oldState.Order)
                {
                    ticket.dHdTicketResolved = null;
                    ticket.liHdTicketResolvedPersonId = null;
                }

                // Records the old and new state ids under the TicketStateId field name when
                // logging is requested.
                if (settings.LogChange)
                    ticketChangeService.NewChange(ticket.iHdTicketId, authorId, nameof(tHdTicket.TicketStateId), oldState.id, newState.id);

                // The ticket is saved before the solver-group change, the events and the special
                // actions. Those later calls receive only the ticket id or the object already
                // saved.
                this.ticketRepository.Update(ticket);

                // Only runs when enabled in settings. ChangeWorkflowToNewStateIfProcessChanged
                // passes its own caller's choice through here.
                if (settings.SolverGroupChangeEnabled)
                    CheckSolverGroupChange(ticket, authorId, newState);

                // The same field path string, tHdTicket.TicketStateId, is queued for both the web
                // service and the webhook event lists. Webhooks also get a separate transition
                // event.
                webServiceContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.TicketStateId)}");
                webhookContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.TicketStateId)}");
                webhookContext.Events.AddTicketTransitionsToStatusEvent(ticket);

                if (newState.SendNotificationForRequester)
                {
                    this.SendNotificationToRequester(ticket, newState, settings);
                }

                // The behavior-specific action runs last, after the new state is saved, and still
                // inside this transaction.
                this.CallSpecialActions(ref ticket, newState, authorId, settings);

                scope.CommitTransaction();
                return true;
            }
        }

        /// <summary>
        /// Public so callers can reapply a state's solver group. When newState is omitted, the
        /// ticket's current state is loaded. The group changes only if all of these hold: the state
        /// names a group that differs from the ticket's, advanced workflow is activated, the state
        /// is neither Reopen nor WaitingforUser, and the role is a solver group of the ticket's
        /// section.
        /// </summary>
        public void CheckSolverGroupChange(tHdTicket ticket, int authorId, TicketState newState = null)
        {
            newState = newState ?? ticketStateRepository.GetById(ticket.TicketStateId);

            var oldSolverGroupRoleId = ticket.SolverGroupRoleId;

            if (newState.SolverGroupRoleId != null && oldSolverGroupRoleId != newState.SolverGroupRoleId && this.activationKeyService.IsSDAdvancedWorkflowActivated() && newState.TicketStateBehaviorId != (int)TicketStateBehavior.BehaviorId.Reopen && newState.TicketStateBehaviorId != (int)TicketStateBehavior.BehaviorId.WaitingforUser && this.sectionRepository.IsSolverGroup(ticket.liHdTicketHdSectionId, newState.SolverGroupRoleId.Value))
            {
                // The state's solver instructions become the comment on the solver change, wrapped
                // as HTML.
                var comment = HtmlUtils.AddHtmlTags(this.propertyRepository, newState.SolverInstructions);

                var flags = ChangeSolverFlags.DontCheckFirstSolverChange | ChangeSolverFlags.LogAsSystemPerson;

                // && binds tighter than ||. Notifications are therefore suppressed for Close
                // states, and for Resolve states that also close after solution, because the close
                // step follows immediately.
                if (newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close || newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve && newState.CloseAfterSolution)
                {
                    flags |= ChangeSolverFlags.DontSendNotification;
                }

                this.solverChangeService.Change(ticket.iHdTicketId, -1, newState.SolverGroupRoleId, new Common.Model.HtmlTextModel(comment), null, authorId, flags);
            }
        }

        /// <summary>
        /// Starts an auto approval unless told to skip it, then runs at most one behavior action,
        /// since the flags are tested in an else-if chain. Related-ticket rules are then evaluated
        /// for every behavior except Resolve.
        /// </summary>
        private void CallSpecialActions(ref tHdTicket ticket, TicketState newState, int authorId, ChangeTicketStateSettingsModel settings)
        {
            if (!settings.IgnoreApprovalCheck)
                this.StartApprovalIfCurrentStateIsApprovalState(ticket, newState, settings.ApprovalNoticeModel, settings.IgnoreRights);

            var isResolve = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve;
            var isClose = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close;
            var isReopen = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Reopen;
            var isRemove = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Removed;
            var isRestoreRemoved = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.RestoreRemoved;

            if (isResolve)
            {
                this.Resolve(ref ticket, authorId, settings);
            }
            else if (isClose)
            {
                this.Close(ref ticket, authorId, settings);
            }
            else if (isReopen)
            {
                this.Reopen(ref ticket, authorId, newState.id, settings);
            }
            else if (isRemove)
            {
                this.Remove(ref ticket, authorId, settings);
            }
            else if (isRestoreRemoved)
            {
                this.RestoreRemoved(ref ticket, authorId, settings);
            }

            // N.B. unlike other workflow/notification rules, state change triggers should not
            // be enforced if we are currently in the Resolve transition sequence, as that might
            // close tickets which will need further work in the future, in contradiction to
            // the requirements for the Resolve transition sequence.
            if (!isResolve)
            {
                var ticketTypeService = ticketTypeServiceFactory.CreateTicketTypeService();
                // The ticket-type service is disposed even when rule evaluation throws, and the
                // exception still propagates.
                try
                {
                    ticketTypeService.EvaluateRelatedTicketRules(ticket.iHdTicketId);
                }
                finally
                {
                    ticketTypeServiceFactory.DisposeTicketTypeService(ticketTypeService);
                }
            }
        }

        /// <summary>
        /// Returns false when the ticket has no approval or no items are still pending with result
        /// NA. With pending items, it throws unless reopening, and a reopen gets true so Change
        /// stops quietly.
        /// </summary>
        private bool CheckApprovalInProgress(tHdTicket ticket, bool reopening)
        {
            if (!ticket.ApprovalId.HasValue) return false;

            var items = ticketApprovalItemRepository.GetCurrent(ticket.iHdTicketId, tHdTicketApprovalItem.ApprovalResult.NA);
            if (!items.Any()) return false;

            if (items.Any() && !reopening)
                throw new ApprovalInProgressException(Localization.CannotChangeStateBecauseOfApproval);

            return true;
        }

        /// <summary>
        /// When IsAfterRemove is set, the removal itself is skipped and only the state update made
        /// by Change stands. Otherwise the remove service runs with DontCallChangeState, plus
        /// IgnoreRights when the settings request it.
        /// </summary>
        private void Remove(ref tHdTicket ticket, int authorId, ChangeTicketStateSettingsModel settings)
        {
            if (!settings.IsAfterRemove)
            {
                var flags = Ticket.RemoveFlags.DontCallChangeState;

                if (settings.IgnoreRights)
                    flags |= Ticket.RemoveFlags.IgnoreRights;

                var service = this.stateChangeDependencyFactory.CreateRemoveTicketService();
                try
                {
                    service.Remove(ticket.iHdTicketId, authorId, flags);
                }
                finally
                {
                    this.stateChangeDependencyFactory.DisposeRemoveTicketService(service);
                }
            }
        }

        /// <summary>
        /// Mirrors Remove: it uses the same remove service and the same RemoveFlags, but calls
        /// RestoreRemoved, and it is skipped when IsAfterRestoreRemoved is set.
        /// </summary>
        private void RestoreRemoved(ref tHdTicket ticket, int authorId, ChangeTicketStateSettingsModel settings)
        {
            if (!settings.IsAfterRestoreRemoved)
            {
                var flags = Ticket.RemoveFlags.DontCallChangeState;

                if (settings.IgnoreRights)
                    flags |= Ticket.RemoveFlags.IgnoreRights;

                var service = this.stateChangeDependencyFactory.CreateRemoveTicketService();
                try
                {
                    service.RestoreRemoved(ticket.iHdTicketId, authorId, flags);
                }
                finally
                {
                    this.stateChangeDependencyFactory.DisposeRemoveTicketService(service);
                }
            }
        }

        /// <summary>
        /// Runs the resolve service unless IsAfterResolve is set. Then, whether or not the service
        /// ran, it either moves on to the section's Close state or evaluates related-ticket rules.
        /// </summary>
        private void Resolve(ref tHdTicket ticket, int authorId, ChangeTicketStateSettingsModel settings)
        {
            if (!settings.IsAfterResolve)
            {
                var flags = Ticket.ResolveFlags.DontCallChangeState;

                if (settings.IgnoreRights)
                    flags |= Ticket.ResolveFlags.IgnoreRights;

                var service = this.stateChangeDependencyFactory.CreateResolveTicketService();
                try
                {
                    // A null message is replaced by an empty HtmlTextModel, so the resolve service
                    // always receives a model. The two nulls are passed through unchanged.
                    service.Resolve(ticket.iHdTicketId, authorId, settings.Message ?? new Common.Model.HtmlTextModel(null), null, null, flags);

                }
                finally
                {
                    this.stateChangeDependencyFactory.DisposeResolveTicketService(service);
                }
            }

            // The decision uses the section's configured Resolve state, not necessarily the
            // newState that Change received.
            var resolvedState = this.ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Resolve, ticket.liHdTicketHdSectionId);
            var closeState = this.ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Close, ticket.liHdTicketHdSectionId);
            if (resolvedState?.CloseAfterSolution == true)
            {
                // The nested change carries only IgnoreRights. IsAfterClose stays false, so the
                // close service runs, and the other settings take their defaults.
                var ex = new ChangeTicketStateSettingsModel { IgnoreRights = settings.IgnoreRights };
                // A section without a Close state passes id 0 to Change.
                this.Change(ticket.iHdTicketId, closeState?.id ?? 0, authorId, ex);
            }
            else
            {
                var ticketTypeService = ticketTypeServiceFactory.CreateTicketTypeService();
                try
                {
                    ticketTypeService.EvaluateRelatedTicketRules(ticket.iHdTicketId);
                }
                finally
                {
                    ticketTypeServiceFactory.DisposeTicketTypeService(ticketTypeService);
                }
            }
        }

        /// <summary>
        /// Runs the close service with DontCallChangeState, plus IgnoreRights when requested,
        /// unless IsAfterClose says the close has already been done.
        /// </summary>
        private void Close(ref tHdTicket ticket, int authorId, ChangeTicketStateSettingsModel settings)
        {
            if (!settings.IsAfterClose)
            {
                var flags = Ticket.CloseFlags.DontCallChangeState;

                if (settings.IgnoreRights)
                    flags |= Ticket.CloseFlags.IgnoreRights;

                var service = this.stateChangeDependencyFactory.CreateCloseTicketService();
                try
                {
                    service.Close(ticket.iHdTicketId, authorId, flags);
                }
                finally
                {
                    this.stateChangeDependencyFactory.DisposeCloseTicketService(service);
                }
            }
        }

        /// <summary>
        /// Throws when the ticket is neither resolved nor closed. It then reopens through the
        /// repository, records a Reopened act and sends notifications when a message is supplied,
        /// and finally clears an inactive solver.
        /// </summary>
        private void Reopen(ref tHdTicket ticket, int authorId, int newStateId, ChangeTicketStateSettingsModel settings)
        {
            // Condition in ChangeStateService.Change() ensures that at least one of end conditions are satisfied
            if (!ticket.dHdTicketResolved.HasValue)
            {
                // if it is not resolved any more then it was closed
                if (!ticket.ClosedDate.HasValue)
                    throw new ValidationException(Localization.RequestIsAlreadyOpen);
            }

            // Only a solver reopen reports failure: a false result becomes the already-open error.
            // A requester reopen has no result to check.
            if (settings.SolverReopen)
            {
                if (!this.ticketRepository.ReopenBySolver(ticket.iHdTicketId, authorId))
                {
                    throw new ValidationException(Localization.RequestIsAlreadyOpen);
                }
            }
            else
            {
                this.ticketRepository.ReopenByRequester(ticket.iHdTicketId);
            }

            // Without a message, no act is created and no reopen notification is sent. Only the
            // repository reopen and the solver check run.
            if (settings.Message != null)
            {
                // The act's title is the new state's name in the language of the ticket's section,
                // so all readers see the same wording.
                var ticketLanguage = sectionService.GetLanguage(sectionRepository.GetByTicketId(ticket.iHdTicketId));
                var reopenName = ticketStateRepository.GetNameInLanguage(newStateId, ticketLanguage.LCID);
                var actSettings = new Model.ActCreateSettings
                {
                    ActOperation = Common.Model.Database.ActOperation.ActOperationId.Reopened,
                    ShowToRequester = true,
                    IgnoreRights = true,
                    Cost = settings.Cost,
                    ActCreatedByMachine = settings.CreatedByMachine,
                    ActCreatedByProcessId = settings.CreatedByProcessPid
                };

                int actId;
                var participants = this.ticketParticipantService.Get(ticket.iHdTicketId, true);
                // With participants, and either a solver reopen or no requester id, the act is
                // addressed to the requester and every participant, with no single recipient
                // person. Otherwise it goes to settings.RequesterId.
                if (participants.Any() && (settings.SolverReopen || !settings.RequesterId.HasValue))
                {
                    var requester = this.personRepository.GetById(ticket.liHdTicketUserPersonId);
                    var emails = new List<Model.EmailModel>
                    {
                        new Model.EmailModel(requester.sPersonEmail, requester.sPerson)
                    };
                    foreach (var participant in participants)
                    {
                        emails.Add(new Model.EmailModel(participant.sPersonEmail, participant.sPerson));
                    }

                    // Each EmailModel is converted to a string and the results are joined with ";
                    // ". Example: requester plus two participants yields three entries separated
                    // by two "; ".
                    actSettings.ActTo = emails.Reduce("; ", item => (string)item);

                    // A given ActAuthor replaces authorId as the act's author. The call then needs
                    // a typed null to pick the overload that takes an author model.
                    actId = settings.ActAuthor == null
                        ? this.actService.Create(ticket.iHdTicketId, reopenName, settings.Message, authorId, null, Common.Model.Database.tActKind.ActKind.Process, actSettings).iActId
                        : this.actService.Create(ticket.iHdTicketId, reopenName, settings.Message, settings.ActAuthor, (tPerson)null, Common.Model.Database.tActKind.ActKind.Process, actSettings).iActId;
                }
                else
                {
                    // With an ActAuthor, the requester id must be loaded as a person for that
                    // overload. Without a requester id, null is passed.
                    actId = settings.ActAuthor == null
                        ? this.actService.Create(ticket.iHdTicketId, reopenName, settings.Message, authorId, settings.RequesterId, Common.Model.Database.tActKind.ActKind.Process, actSettings).iActId
                            : this.actService.Create(ticket.iHdTicketId, reopenName, settings.Message, settings.ActAuthor, settings.RequesterId.HasValue ? this.personRepository.GetById(settings.RequesterId.Value) : null, Common.Model.Database.tActKind.ActKind.Process, actSettings).iActId;
                }

                var notificationService = notificationServiceFactory.Create();
                try
                {
                    // settings.Message is non-null throughout this block, so its Plaintext and
                    // HtmlText can be read directly.
                    if (settings.SolverReopen && settings.NotifyUserOnReopen)
                    {
                        //The solver reopens the ticket as a following
                        notificationService.NotifyOnTicketSolverOpen(actId, settings.Message.Plaintext, settings.Message.HtmlText);
                    }
                    else if (settings.SolverReopen)
                    {
                        //The requester reopens the ticket or the solver reopens the ticket as a customer
                        notificationService.NotifySubscribersOnTicketOpen(actId, settings.Message.Plaintext, settings.Message.HtmlText);
                    }
                    else
                    {
                        //The requester reopens the ticket
                        notificationService.NotifyOnTicketUserOpen(actId, settings.Message.Plaintext, settings.Message.HtmlText, true);
                        if (participants.Any())
                        {
                            notificationService.NotifyOnTicketSolverOpen(actId, settings.Message.Plaintext, settings.Message.HtmlText);
                        }
                    }

                    // The extra call covers a solver reopen made by the ticket's requester while
                    // someone else is the solver. Its last argument is the inverse of
                    // NotifyUserOnReopen.
                    if (settings.SolverReopen && ticket.liHdTicketSolverPersonId != null && ticket.liHdTicketUserPersonId != ticket.liHdTicketSolverPersonId.Value && ticket.liHdTicketUserPersonId == authorId)
                    {
                        //The solver reopens the ticket as a customer - the solver does not receive the notification above
                        notificationService.NotifyOnTicketUserOpen(actId, settings.Message.Plaintext, settings.Message.HtmlText, !settings.NotifyUserOnReopen);
                    }
                }
                finally
                {
                    this.notificationServiceFactory.Dispose(notificationService);
                }
            }

            // Runs for every reopen, with or without a message, so an inactive solver is never
            // left on a reopened ticket.
            if (this.ticketRepository.IsSolverInactive(ticket.iHdTicketId))
            {
                this.solverChangeService.Change(ticket.iHdTicketId, null, -1);
            }
        }

        /// <summary>
        /// Produces the email act, then sends one state-change notification that references its id.
        /// A supplied RequesterNotice is sent from the current person to the requester. Otherwise a
        /// template text is sent from the system person.
        /// </summary>
        private void SendNotificationToRequester(tHdTicket ticket, TicketState state, ChangeTicketStateSettingsModel settings)
        {
            tAct data;
            if (settings.RequesterNotice != null)
            {
                var actSettings = new ActCreateSettings
                {
                    ShowToRequester = true,
                    WaitingForUser = false
                };
                // The subject is the ticket name followed by its message tag in parentheses. This
                // is the same format as the template branch below.
                data = this.actService.Create(ticket.iHdTicketId, ticket.sHdTicket + " (" + ticket.sHdTicketMessageTag + ")", settings.RequesterNotice, currentPersonService.Get().iPersonId, ticket.liHdTicketUserPersonId, Common.Model.Database.tActKind.ActKind.Email, actSettings);
            }
            else
            {
                var requester = personRepository.GetById(ticket.liHdTicketUserPersonId);
                // The template is rendered in the requester's locale, falling back to the database
                // default locale when the requester has none.
                var changeTemplate =
                    ticketService.GetChangeStateTemplate(ticket.iHdTicketId, state.id, requester.iPersonLocaleId ?? localizationService.GetDbLocaleId(), true, isAfterApproval: settings.IsAfterApproval);

                data = new tAct
                {
                    dAct = DateTime.UtcNow,
                    liActHdTicketId = ticket.iHdTicketId,
                    liActKindId = (int)Common.Model.Database.tActKind.ActKind.Email,
                    sAct = ticket.sHdTicket + " (" + ticket.sHdTicketMessageTag + ")",
                    mActNotice = new Common.Model.HtmlTextModel(changeTemplate).Plaintext,
                    ActHtml = new Common.Model.HtmlTextModel(changeTemplate).HtmlText,
                    sActTo = ticket.sHdTicketUser,
                    sActToEmail = ticket.sHdTicketUserEmail,
                    bNoCharge = false,
                    liActFromPersonId = personRepository.GetSystem().iPersonId
                };
                // The id returned by Insert is written back into data, so the notification below
                // references the stored act in both branches.
                data.iActId = this.actRepository.Insert(data);
            }

            var notificationService = notificationServiceFactory.Create();
            try
            {
                notificationService.NotifyOnTicketStateChange(ticket.iHdTicketId, data.iActId, settings.IsAfterApproval, state.id);
            }
            finally
            {
                this.notificationServiceFactory.Dispose(notificationService);
            }
        }

        /// <summary>
        /// Does nothing unless the state is an approval state with auto start. A schema id above 0
        /// takes priority over an approver person id. A missing expiration becomes 0 hours.
        /// </summary>
        private void StartApprovalIfCurrentStateIsApprovalState(tHdTicket ticket, TicketState ticketState, Common.Model.HtmlTextModel approvalNotice, bool ignoreRights = false)
        {
            Log.Trace($"{nameof(StartApprovalIfCurrentStateIsApprovalState)} - {nameof(ticket)} = {ticket}, {nameof(ticketState)} = {ticketState}, {nameof(approvalNotice)} = {approvalNotice}");

            if (ticketState.IsApprovalState && ticketState.ApprovalAutoStart)
            {
                if (ticketState.ApprovalSchemaId > 0)
                {
                    // The approval is entered in the current person's name, not the state change's
                    // author.
                    this.enterApprovalService.EnterBySchema(ticket.iHdTicketId, (int)ticketState.ApprovalSchemaId, currentPersonService.Get().iPersonId, approvalNotice, ignoreRights: ignoreRights);
                }
                else if (ticketState.ApprovalPersonId > 0)
                {
                    this.enterApprovalService.EnterByPerson(ticket.iHdTicketId, (int)ticketState.ApprovalPersonId, ticketState.ApprovalExpirationHours.GetValueOrDefault(), currentPersonService.Get().iPersonId, approvalNotice, ignoreRights: ignoreRights);
                }
            }
        }

        /// <summary>
        /// Throws RequiredFieldsException listing every unfilled non-"bit" field the new state
        /// requires. When the new state closes after solution, it also includes the fields required
        /// by the section's Close state.
        /// </summary>
        public void CheckRequiredColumns(tHdTicket ticket, TicketState newState)
        {
            Log.Trace($"{nameof(CheckRequiredColumns)} - {nameof(ticket)} = {ticket}, {nameof(newState)} = {newState}");

            var requiredColumns = ticketStateRepository.GetRequiredFields(ticket.iHdTicketId, newState.id);

            if (newState.CloseAfterSolution)
            {
                var stateClose = ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Close, ticket.liHdTicketHdSectionId);
                var requiredColumnsClose = ticketStateRepository.GetRequiredFields(ticket.iHdTicketId, stateClose.id);
                // The union removes fields required by both states, using the state-column
                // comparer, so each field is reported once.
                requiredColumns = requiredColumns.Union(requiredColumnsClose, new StateRequiredColumnEqualityComparer());
            }

            // Columns of type "bit" are dropped, so a bit-typed field never blocks the change.
            requiredColumns = requiredColumns.Where(s => s.Type != "bit");

            if (requiredColumns.Any())
                throw new Exceptions.RequiredFieldsException(requiredColumns, requiredColumns.Count() == 1 ? Localization.MissingRequiredColumn : null);
        }

        /// <summary>
        /// Public entry by id. It returns quietly when the ticket does not exist and starts the
        /// approval with no notice text.
        /// </summary>
        public void StartApprovalIfCurrentStateIsApprovalState(int ticketId)
        {
            var ticket = ticketRepository.GetById(ticketId);

            if (ticket == null)
                return;

            var ticketState = ticketStateRepository.GetById(ticket.TicketStateId);

            StartApprovalIfCurrentStateIsApprovalState(ticket, ticketState, null);
        }

        /// <summary>
        /// Moves a ticket to the equivalent state in its new section's workflow and does nothing
        /// when the repository returns no candidate states. Resolve maps to Resolve and Close to
        /// Close. Any other state maps to Open, or to Resolve when the ticket carries a resolved
        /// date.
        /// </summary>
        public void ChangeWorkflowToNewStateIfProcessChanged(Common.Model.Database.tHdTicket ticket, int? authorPersonId, int oldSectionId, int newSectionId, bool solverGroupChangeEnabled = true)
        {
            var states = ticketStateRepository.GetNewIfProcessChanged(oldSectionId, newSectionId);

            if (states.Any())
            {
                int newStateId;
                var currentState = ticketStateRepository.GetById(ticket.TicketStateId);

                switch (currentState.TicketStateBehaviorId)
                {
                    case (int)TicketStateBehavior.BehaviorId.Resolve:
                        newStateId = states.FirstOrDefault(p => p.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve).id;
                        break;
                    case (int)TicketStateBehavior.BehaviorId.Close:
                        newStateId = states.FirstOrDefault(p => p.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close).id;
                        break;
                    default:
                        if (!ticket.dHdTicketResolved.HasValue)
                        {
                            newStateId = states.FirstOrDefault(p => p.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Open).id;
                        }
                        else
                        {
                            newStateId = states.FirstOrDefault(p => p.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve).id;
                        }
                        break;
                }

                // Required fields and rights are skipped. The After flags below tell Change that
                // closing or resolving already happened, so those services are not run a second
                // time. Example: a closed ticket gets IsAfterClose and lands in the new Close
                // state without re-closing.
                var settings = new ChangeTicketStateSettingsModel { IgnoreRequiredColumns = true, IgnoreRights = true, SolverGroupChangeEnabled = solverGroupChangeEnabled };
                if (currentState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close)
                {
                    settings.IsAfterClose = true;
                }
                else if (currentState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve || ticket.dHdTicketResolved.HasValue)
                {
                    settings.IsAfterResolve = true;
                }

                // With ad-hoc approval enabled on the current state, only the items still pending
                // with result NA are cancelled. Otherwise the whole approval is cancelled.
                if (ticket.ApprovalId != null)
                {
                    if (this.ticketStateRepository.IsAdHocApprovalEnabled(ticket.TicketStateId))
                    {
                        var approvalItems = this.ticketApprovalItemRepository.GetCurrent(ticket.iHdTicketId, tHdTicketApprovalItem.ApprovalResult.NA);
                        if (approvalItems.Any())
                        {
                            List<int> approvalItemIds = new List<int>();
                            approvalItemIds = approvalItems.Select(x => x.iHdTicketApprovalItemId).ToList();
                            this.approvalService.CancelItems(ticket.iHdTicketId, approvalItemIds);
                        }
                    }
                    else
                    {
                        this.approvalService.Cancel(ticket.iHdTicketId);
                    }
                }

                // The change goes through a factory-made state-change service, with the system
                // person as author. That service is disposed even if the change throws.
                var service = this.stateChangeServiceFactory.Create();
                try
                {
                    service.Change(ticket.iHdTicketId, newStateId, this.personRepository.GetSystem().iPersonId, settings);
                }
                finally
                {
                    this.stateChangeServiceFactory.Dispose(service);
                }
            }
        }
    }
}
