/*
 * Moves a ticket from one workflow state to another and runs whatever that move sets off. Change
 * checks the move inside a database transaction, writes the new state and a change record, raises
 * web-service and webhook events and can notify the requester. It then calls one handler chosen by
 * the new state's behavior: resolve, close, reopen, remove or restore. The resolve, close and
 * remove services get DontCallChangeState flags so they do not call back into Change, and the
 * IsAfter… settings skip them when they started the move. When a ticket moves to another section,
 * ChangeWorkflowToNewStateIfProcessChanged picks the matching state in the new workflow and sends
 * it through Change.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;

namespace Mimerex.API.SD.Service
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    internal class StateChangeService : ServiceBase, IStateChangeService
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
        /// Supplies the remove, resolve and close services, which are created through this factory
        /// at each use rather than injected directly.
        /// </summary>
        private readonly IChangeStateDependencyFactory stateChangeDependencyFactory;
        private readonly IPersonRightsService personRightsService;
        /// <summary>
        /// Provides the service instance that ChangeWorkflowToNewStateIfProcessChanged calls Change
        /// on, instead of this instance's own Change.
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

        public StateChangeService(ITicketStateRepository ticketStateRepository,
            ICurrentPersonService currentPersonService, ITicketChangeService ticketChangeService,
            ITicketRepository ticketRepository,
            IWebServiceContext webServiceContext,
            IEnterApprovalService enterApprovalService,
            IChangeSolverService solverChangeService,
            IActService actService,
            ISectionRepository sectionRepository,
            ISectionService sectionService,
            IDbContext dbContext,
            IChangeStateDependencyFactory stateChangeDependencyFactory,
            IPersonRightsService personRightsService,
            IStateChangeServiceFactory stateChangeServiceFactory,
            IApprovalService approvalService,
            IPersonRepository personRepository,
            ITicketService ticketService,
            ITicketApprovalItemRepository ticketApprovalItemRepository,
            IActivationKeyService activationKeyService,
            IPropertyRepository propertyRepository,
            INotificationServiceFactory notificationServiceFactory,
            IRoleRepository roleRepository,
            ITicketTypeServiceFactory ticketTypeServiceFactory,
            ITicketParticipantService ticketParticipantService,
            IWebhookContext webhookContext,
            ILocalizationService localizationService,
            IActRepository actRepository)
        {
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
        /// Returns true only when the ticket's state was written and the transaction committed.
        /// Returns false when the move is refused or a pending approval blocks a reopen. Missing
        /// ticket or state ids throw ArgumentException, and missing required fields or a pending
        /// approval on a normal move throw their own exceptions.
        /// </summary>
        public bool Change(int ticketId, int newStateId, int authorId, ChangeTicketStateSettingsModel settings)
        {
            Log.Trace("{TicketId} {NewStateId} {AuthorId}", ticketId, newStateId, authorId);

            using (var connectionScope = this.dbContext.GetScope())
            {
                // Read before the transaction starts. The same locale is used for both state
                // lookups and for the status-change act text.
                int localeId = this.currentPersonService.GetLocaleId();
                connectionScope.BeginTransaction();

                var ticket = this.ticketRepository.GetById(ticketId);
                if (ticket == null)
                {
                    throw new ArgumentException(nameof(ticketId));
                }

                var newState = this.ticketStateRepository.GetById(newStateId, localeId);
                if (newState == null)
                {
                    throw new ArgumentException(nameof(newStateId));
                }

                var currentState = this.ticketStateRepository.GetById(ticket.TicketStateId, localeId);
                if (currentState == null)
                {
                    throw new ArgumentException(nameof(ticketId));
                }

                // Any id below 1, such as 0 or -1, means "act as the signed-in person".
                if (authorId < 1)
                {
                    authorId = this.currentPersonService.Get().iPersonId;
                }

                // Null settings become defaults, so every later settings.X read in this method and
                // in the handlers it calls can skip a null check.
                settings = settings ?? new ChangeTicketStateSettingsModel();

                // Canceled behavior is what this class treats as a reopen, which is why it gets
                // exemptions in the refusal test below.
                bool newStateIsCanceled = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Canceled;

                // The move is refused in four cases: the ticket is already in the target state;
                // the current state is Close and the target is neither Close nor Canceled; the
                // repository forbids the move and the target is not Canceled; or the target is
                // Canceled, the author is only the requester or a participant, and the requester
                // may not reopen. For example, Close to an Open-behavior state is refused, while
                // Close to a Canceled state passes the first two rules.
                if (ticket.TicketStateId == newState.id || IsStateBehaviorClosed(currentState) && !IsStateBehaviorClosed(newState) && !newStateIsCanceled ||
                    !this.ticketRepository.CanMoveToState(ticket.iHdTicketId, newStateId) && !newStateIsCanceled ||
                    newStateIsCanceled && this.personRightsService.IsOnlyTicketRequesterOrTicketParticipant(authorId, ticketId, ticket.liHdTicketHdSectionId) && !this.ticketRepository.CanRequesterReopen(ticketId))
                {
                    // Committed before returning so the transaction is ended even though nothing
                    // was written.
                    connectionScope.CommitTransaction();
                    // Asking to reopen a ticket that is already in that Canceled state is reported
                    // as an error rather than a plain false.
                    if (ticket.TicketStateId == newState.id && newStateIsCanceled)
                    {
                        throw new ValidationException(Resources.Localization.RequestIsAlreadyOpen);
                    }

                    return false;
                }

                // Required fields are checked only when the section's ticket type matches the new
                // state's type. The check passes newTicket false because this is an existing
                // ticket.
                if (!settings.IgnoreRequiredColumns && this.sectionService.GetByTicketId(ticket.iHdTicketId).TicketTypeId == newState.TicketTypeId)
                {
                    this.CheckRequiredColumns(ticket, newState, false);
                }

                // Must run before ApprovalId is cleared below, because it reads that id. A pending
                // approval throws on a normal move, and on a reopen it makes Change return false.
                if (CheckApprovalInProgress(ticket, newStateIsCanceled))
                {
                    return false;
                }

                ticket.TicketStateId = newState.id;
                ticket.ApprovalId = null;

                // Moving back from a Resolve state to a state earlier in the order clears the
                // resolution. For example, going from a Resolve state with Order 5 to an Open
                // state with Order 2 nulls the resolved date and resolver.
                if (currentState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve && newState.Order < currentState.Order)
                {
                    ticket.dHdTicketResolved = null;
                    ticket.liHdTicketResolvedPersonId = null;
                }

                // Uses the old and new state objects loaded above, so the act text names both
                // states before the ticket is saved.
                this.LogStatusChange(authorId, ticket.iHdTicketId, currentState, newState, localeId, settings);

                if (settings.LogChange)
                {
                    this.ticketChangeService.NewChange(ticket.iHdTicketId, authorId, nameof(ticket.TicketStateId), currentState.id, newState.id);
                }

                // Saved before the solver-group change, events and special actions, so they work
                // against the stored new state.
                this.ticketRepository.Update(ticket);

                if (settings.SolverGroupChangeEnabled)
                {
                    // newState is passed in so CheckSolverGroupChange does not load the state
                    // again.
                    this.CheckSolverGroupChange(ticket, authorId, newState);
                }

                // Both event sinks get the same field path, "tHdTicket.TicketStateId". The webhook
                // context also gets a transition-to-status event.
                this.webServiceContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.TicketStateId)}", authorId);
                this.webhookContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.TicketStateId)}", authorId);
                this.webhookContext.Events.AddTicketTransitionsToStatusEvent(ticket, authorId);

                if (newState.SendNotificationForRequester)
                {
                    this.SendNotificationToRequester(ticket, newState, settings);
                }

                // Runs last because the resolve, close, remove and reopen services act on the
                // ticket already stored in its new state. Resolve may call Change again to move on
                // to the Close state.
                this.CallSpecialActions(ref ticket, newState, authorId, settings);

                connectionScope.CommitTransaction();
                return true;
            }
        }

        /// <summary>
        /// Writes a process act only when the settings carry a StatusChangeFormTable. With null
        /// settings or a null table, nothing beyond the trace happens.
        /// </summary>
        public void LogStatusChange(int authorId, int ticketId, TicketState currentState, TicketState newState, int localeId, ChangeTicketStateSettingsModel settings)
        {
            Log.Trace("{AuthorId} {TicketId} {CurrentStateId} {NewStateId} {LocaleId}", authorId, ticketId, currentState.id, newState.id, localeId);

            if (settings?.StatusChangeFormTable is null)
            {
                return;
            }

            // The locale id is used as a .NET culture identifier, so the "StatusChangedFromTo"
            // resource is read in that culture and filled with the old and new localized state
            // names.
            var cultureInfo = new CultureInfo(localeId);
            var notice = string.Format(Resources.Localization.ResourceManager.GetString("StatusChangedFromTo", cultureInfo), currentState.LocalizedState, newState.LocalizedState);
            // The act is hidden from the requester, skips rights checks, does not call custom
            // apps, and is marked as a request solution only when the new state has Resolve
            // behavior.
            var actSettings = new ActCreateSettings()
            {
                Cost = null,
                ActOperation = ActOperation.ActOperationId.TransitToStatusFields,
                ShowToRequester = false,
                IgnoreRights = true,
                CallCustomApps = false,
                ActMark = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve ? ActMark.ActMarkId.RequestSolution : null
            };
            this.actService.Create(ticketId, notice, settings.StatusChangeFormTable, authorId, null, tActKind.ActKind.Process, actSettings);
        }

        /// <summary>
        /// Only Close behavior counts as closed here. Resolve and Canceled states do not.
        /// </summary>
        private bool IsStateBehaviorClosed(TicketState ticketState)
        {
            return ticketState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close;
        }

        /// <summary>
        /// Hands the ticket to the new state's solver group when that group differs from the
        /// ticket's current one and advanced workflow is activated. Called without newState, it
        /// loads the ticket's current state in the current person's locale.
        /// </summary>
        public void CheckSolverGroupChange(tHdTicket ticket, int authorId, TicketState newState = null)
        {
            newState = newState ?? this.ticketStateRepository.GetById(ticket.TicketStateId, this.currentPersonService.GetLocaleId());
            if (ticket.SolverGroupRoleId != newState.SolverGroupRoleId && this.activationKeyService.IsSDAdvancedWorkflowActivated())
            {
                // Canceled and Evaluating states never reassign the group. The state's group role
                // must also be a solver group of the ticket's section.
                if (newState.TicketStateBehaviorId != (int)TicketStateBehavior.BehaviorId.Canceled && newState.TicketStateBehaviorId != (int)TicketStateBehavior.BehaviorId.Evaluating && newState.SolverGroupRoleId.HasValue && this.sectionRepository.IsSolverGroup(ticket.liHdTicketHdSectionId, newState.SolverGroupRoleId.Value))
                {
                    // The state's solver instructions become the notice sent with the
                    // reassignment.
                    string solverNotice = HtmlUtils.AddHtmlTags(this.propertyRepository, newState.SolverInstructions);
                    // Despite its name, this flag checks whether any available state has
                    // InProgress behavior. When none does, DontCheckFirstSolverChange is added to
                    // the flags.
                    bool resolveIsAvailable = this.ticketStateRepository.GetAvailable(ticket).Any(state => state.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.InProgress);
                    var changeSolverFlags = Ticket.ChangeSolverFlags.LogAsSystemPerson;
                    if (!resolveIsAvailable)
                    {
                        changeSolverFlags |= Ticket.ChangeSolverFlags.DontCheckFirstSolverChange;
                    }
                    // No notification is sent when the state closes the ticket, either directly or
                    // as a Resolve state that closes after solution.
                    if (newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close || (newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve && newState.CloseAfterSolution))
                    {
                        changeSolverFlags |= Ticket.ChangeSolverFlags.DontSendNotification;
                    }
                    this.solverChangeService.Change(ticket.iHdTicketId, -1, newState.SolverGroupRoleId.Value, new HtmlTextModel(solverNotice), null, authorId, changeSolverFlags);
                }
            }
        }

        /// <summary>
        /// Starts an automatic approval unless IgnoreApprovalCheck is set, then runs at most one
        /// behavior handler. States with other behaviors only reach the rule evaluation at the end.
        /// </summary>
        private void CallSpecialActions(ref tHdTicket ticket, TicketState newState, int authorId, ChangeTicketStateSettingsModel settings)
        {
            if (!settings.IgnoreApprovalCheck)
            {
                this.StartApprovalIfCurrentStateIsApprovalState(ticket, newState, settings.ApprovalNoticeModel, settings.IgnoreRights);
            }

            var resolve = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve;
            var close = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close;
            var reopen = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Canceled;
            var remove = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Removed;
            var restoreRemoved = newState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.RestoreRemoved;

            if (resolve)
            {
                this.Resolve(ref ticket, authorId, settings);
            }
            else if (close)
            {
                this.Close(ref ticket, authorId, settings);
            }
            else if (reopen)
            {
                this.Reopen(ref ticket, authorId, newState.id, settings);
            }
            else if (remove)
            {
                this.Remove(ref ticket, authorId, settings);
            }
            else if (restoreRemoved)
            {
                this.RestoreRemoved(ref ticket, authorId, settings);
            }

            // Resolve is skipped here because Resolve evaluates related ticket rules itself when
            // it does not auto-close. When it does auto-close, the nested Change to Close
            // evaluates them through its own CallSpecialActions.
            if (!resolve)
            {
                this.ticketTypeServiceFactory.CreateTicketTypeService().EvaluateRelatedTicketRules(ticket.iHdTicketId);
            }
        }

        /// <summary>
        /// Returns false when there is no approval or no item is still pending with an NA result.
        /// Pending items throw ApprovalInProgressException unless the move is a reopen, in which
        /// case it returns true.
        /// </summary>
        private bool CheckApprovalInProgress(tHdTicket ticket, bool reopening)
        {
            if (!ticket.ApprovalId.HasValue)
            {
                return false;
            }

            var approvalItems = this.ticketApprovalItemRepository.GetCurrent(ticket.iHdTicketId, tHdTicketApprovalItem.ApprovalResult.NA);
            if (!approvalItems.Any())
            {
                return false;
            }

            if (approvalItems.Any() && !reopening)
            {
                throw new ApprovalInProgressException(Resources.Localization.CannotChangeStateBecauseOfApproval);
            }

            return true;
        }

        private void Remove(ref tHdTicket ticket, int authorId, ChangeTicketStateSettingsModel settings)
        {
            // IsAfterRemove means the remove service started this move, so it is not called again.
            // DontCallChangeState stops the service from calling back into Change.
            if (!settings.IsAfterRemove)
            {
                var removeFlags = Ticket.RemoveFlags.DontCallChangeState;
                if (settings.IgnoreRights)
                {
                    removeFlags |= Ticket.RemoveFlags.IgnoreRights;
                }
                this.stateChangeDependencyFactory.CreateRemoveTicketService().Remove(ticket.iHdTicketId, authorId, removeFlags);
            }
        }

        private void RestoreRemoved(ref tHdTicket ticket, int authorId, ChangeTicketStateSettingsModel settings)
        {
            // Mirrors Remove: skipped when the restore came from the remove service, which is
            // otherwise called with DontCallChangeState.
            if (!settings.IsAfterRestoreRemoved)
            {
                var removeFlags = Ticket.RemoveFlags.DontCallChangeState;
                if (settings.IgnoreRights)
                {
                    removeFlags |= Ticket.RemoveFlags.IgnoreRights;
                }
                this.stateChangeDependencyFactory.CreateRemoveTicketService().RestoreRemoved(ticket.iHdTicketId, authorId, removeFlags);
            }
        }

        /// <summary>
        /// Runs the resolve service unless IsAfterResolve is set, passing an empty message when
        /// none is given. It then checks the section's Resolve state, not necessarily newState, for
        /// CloseAfterSolution.
        /// </summary>
        private void Resolve(ref tHdTicket ticket, int authorId, ChangeTicketStateSettingsModel settings)
        {
            if (!settings.IsAfterResolve)
            {
                var resolveFlags = Ticket.ResolveFlags.DontCallChangeState;
                if (settings.IgnoreRights)
                {
                    resolveFlags |= Ticket.ResolveFlags.IgnoreRights;
                }
                this.stateChangeDependencyFactory.CreateResolveTicketService().Resolve(ticket.iHdTicketId, authorId, settings.Message ?? new HtmlTextModel(), null, null,
                    resolveFlags);
            }
            var localeId = this.currentPersonService.GetLocaleId();
            var resolveState = this.ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Resolve, ticket.liHdTicketHdSectionId, localeId);
            var closeState = this.ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Close, ticket.liHdTicketHdSectionId, localeId);
            // With auto-close, Change is called again toward the section's Close state, copying
            // only IgnoreRights into the new settings. When no Close state is found, 0 is passed
            // as the state id.
            if (resolveState?.CloseAfterSolution ?? false)
            {
                var newSettings = new ChangeTicketStateSettingsModel()
                {
                    IgnoreRights = settings.IgnoreRights
                };
                this.Change(ticket.iHdTicketId, closeState?.id ?? default, authorId, newSettings);
            }
            else
            {
                this.ticketTypeServiceFactory.CreateTicketTypeService().EvaluateRelatedTicketRules(ticket.iHdTicketId);
            }
        }

        private void Close(ref tHdTicket ticket, int authorId, ChangeTicketStateSettingsModel settings)
        {
            // Skipped when the close service started this move. Otherwise it is called with
            // DontCallChangeState so it does not call Change back.
            if (!settings.IsAfterClose)
            {
                var closeFlags = Ticket.CloseFlags.DontCallChangeState;
                if (settings.IgnoreRights)
                {
                    closeFlags |= Ticket.CloseFlags.IgnoreRights;
                }
                this.stateChangeDependencyFactory.CreateCloseTicketService().Close(ticket.iHdTicketId, authorId, closeFlags);
            }
        }

        /// <summary>
        /// Needs a resolved or closed date, or it throws "already open". The solver path throws the
        /// same error when ReopenBySolver reports failure, and the requester path reopens
        /// unconditionally.
        /// </summary>
        private void Reopen(ref tHdTicket ticket, int authorId, int newStateId, ChangeTicketStateSettingsModel settings)
        {
            if (!ticket.dHdTicketResolved.HasValue && !ticket.ClosedDate.HasValue)
            {
                throw new ValidationException(Resources.Localization.RequestIsAlreadyOpen);
            }

            if (settings.SolverReopen)
            {
                if (!this.ticketRepository.ReopenBySolver(ticket.iHdTicketId, authorId))
                {
                    throw new ValidationException(Resources.Localization.RequestIsAlreadyOpen);
                }
            }
            else
            {
                this.ticketRepository.ReopenByRequester(ticket.iHdTicketId); // Re-open by e-mail or detail
            }

            // An act and notifications are created only when a message is given, so
            // settings.Message is non-null for every Plaintext and HtmlText read below.
            if (settings.Message != null)
            {
                var section = this.sectionRepository.GetByTicketId(ticket.iHdTicketId);
                var sectionLanguage = this.sectionService.GetLanguage(section);
                // The act title is the new state's name in the section's language, not the current
                // person's language.
                var stateName = this.ticketStateRepository.GetNameInLanguage(newStateId, sectionLanguage.LCID);

                var actSettings = new ActCreateSettings()
                {
                    ActOperation = ActOperation.ActOperationId.Reopened,
                    ShowToRequester = true,
                    IgnoreRights = true,
                    Cost = settings.Cost,
                    ActCreatedByMachine = settings.CreatedByMachine,
                    ActCreatedByProcessId = settings.CreatedByProcessPid
                };

                int createdActId;
                var ticketParticipants = this.ticketParticipantService.Get(ticket.iHdTicketId, true);
                // When participants exist and this is a solver reopen or no requester id is set,
                // the act is addressed to the requester and every participant joined with "; ".
                // For example, the requester plus two participants gives three addresses.
                if (ticketParticipants.Any() && (settings.SolverReopen || !settings.RequesterId.HasValue))
                {
                    var ticketRequester = this.personRepository.GetById(ticket.liHdTicketUserPersonId);
                    var recipients = new List<EmailModel>()
                    {
                        new EmailModel(ticketRequester.sPersonEmail, ticketRequester.sPerson)
                    };
                    foreach (var participant in ticketParticipants)
                    {
                        recipients.Add(new EmailModel(participant.sPersonEmail, participant.sPerson));
                    }
                    actSettings.ActTo = recipients.Reduce("; ", item => item);
                    if (settings.ActAuthor == null)
                    {
                        createdActId = this.actService.Create(ticket.iHdTicketId, stateName, settings.Message, authorId, null, tActKind.ActKind.Process, actSettings).iActId;
                    }
                    else
                    {
                        createdActId = this.actService.Create(ticket.iHdTicketId, stateName, settings.Message, settings.ActAuthor, null, tActKind.ActKind.Process, actSettings).iActId;
                    }
                }
                else
                {
                    // Without a participant list, the act goes to settings.RequesterId. That is
                    // passed as an id when the author is a person id, and loaded as a person when
                    // ActAuthor is given.
                    if (settings.ActAuthor == null)
                    {
                        createdActId = this.actService.Create(ticket.iHdTicketId, stateName, settings.Message, authorId, settings.RequesterId, tActKind.ActKind.Process, actSettings).iActId;
                    }
                    else
                    {
                        createdActId = this.actService.Create(ticket.iHdTicketId, stateName, settings.Message, settings.ActAuthor, settings.RequesterId.HasValue ? this.personRepository.GetById(settings.RequesterId.Value) : null,
                        tActKind.ActKind.Process, actSettings).iActId;
                    }
                }

                // Stored on the settings object so a caller that passed its own settings to Change
                // can read the new act id.
                settings.CreatedActId = createdActId;
                var notificationService = this.notificationServiceFactory.Create();

                // A solver reopen with NotifyUserOnReopen uses the solver-open notice, and a
                // solver reopen without it notifies subscribers. A requester reopen notifies the
                // user and also sends the solver-open notice when participants exist.
                if (settings.SolverReopen && settings.NotifyUserOnReopen)
                {
                    notificationService.NotifyOnTicketSolverOpen(createdActId, settings.Message.Plaintext, settings.Message.HtmlText);
                }
                else if (settings.SolverReopen)
                {
                    notificationService.NotifySubscribersOnTicketOpen(createdActId, settings.Message.Plaintext, settings.Message.HtmlText);
                }
                else
                {
                    notificationService.NotifyOnTicketUserOpen(createdActId, settings.Message.Plaintext, settings.Message.HtmlText, true);
                    if (ticketParticipants.Any())
                    {
                        notificationService.NotifyOnTicketSolverOpen(createdActId, settings.Message.Plaintext, settings.Message.HtmlText);
                    }
                }

                // && binds tighter than ||, so this holds when the ticket has no solver at all. It
                // also holds when, on a solver reopen, the solver differs from the ticket user and
                // the ticket user is the author.
                if ((settings.SolverReopen && ticket.liHdTicketSolverPersonId.HasValue && ticket.liHdTicketUserPersonId != ticket.liHdTicketSolverPersonId) &&
                    ticket.liHdTicketUserPersonId == authorId || !ticket.liHdTicketSolverPersonId.HasValue)
                {
                    notificationService.NotifyOnTicketUserOpen(createdActId, settings.Message.Plaintext, settings.Message.HtmlText, !settings.NotifyUserOnReopen);
                }
            }

            // After a reopen, the ticket is passed to the solver change service when its solver is
            // inactive.
            if (this.ticketRepository.IsSolverInactive(ticket.iHdTicketId))
            {
                this.solverChangeService.Change(ticket.iHdTicketId, null, -1, null, null, null, Ticket.ChangeSolverFlags.None);
            }
        }

        /// <summary>
        /// Creates an act the requester can see, then sends the state-change notification for it.
        /// The act is built from RequesterNotice when one is given, or else from the state's change
        /// template.
        /// </summary>
        private void SendNotificationToRequester(tHdTicket ticket, TicketState state, ChangeTicketStateSettingsModel settings)
        {
            Log.Trace("{TicketId} {StateId}", ticket.iHdTicketId, state.id);

            tAct act;
            if (settings.RequesterNotice != null)
            {
                var actSettings = new ActCreateSettings()
                {
                    ShowToRequester = true,
                    WaitingForUser = false,
                };
                // With an explicit notice, an email act is created through the act service, from
                // the current person to the ticket's requester.
                act = this.actService.Create(ticket.iHdTicketId, ticket.sHdTicket + " (" + ticket.sHdTicketMessageTag + ")",
                    settings.RequesterNotice, this.currentPersonService.Get().iPersonId, ticket.liHdTicketUserPersonId, tActKind.ActKind.Email, actSettings);
            }
            else
            {
                var requester = this.personRepository.GetById(ticket.liHdTicketUserPersonId);
                // The template is rendered in the requester's locale, falling back to the database
                // locale when the requester has none.
                var notice = new HtmlTextModel(this.ticketService.GetChangeStateTemplate(ticket.iHdTicketId, state.id, requester.iPersonLocaleId ?? this.localizationService.GetDbLocaleId(), true, null, settings.IsAfterApproval));
                // This act is inserted directly through the repository, sent from the system
                // person. Its address is the ticket's own user email, or the requester's stored
                // email when that is empty.
                act = new tAct
                {
                    dAct = DateTime.UtcNow,
                    liActHdTicketId = ticket.iHdTicketId,
                    liActKindId = 1,
                    sAct = ticket.sHdTicket + " (" + ticket.sHdTicketMessageTag + ")",
                    mActNotice = notice.Plaintext,
                    ActHtml = notice.HtmlText,
                    sActTo = ticket.sHdTicketUser,
                    sActToEmail = string.IsNullOrEmpty(ticket.sHdTicketUserEmail) ? requester.sPersonEmail : ticket.sHdTicketUserEmail,
                    bNoCharge = false,
                    liActFromPersonId = this.personRepository.GetSystem().iPersonId,
                    liActToPersonId = requester.iPersonId,
                    UserRead = true,
                };
                act.iActId = this.actRepository.Insert(act);
            }

            this.notificationServiceFactory.Create().NotifyOnTicketStateChange(ticket.iHdTicketId, act.iActId, settings.IsAfterApproval, state.id);
        }

        /// <summary>
        /// Acts only on states that are approval states with automatic start. A schema id above 0
        /// wins over an approver person, and a null id compares as not above 0.
        /// </summary>
        private void StartApprovalIfCurrentStateIsApprovalState(tHdTicket ticket, TicketState ticketState, HtmlTextModel approvalNotice, bool ignoreRights = false)
        {
            Log.Trace("{Ticket} {TicketState} {ApprovalNotice}", ticket, ticketState, approvalNotice);

            if (ticketState.IsApprovalState && ticketState.ApprovalAutoStart)
            {
                if (ticketState.ApprovalSchemaId > 0)
                {
                    this.enterApprovalService.EnterBySchema(ticket.iHdTicketId, ticketState.ApprovalSchemaId.Value, this.currentPersonService.Get().iPersonId, approvalNotice, ignoreRights: ignoreRights);
                }
                else if (ticketState.ApprovalPersonId > 0)
                {
                    // A missing expiration value is passed as 0 hours.
                    this.enterApprovalService.EnterByPerson(ticket.iHdTicketId, ticketState.ApprovalPersonId.Value, ticketState.ApprovalExpirationHours.GetValueOrDefault(), this.currentPersonService.Get().iPersonId, approvalNotice, ignoreRights: ignoreRights);
                }
            }
        }

        /// <summary>
        /// Throws RequiredFieldsException when required fields for the target state are unfilled,
        /// ignoring fields of type "bit".
        /// </summary>
        public void CheckRequiredColumns(tHdTicket ticket, TicketState newState, bool newTicket = true)
        {
            Log.Trace("{Ticket} {NewState} {NewTicket}", ticket, newState, newTicket);
            int localeId = this.currentPersonService.GetLocaleId();

            var requiredFields = this.ticketStateRepository.GetRequiredFields(ticket.iHdTicketId, newState.id, localeId, newTicket);
            // A state that closes after solution also needs the Close state's required fields. The
            // comparer merges the two lists without duplicates.
            if (newState.CloseAfterSolution)
            {
                var ticketStateClose = this.ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Close, ticket.liHdTicketHdSectionId, this.currentPersonService.GetLocaleId());
                var requiredFieldsByCloseState = this.ticketStateRepository.GetRequiredFields(ticket.iHdTicketId, ticketStateClose.id, localeId, newTicket);

                requiredFields = requiredFields.Union(requiredFieldsByCloseState, new StateRequiredColumnEqualityComparer());
            }

            requiredFields = requiredFields.Where(s => s.Type != "bit");

            if (requiredFields.Any())
            {
                var titles = requiredFields.Select(a => a.LocalizedTitle).ToList();
                // A message is built only for exactly one missing field. With two or more, the
                // message is null and callers read the field list from the exception.
                throw new RequiredFieldsException(requiredFields, requiredFields.Count() == 1 ? string.Format(Resources.Localization.MissingRequiredColumn, string.Join(", ", titles)) : null);
            }
        }

        /// <summary>
        /// Silently does nothing when the ticket does not exist. It starts the approval for the
        /// ticket's current state with no notice.
        /// </summary>
        public void StartApprovalIfCurrentStateIsApprovalState(int ticketId, bool ignoreRights)
        {
            var ticket = this.ticketRepository.GetById(ticketId);
            if (ticket == null)
            {
                return;
            }

            var ticketState = this.ticketStateRepository.GetById(ticket.TicketStateId, this.currentPersonService.GetLocaleId());
            this.StartApprovalIfCurrentStateIsApprovalState(ticket, ticketState, null, ignoreRights);
        }

        /// <summary>
        /// Does nothing when the repository returns no new workflow for the old and new sections.
        /// Otherwise it moves the ticket to the matching state of the new workflow as the system
        /// person.
        /// </summary>
        public void ChangeWorkflowToNewStateIfProcessChanged(tHdTicket ticket, int? authorPersonId, int oldSectionId, int newSectionId, bool solverGroupChangeEnabled = true)
        {
            IEnumerable<TicketState> newWorkflow = this.ticketStateRepository.GetNewIfProcessChanged(oldSectionId, newSectionId);
            if (newWorkflow.Any())
            {
                int newState;
                var ticketCurrentState = this.ticketStateRepository.GetById(ticket.TicketStateId, this.currentPersonService.GetLocaleId());
                // Resolve maps to Resolve and Close maps to Close. Any other behavior maps to
                // Open, or to Resolve when the ticket already has a resolved date.
                switch (ticketCurrentState.TicketStateBehaviorId)
                {
                    default:
                        if (!ticket.dHdTicketResolved.HasValue)
                        {
                            newState = newWorkflow.FirstOrDefault(p => p.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Open).id;
                        }
                        else
                        {
                            newState = newWorkflow.FirstOrDefault(p => p.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve).id;
                        }
                        break;
                    case (int)TicketStateBehavior.BehaviorId.Resolve:
                        newState = newWorkflow.FirstOrDefault(p => p.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve).id;
                        break;
                    case (int)TicketStateBehavior.BehaviorId.Close:
                        newState = newWorkflow.FirstOrDefault(p => p.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close).id;
                        break;
                }
                // Required fields and rights are skipped because the move is made by the system,
                // not chosen by a user.
                var changeStateSettings = new ChangeTicketStateSettingsModel()
                {
                    IgnoreRequiredColumns = true,
                    IgnoreRights = true,
                    SolverGroupChangeEnabled = solverGroupChangeEnabled
                };

                // IsAfterClose or IsAfterResolve stops Change from running the close or resolve
                // service again for a ticket that was already closed or resolved.
                if (ticketCurrentState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close)
                {
                    changeStateSettings.IsAfterClose = true;
                }
                else if (ticketCurrentState.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve || ticket.dHdTicketResolved.HasValue)
                {
                    changeStateSettings.IsAfterResolve = true;
                }

                // A running approval is ended before the move. With ad hoc approval, only the
                // still-pending NA items are canceled; otherwise the whole approval is canceled.
                if (ticket.ApprovalId != null)
                {
                    if (this.ticketStateRepository.IsAdHocApprovalEnabled(ticket.TicketStateId))
                    {
                        var ticketApprovalItems = this.ticketApprovalItemRepository.GetCurrent(ticket.iHdTicketId, tHdTicketApprovalItem.ApprovalResult.NA);
                        if (ticketApprovalItems.Any())
                        {
                            var ticketApprovalItemsIds = new List<int>();
                            ticketApprovalItemsIds = ticketApprovalItems.Select(x => x.iHdTicketApprovalItemId).ToList();
                            this.approvalService.CancelItems(ticket.iHdTicketId, ticketApprovalItemsIds);
                        }
                    }
                    else
                    {
                        this.approvalService.Cancel(ticket.iHdTicketId, true);
                    }
                }

                // Runs through a factory-created service with the system person as author, so the
                // full checks and special actions of Change apply.
                this.stateChangeServiceFactory.Create().Change(ticket.iHdTicketId, newState, this.personRepository.GetSystem().iPersonId, changeStateSettings);

            }
        }
    }
}
