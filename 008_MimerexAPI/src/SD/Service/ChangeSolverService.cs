/*
 * Reassigns a ticket's solver and solver group inside one transaction, where -1 means keep the
 * current value and null means clear it. Change resolves the requested values and falls back to
 * the old ones when the new person or group is gone. It then enforces section rights, may choose a
 * group's only member as the solver, and writes the ticket. After that it logs at most one system
 * act through LogAct, records history for each changed field, sends a notification, and raises
 * changed events through AddCustomEvents. For a ticket getting its first solver,
 * CheckAndProcessFirstSolverChange may move the state. The result is the new act's id, or 0 when
 * no act was logged.
 */
using static Mimerex.API.Common.Model.Database.ActOperation;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.tActKind;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Common.Model;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using Dapper.Contrib.Extensions;
using System;
using System.Linq;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Service for changing ticket Solver.
    /// </summary>
	class ChangeSolverService : Common.Service.ServiceBase, IChangeSolverService
	{
        private readonly IDbContext dbContext;
		private readonly ICurrentPersonService currentPersonService;

        private readonly ITicketRepository ticketRepository;
        private readonly IWebServiceContext webServiceContext;
        private readonly ISectionService sectionService;
        private readonly IPersonRepository personRepository;
        private readonly IPropertyRepository propertyRepository;

        private readonly IActService actService;
        private readonly ITicketService ticketService;

        private readonly ITicketStateRepository ticketStateRepository;
        private readonly IDocumentRepository documentRepository;
        /// <summary>
        /// Used only to create the state change service when a ticket gets its first solver.
        /// </summary>
        private readonly IStateChangeServiceFactory stateChangeServiceFactory;
        private readonly ITicketChangeService ticketChangeService;
        private readonly IRoleRepository roleRepository;
        private readonly INotificationServiceFactory notificationServiceFactory;
        private readonly IWebhookContext webhookContext;
        private readonly IPersonRightsService personRightsService;
        private readonly ISectionRightRepository sectionRightRepository;
        private readonly ITenantLogService tenantLogService;

        public ChangeSolverService(
            IDbContext dbContext,
            ICurrentPersonService currentPersonService,
			ITicketRepository ticketRepository,
            IWebServiceContext webServiceContext,
            ISectionService sectionService,
            IPersonRepository personRepository,
            IPropertyRepository propertyRepository,
            IActService actService,
            ITicketService ticketService,
            ITicketStateRepository ticketStateRepository,
            IDocumentRepository documentRepository,
            IStateChangeServiceFactory stateChangeServiceFactory,
            ITicketChangeService ticketChangeService,
            IRoleRepository roleRepository,
            INotificationServiceFactory notificationServiceFactory,
            IWebhookContext webhookContext,
            IPersonRightsService personRightsService,
            ISectionRightRepository sectionRightRepository,
            ITenantLogService tenantLogService)
        {
            this.dbContext = dbContext;
            this.currentPersonService = currentPersonService;
			this.ticketRepository = ticketRepository;
            this.webServiceContext = webServiceContext;
            this.sectionService = sectionService;
            this.personRepository = personRepository;
            this.propertyRepository = propertyRepository;
            this.actService = actService;
            this.ticketService = ticketService;
            this.ticketStateRepository = ticketStateRepository;
            this.documentRepository = documentRepository;
            this.stateChangeServiceFactory = stateChangeServiceFactory;
            this.ticketChangeService = ticketChangeService;
            this.roleRepository = roleRepository;
            this.notificationServiceFactory = notificationServiceFactory;
            this.webhookContext = webhookContext;
            this.personRightsService = personRightsService;
            this.sectionRightRepository = sectionRightRepository;
            this.tenantLogService = tenantLogService;
        }

        /// <inheritdoc />
        public int Change(
            int ticketId,
            int? solverId = -1,
            int? solverGroupId = -1,
            HtmlTextModel message = null,
            CostModel cost = null,
            int? authorId = null,
            Ticket.ChangeSolverFlags flags = Ticket.ChangeSolverFlags.None)
        {
			Log.Trace("{TicketId} {SolverId} {SolverGroupId} {Cost} {AuthorId} {Flags}",
            	ticketId, solverId, solverGroupId, cost, authorId, flags);

            // With both arguments at -1 the caller asked for nothing, so 0 is returned before a
            // transaction opens or the ticket is read.
            if (solverId == -1 && solverGroupId == -1)
            {
                return 0;
            }

			using (var scope = dbContext.GetScope())
			{
                scope.BeginTransaction();

                var ticket =
                    ticketRepository.GetById(ticketId)
                    ?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");

                var oldSolverId = ticket.liHdTicketSolverPersonId;
                var oldSolverGroupId = ticket.SolverGroupRoleId;

                // -1 keeps the ticket's current value, and any other value, null included,
                // replaces it. Example: solverId null with solverGroupId -1 clears the solver and
                // keeps the group.
                var newSolverId = solverId != -1 ? solverId : ticket.liHdTicketSolverPersonId;
                var newSolverGroupId = solverGroupId != -1 ? solverGroupId : ticket.SolverGroupRoleId;

                // if new solver is deleted or disabled - leave old solver
                if (newSolverId != null && newSolverId != oldSolverId && PersonDeletedOrDisabled(newSolverId.Value))
                {
                    // A missing, removed or disabled person is not assigned: after a warning in
                    // the diagnostics log the old solver stays, and no error is thrown.
                    tenantLogService.GetDiagnosticsLogger().Warn($"New solver with ID '{newSolverId}' can not be changed, he is deleted or disabled.");
                    newSolverId = oldSolverId;
                }
                // if new solver group is deleted or disabled - leave old solver group
                if (newSolverGroupId != null && newSolverGroupId != oldSolverGroupId && GroupDeleted(newSolverGroupId.Value))
                {
                    // The same fallback applies to groups; GroupDeleted treats a missing role, or
                    // one whose id differs from the requested id, as deleted.
                    tenantLogService.GetDiagnosticsLogger().Warn($"New solver group with ID '{newSolverGroupId}' can not be changed, it is deleted or disabled.");
                    newSolverGroupId = oldSolverGroupId;
                }

                // Returning here skips the commit and everything below, so no act, history entry
                // or event is produced and 0 is returned.
                if (newSolverId == oldSolverId && newSolverGroupId == oldSolverGroupId)
                {
                    return 0;
                }

                // The group rules run before the solver's right check, so a solver cleared or
                // chosen here is the one validated below.
                if (newSolverGroupId != null)
                {
                    // we can set solver group only if it has SectionSolver right in this section
                    if (!sectionRightRepository.IsSolverGroup(newSolverGroupId.Value, ticket.liHdTicketHdSectionId))
                        throw new MissingPermissionException($"New solver group with ID {newSolverGroupId} does not have permission to take ticket {ticketId}.");

                    // If solver is set, but not in desired group then clear solver
                    if (newSolverId != null && !personRepository.IsMemberOfGroup(newSolverId.Value, newSolverGroupId.Value))
                    {
                        // The group alone then holds the ticket, unless the single-member rule
                        // below fills in a solver again.
                        newSolverId = null;
                    }

                    // if new solver is not provided OR is not member of solver group -> set solver if group has only one member 
                    var members = roleRepository.GetMembers(newSolverGroupId.Value);
                    // Example: group 7 whose only member is person 42, with no solver given or
                    // with a solver outside group 7, ends with person 42 as solver. A group with
                    // zero or several members leaves the solver empty.
                    if (newSolverId == null && members.Count() == 1)
                    {
                        newSolverId = members.First().iPersonId;
                    }
                }

                // new solver must have exceptional solver or better right in given section
                if (newSolverId != null &&
                    !personRightsService.HaveTicketRole(
                        newSolverId.Value,
                        sectionId: ticket.liHdTicketHdSectionId,
                        roles: TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager | TicketRoles.SectionExceptionalSolver))
                {
                    // Any one of the four section roles is enough. The error shows the person's
                    // name, or the raw id when the person can't be loaded.
                    var person = personRepository.GetById(newSolverId.Value);
                    throw new MissingPermissionException($"Solver {person?.sPerson ?? newSolverId.ToString()} does not have permission to take ticket {ticketId}.");
                }

                if (newSolverId != oldSolverId)
                {
                    // The solver order is reset only when the solver really changes; the group id
                    // below is written every time.
                    ticket.liHdTicketSolverPersonId = newSolverId;
                    ticket.iHdTicketSolverOrder = null;
                }

                ticket.SolverGroupRoleId = newSolverGroupId;
                ticketRepository.Update(ticket);

                ticketRepository.UpdateFts(ticketId);
                
                tAct systemAct = null;
                // With LogAsSystemPerson the act is authored by the system person, otherwise by
                // authorId, and LogAct uses the current person when that is null. The history
                // entries below ignore this flag.
                int? loggingPersonId = flags.HasFlag(Ticket.ChangeSolverFlags.LogAsSystemPerson) ? personRepository.GetSystem().iPersonId : authorId;

                // A null message becomes an empty one, so LogAct and the notification can read
                // Plaintext and HtmlText directly.
                message ??= new HtmlTextModel(string.Empty);

                // At most one act is logged. A solver act is logged when a different non-null
                // solver was set. Otherwise a group act is logged when the ticket ends with a
                // group. Otherwise a return-to-main-solver act is logged unless
                // DontLogAssignToMainSolver is set. That last branch is also reached when the
                // solver is unchanged and the group was cleared.
                if (newSolverId != null && newSolverId != oldSolverId)
                {
                    // solver assign/change
                    systemAct = LogAct(ticket, newSolverId, null, message, cost, loggingPersonId);
                }
                else if (newSolverGroupId != null)
                {
                    // solver group assign/change
                    systemAct = LogAct(ticket, null, newSolverGroupId, message, cost, loggingPersonId);
                }
                else if (!flags.HasFlag(Ticket.ChangeSolverFlags.DontLogAssignToMainSolver))
                {
                    // return to main solver (if not logging and there is no new solver => clearing the solver and returning to main)
                    systemAct = LogAct(ticket, null, null, message, cost, loggingPersonId);
                }

                if (newSolverGroupId != oldSolverGroupId)
                {
                    // One history entry is written per field that actually changed, authored by
                    // authorId when given, otherwise by the current person.
                    ticketChangeService.NewChange(
                        ticketId: ticket.iHdTicketId, 
                        authorPersonId: authorId ?? currentPersonService.Get().iPersonId,
                        fieldName: nameof(tHdTicket.SolverGroupRoleId), 
                        oldValue: oldSolverGroupId, 
                        newValue: newSolverGroupId);
                }

                if (newSolverId != oldSolverId)
                {
                    ticketChangeService.NewChange(
                        ticketId: ticket.iHdTicketId,
                        authorPersonId: authorId ?? currentPersonService.Get().iPersonId,
                        fieldName: nameof(tHdTicket.liHdTicketSolverPersonId),
                        oldValue: oldSolverId,
                        newValue: newSolverId);
                }

                // A notification goes out only when an act was created and DontSendNotification is
                // not set; null solver and group ids are passed as 0.
                if (!flags.HasFlag(Ticket.ChangeSolverFlags.DontSendNotification) && systemAct != null)
                {
                    var notificationService = notificationServiceFactory.Create();
                    notificationService.NotifyOnTicketPassed(systemAct.iActId, oldSolverId.GetValueOrDefault(), newSolverId.GetValueOrDefault(), oldSolverGroupId.GetValueOrDefault(), newSolverGroupId.GetValueOrDefault(), message.Plaintext, message.HtmlText, authorId);
                }

                // Send Ticket.Updated event (or any other custom event type registered in subscriber which gets this change) when solver group or solver has been changed

                if (newSolverGroupId != oldSolverGroupId)
                {
                    // Events are raised per changed field, so changing both solver and group adds
                    // two events to each of the web service and webhook contexts.
                    AddCustomEvents(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.SolverGroupRoleId)}", authorId);
                }

                if (newSolverId != oldSolverId)
                {
                    AddCustomEvents(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.liHdTicketSolverPersonId)}", authorId);
                }

				// If ticket is in state behavior NEW and new solver is set, the state should react to it. 
				// (state will change to "Assigned [processing]" if there is no defined behavior that should instead react to current behavior NEW).
                if (oldSolverId == null && newSolverId.GetValueOrDefault(-1) != -1)
                {
                    // Runs only when the ticket had no solver and now has one; a null authorId
                    // reaches the state change as 0.
                    CheckAndProcessFirstSolverChange(ticket, authorId.GetValueOrDefault(), flags);
                }

                // The commit follows the state change, so the assignment and any state transition
                // are committed together.
                scope.CommitTransaction();

                return systemAct != null ? systemAct.iActId : 0;
            }
        }

        /// <summary>
        /// Creates system act notifying the users about assigning ticket to solver and logs it.
        /// </summary>
        /// <param name="ticket"> Ticket to log the act to.</param>
        /// <param name="newSolverId"> Id of new solver. </param>
        /// <param name="message"> Text of the message. Can be empty. </param>
        /// <param name="cost"> Model of the cost. If <paramref name="cost"/> is <c>null</c> the act will not have any cost.</param>
        private tAct LogAct(tHdTicket ticket, int? newSolverId, int? newSolverGroupId, HtmlTextModel message, CostModel cost, int? authorPersonId)
        {
            Log.Trace("{NewSolverId} {NewSolverGroupId} {AuthorPersonId}", newSolverId, newSolverGroupId, authorPersonId);

            // The section's language selects every localized string below, and the message's
            // attachments are saved to the database before the act refers to them.
            var languageCode = sectionService.GetTicketSectionLanguage(ticket.iHdTicketId);

            message.SaveAttachmentsToDB(dbContext, documentRepository);

            string subject;
            string actNameKey;
            ActOperationId actOperation;
            // The subject is the localized assignment label with the solver's or group's name,
            // followed by a message-for-solver label only when the message has non-blank text. A
            // return to the main solver gets a subject only when a message is present.
            if (newSolverId != null)
            {
                actOperation = ActOperationId.AssignedToSolver;
                actNameKey = Localization.ResourceManager.GetString(nameof(Localization.AssignedToSolver), languageCode);
                var person = personRepository.GetById(newSolverId.Value);
                subject = Localization.ResourceManager.GetString(nameof(Localization.AssignedToSolver), languageCode) + ": " + person.sPerson;

                if (!string.IsNullOrWhiteSpace(message.Plaintext))
                {
                    subject += "<br>" + Localization.ResourceManager.GetString(nameof(Localization.MessageForSolver), languageCode) + ":";
                }
            }
            else if (newSolverGroupId != null)
            {
                actOperation = ActOperationId.AssignedToSolver;
                actNameKey = Localization.ResourceManager.GetString(nameof(Localization.AssignedToSolverGroup), languageCode);
                var group = roleRepository.GetById(newSolverGroupId.Value);
                subject = Localization.ResourceManager.GetString(nameof(Localization.AssignedToSolverGroup), languageCode) + ": " + group.sRole;

                if (!string.IsNullOrWhiteSpace(message.Plaintext))
                {
                    subject += "<br>" + Localization.ResourceManager.GetString(nameof(Localization.MessageForSolver), languageCode) + ":";
                }
            }
            else
            {
                actOperation = ActOperationId.ReturnedToOperator;
                actNameKey = Localization.ResourceManager.GetString(nameof(Localization.ReturnedToMainSolver), languageCode);
                if (!string.IsNullOrWhiteSpace(message.Plaintext))
                {
                    subject = Localization.ResourceManager.GetString(nameof(Localization.MessageForMainSolver), languageCode) + ":";
                }
                else
                {
                    subject = string.Empty;
                }
            }

            subject = HtmlUtils.AddDefaultStyleTags(subject, propertyRepository);

            // The styled subject is inserted at the start of the message's HTML body, and the
            // attachments are carried over as they are.
            var actMessage =
                new HtmlTextModel(
                    StringLib.InsertAtStartToHtmlWithBody(subject, message.HtmlText),
                    message.Attachments);

            // A given authorPersonId is loaded from the repository, otherwise the current person
            // is the author. The act's solver is null for group and return-to-main acts.
            var author = authorPersonId != null ? personRepository.GetById(authorPersonId.Value) : currentPersonService.Get();
            var newSolver = newSolverId != null ? personRepository.GetById(newSolverId.Value) : null;

            // The cost is attached as given, possibly null; the act is hidden from the requester
            // and created with rights ignored.
            var actCreateSettings = new ActCreateSettings(){ Cost = cost, ActOperation = actOperation, ShowToRequester = false, IgnoreRights = true };

            return actService.Create(
                ticket,
                actNameKey,
                actMessage,
                author,
                newSolver,
                ActKind.Process,
                actCreateSettings);
        }

        /// <summary>
        /// Moves a ticket to the first available state with the AssignedWithCheck behaviour. It
        /// stops when DontCheckFirstSolverChange is set, when the current state's behaviour is not
        /// New, when an approval is in progress, or when no such state is available.
        /// </summary>
        private void CheckAndProcessFirstSolverChange(tHdTicket ticket, int authorId, Ticket.ChangeSolverFlags flags)
        {
            if (flags.HasFlag(Ticket.ChangeSolverFlags.DontCheckFirstSolverChange) || !IsNewTicket(ticket) || ticketService.IsApprovalInProgress(ticket))
            {
                return;
            }

            var assignedTicketState = ticketStateRepository.GetAvailable(ticket).FirstOrDefault(state => state.TicketStateBehaviorId == TicketStateBehavior.AssignedWithCheck);

            if (assignedTicketState == null)
            {
                return;
            }

            // The transition may not change the solver group. IgnoreRequiredColumns also turns on
            // IgnoreRights, so a forced assignment skips both required-field and rights checks.
            var stateChangeSettings = new ChangeTicketStateSettingsModel { SolverGroupChangeEnabled = false };
            if (flags.HasFlag(Ticket.ChangeSolverFlags.IgnoreRequiredColumns))
            {
                stateChangeSettings.IgnoreRequiredColumns = true;
                stateChangeSettings.IgnoreRights = true;
            }

            stateChangeServiceFactory.Create().Change(
                ticket.iHdTicketId,
                assignedTicketState.id,
                authorId,
                stateChangeSettings);
        }

        private bool IsNewTicket(tHdTicket ticket)
        {
            // The state is read with the current person's locale id, but only its behaviour id is
            // compared.
            return ticketStateRepository.GetById(ticket.TicketStateId, currentPersonService.GetLocaleId()).TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.New;
        }

        private void AddCustomEvents(tHdTicket ticket, string changedField, int? authorId)
        {
            // Both subscriber channels receive the same field name and author.
            webServiceContext.Events.AddTicketChangedEvent(ticket, changedField, authorId);
            webhookContext.Events.AddTicketChangedEvent(ticket, changedField, authorId);
        }

        private bool PersonDeletedOrDisabled(int solverId)
        {
            var person = personRepository.GetById(solverId);
            if (person == null)
            {
                // A solver id that no longer resolves to a person counts as deleted.
                return true;
            }

            return person.dPersonRemoved.HasValue || person.bPersonAccountDisabled;
        }

        private bool GroupDeleted(int groupId)
        {
            var group = roleRepository.GetById(groupId);
            if (group == null)
            {
                return true;
            }

            // A returned role whose id differs from the requested one is treated the same as a
            // missing role.
            return group.iRoleId != groupId;
        }
    }
}
