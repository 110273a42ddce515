/*
 * Reassigns a ticket's solver person and solver group in one database transaction, then records
 * the reassignment. Change works out the requested values against the current ones. It falls back
 * to the old value when a new person is missing, removed or disabled, or when a new group fails
 * GroupDeleted, and it checks section rights before writing the ticket. It then logs one act
 * through LogAct, writes field-change history, sends a notification and queues web-service and
 * webhook events. When the ticket had neither solver nor group before,
 * CheckAndProcessFirstSolverChange may move a ticket still in a New-behavior state to a
 * Resolve-behavior state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Exceptions;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Context;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model;

using static Mimerex.API.Resources.Localization;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class ChangeSolverService : ServiceBase, IChangeSolverService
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
        private readonly IStateChangeServiceFactory stateChangeServiceFactory;
        private readonly ITicketChangeService ticketChangeService;
        private readonly IRoleRepository roleRepository;
        private readonly INotificationServiceFactory notificationServiceFactory;
        private readonly IWebhookContext webhookContext;
        private readonly IPersonRightsService personRightsService;
        private readonly ISectionRightRepository sectionRightRepository;
        private readonly ITenantLogService tenantLogService;

        public ChangeSolverService(IDbContext dbContext, ICurrentPersonService currentPersonService, ITicketRepository ticketRepository, IWebServiceContext webServiceContext, ISectionService sectionService, IPersonRepository personRepository,
            IPropertyRepository propertyRepository, IActService actService, ITicketService ticketService, ITicketStateRepository ticketStateRepository, IDocumentRepository documentRepository,
            IStateChangeServiceFactory stateChangeServiceFactory, ITicketChangeService ticketChangeService, IRoleRepository roleRepository, INotificationServiceFactory notificationServiceFactory, 
            IWebhookContext webhookContext, IPersonRightsService personRightsService, ISectionRightRepository sectionRightRepository, ITenantLogService tenantLogService)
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

        /// <summary>
        /// An argument of -1 means "keep the current value", while null means "clear it". The
        /// result is the id of the created act, or 0 when nothing changed or no act was logged. For
        /// example, solverId 5 with solverGroupId -1 keeps the ticket's group and only tries to
        /// assign person 5.
        /// </summary>
        public int Change(int ticketId, int? solverId = -1, int? solverGroupId = -1, HtmlTextModel message = null, CostModel cost = null, int? authorId = null, Ticket.ChangeSolverFlags flags = Ticket.ChangeSolverFlags.None)
        {
            Log.Trace("{TicketId} {SolverId} {SolverGroupId} {Cost} {AuthorId} {Flags}", ticketId, solverId, solverGroupId, cost, authorId, flags);

            // Neither value was supplied, so the method returns before any scope or transaction is
            // opened.
            if (solverId == -1 && solverGroupId == -1)
            {
                return 0;
            }

            using (IConnectionScope connectionScope = dbContext.GetScope())
            {
                // Every read and write below, including the calls into the act, change,
                // notification and state services, happens before CommitTransaction at the end of
                // this scope.
                connectionScope.BeginTransaction();

                tHdTicket ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");
                var oldSolverId = ticket.liHdTicketSolverPersonId;
                var oldSolverGroupId = ticket.SolverGroupRoleId;
                // The -1 sentinel is replaced by the ticket's stored value here, so from this
                // point on actual* holds the intended final assignment, where null means none.
                var actualSolverId = solverId != -1 ? solverId : ticket.liHdTicketSolverPersonId;
                var actualSolverGroupId = solverGroupId != -1 ? solverGroupId : ticket.SolverGroupRoleId;

                // A replacement solver who cannot be loaded, was removed or has a disabled account
                // is ignored with a warning instead of failing the call. An unchanged solver is
                // not rechecked.
                if (actualSolverId is not null && actualSolverId != oldSolverId && PersonDeletedOrDisabled(actualSolverId.Value))
                {
                    tenantLogService.GetDiagnosticsLogger().Warn($"New solver with ID '{actualSolverId}' can not be changed, he is deleted or disabled.");
                    actualSolverId = oldSolverId;
                }

                // A new group that GroupDeleted rejects is likewise dropped with a warning, and
                // the old group is kept.
                if (actualSolverGroupId is not null && actualSolverGroupId != oldSolverGroupId && GroupDeleted(actualSolverGroupId.Value))
                {
                    tenantLogService.GetDiagnosticsLogger().Warn($"New solver group with ID '{actualSolverGroupId}' can not be changed, it is deleted or disabled.");
                    actualSolverGroupId = oldSolverGroupId;
                }

                // After the fallbacks the request may amount to no change, and the method returns
                // 0 without updating anything. For example, solverId 7 where person 7 is disabled,
                // with group -1, ends here.
                if (actualSolverId == oldSolverId && actualSolverGroupId == oldSolverGroupId)
                {
                    return 0;
                }

                if (actualSolverGroupId is not null)
                {
                    // The group must be a solver group of the ticket's section; otherwise the
                    // whole call throws.
                    if (!sectionRightRepository.IsSolverGroup(actualSolverGroupId.Value, ticket.liHdTicketHdSectionId))
                    {
                        throw new MissingPermissionException($"New solver group with ID {actualSolverGroupId} does not have permission to take ticket {ticketId}.");
                    }
                    // A solver who is not a member of the chosen group is dropped, which leaves
                    // the ticket assigned to the group only.
                    if (actualSolverId is not null && !personRepository.IsMemberOfGroup(actualSolverId.Value, actualSolverGroupId.Value))
                    {
                        actualSolverId = null;
                    }
                    var groupMembers = roleRepository.GetMembers(actualSolverGroupId.Value, false, false, false, true);
                    // With no person chosen and exactly one returned member, that member becomes
                    // the solver. With zero or several members the ticket stays with the group
                    // alone.
                    if (actualSolverId is null && groupMembers.Count() == 1)
                    {
                        actualSolverId = groupMembers.First().iPersonId;
                    }
                }

                // Whoever ends up as solver, including a member picked from the group, must hold a
                // section solver, operator, manager or exceptional-solver role in the ticket's
                // section.
                if (actualSolverId is not null && !personRightsService.HaveTicketRole(actualSolverId.Value, null, ticket.liHdTicketHdSectionId,
                    TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager | TicketRoles.SectionExceptionalSolver))
                {
                    // The error names the person, or falls back to the numeric id if the person
                    // cannot be loaded.
                    throw new MissingPermissionException($"Solver {personRepository.GetById(actualSolverId.Value)?.sPerson ?? actualSolverId.ToString()} does not have permission to take ticket {ticketId}.");
                }

                // The solver order is reset only when the person actually changes. The group is
                // written unconditionally because it may be the only change.
                if (actualSolverId != oldSolverId)
                {
                    ticket.liHdTicketSolverPersonId = actualSolverId;
                    ticket.iHdTicketSolverOrder = null;
                }
                ticket.SolverGroupRoleId = actualSolverGroupId;
                ticketRepository.Update(ticket);
                ticketRepository.UpdateFts(ticketId);

                tAct act = null;
                // With LogAsSystemPerson the act is authored by the system person. The change
                // history and events below still use authorId.
                int? logAuthorId = flags.HasFlag(Ticket.ChangeSolverFlags.LogAsSystemPerson) ? personRepository.GetSystem().iPersonId : authorId;

                // A missing message becomes an empty one, so LogAct and the notification can read
                // Plaintext and HtmlText without null checks.
                message ??= new HtmlTextModel(string.Empty, null);

                // At most one act is logged. A newly assigned person wins over the group, and the
                // group is used even if only the person was cleared. Only when both end up null is
                // a return-to-main-solver act written, and that is skipped when
                // DontLogAssignToMainSolver is set.
                if (actualSolverId is not null && actualSolverId != oldSolverId)
                {
                    act = LogAct(ticket, actualSolverId, null, message, cost, logAuthorId);
                }
                else if (actualSolverGroupId is not null)
                {
                    act = LogAct(ticket, null, actualSolverGroupId, message, cost, logAuthorId);
                }
                else if (!flags.HasFlag(Ticket.ChangeSolverFlags.DontLogAssignToMainSolver))
                {
                    act = LogAct(ticket, null, null, message, cost, logAuthorId);
                }

                if (actualSolverGroupId != oldSolverGroupId)
                {
                    // History is attributed to authorId, or to the current person when authorId is
                    // null.
                    ticketChangeService.NewChange(ticket.iHdTicketId, authorId ?? currentPersonService.Get().iPersonId, nameof(tHdTicket.SolverGroupRoleId), oldSolverGroupId, actualSolverGroupId);
                }

                if (actualSolverId != oldSolverId)
                {
                    ticketChangeService.NewChange(ticket.iHdTicketId, authorId ?? currentPersonService.Get().iPersonId, nameof(tHdTicket.liHdTicketSolverPersonId), oldSolverId, actualSolverId);
                }

                // The notification carries the act id, so none is sent when no act was logged.
                // Null ids are passed as 0.
                if (!flags.HasFlag(Ticket.ChangeSolverFlags.DontSendNotification) && act is not null)
                {
                    notificationServiceFactory.Create().NotifyOnTicketPassed(act.iActId, oldSolverId ?? 0, actualSolverId ?? 0, oldSolverGroupId ?? 0, actualSolverGroupId ?? 0, message.Plaintext, message.HtmlText, authorId);
                }

                // Events are raised per changed field, so a call that changes both person and
                // group queues two events on each context.
                if (actualSolverGroupId != oldSolverGroupId)
                {
                    AddCustomEvents(ticket, "tHdTicket.SolverGroupRoleId", authorId);
                }

                if (actualSolverId != oldSolverId)
                {
                    AddCustomEvents(ticket, "tHdTicket.liHdTicketSolverPersonId", authorId);
                }

                // This runs only when the ticket had neither a solver nor a group before this
                // call, that is, on its first assignment.
                if (!oldSolverGroupId.HasValue && !oldSolverId.HasValue)
                {
                    // A null authorId is passed on as 0.
                    CheckAndProcessFirstSolverChange(ticket, authorId.GetValueOrDefault(), flags);
                }

                connectionScope.CommitTransaction();

                return act?.iActId ?? 0;
            }
        }

        /// <summary>
        /// Builds a header and description localized to the ticket section's language and puts them
        /// in front of the caller's HTML message. It then creates a process act that is hidden from
        /// the requester and skips rights checks. Attachments are saved to the database first,
        /// before the act that carries them is created.
        /// </summary>
        private tAct LogAct(tHdTicket ticket, int? newSolverId, int? newSolverGroupId, HtmlTextModel message, CostModel cost, int? authorPersonId)
        {
            Log.Trace("{NewSolverId} {NewSolverGroupId} {AuthorPersonId}", newSolverId, newSolverGroupId, authorPersonId);
            var ticketSectionLanguage = sectionService.GetTicketSectionLanguage(ticket.iHdTicketId);
            message.SaveAttachmentsToDB(dbContext, documentRepository);

            string actDescription, actHeader; ActOperation.ActOperationId actId;
            if (newSolverId.HasValue)
            {
                actId = ActOperation.ActOperationId.AssignedToSolver;
                actHeader = ResourceManager.GetString("AssignedToSolver", ticketSectionLanguage);
                var solver = personRepository.GetById(newSolverId.Value);
                // For example, the description becomes the localized "AssignedToSolver" text, a
                // colon and the solver's name, followed by a message label line only when the
                // message has visible text.
                actDescription = $"{ResourceManager.GetString("AssignedToSolver", ticketSectionLanguage)}: {solver.sPerson}";
                if (!string.IsNullOrWhiteSpace(message.Plaintext))
                {
                    actDescription += $"<br>{ResourceManager.GetString("MessageForSolver", ticketSectionLanguage)}:";
                }
            }
            else if (newSolverGroupId.HasValue)
            {
                actId = ActOperation.ActOperationId.AssignedToSolver;
                actHeader = ResourceManager.GetString("AssignedToSolverGroup", ticketSectionLanguage);
                var solverGroup = roleRepository.GetById(newSolverGroupId.Value);
                actDescription = $"{ResourceManager.GetString("AssignedToSolverGroup", ticketSectionLanguage)}: {solverGroup.sRole}";
                if (!string.IsNullOrWhiteSpace(message.Plaintext))
                {
                    actDescription += $"<br>{ResourceManager.GetString("MessageForSolver", ticketSectionLanguage)}:";
                }
            }
            else
            {
                // With neither a person nor a group, the act is a return to the operator. Its
                // description is only the message label, or empty when the message has no text.
                actId = ActOperation.ActOperationId.ReturnedToOperator;
                actHeader = ResourceManager.GetString("ReturnedToMainSolver", ticketSectionLanguage);
                actDescription = !string.IsNullOrWhiteSpace(message.Plaintext) ? $"{ResourceManager.GetString("MessageForMainSolver", ticketSectionLanguage)}:" : string.Empty;
            }
            // Default style tags wrap the description before it is inserted at the start of the
            // message's HTML body. The message's attachments are carried over to the new model.
            actDescription = HtmlUtils.AddDefaultStyleTags(actDescription, propertyRepository);
            var htmlTextModel = new HtmlTextModel(StringLib.InsertAtStartToHtmlWithBody(actDescription, message.HtmlText), message.Attachments);

            // Without an author id, the current person authors the act.
            var authorPerson = authorPersonId.HasValue ? personRepository.GetById(authorPersonId.Value) : currentPersonService.Get();
            var actCreateSettings = new ActCreateSettings { Cost = cost, ActOperation = actId, ShowToRequester = false, IgnoreRights = true };
            // The solver person is loaded again here and passed to the act only for person
            // assignments; group and return acts get null.
            var solverPerson = newSolverId.HasValue ? personRepository.GetById(newSolverId.Value) : null;
            var act = actService.Create(ticket, actHeader, htmlTextModel, authorPerson, solverPerson, tActKind.ActKind.Process, actCreateSettings);
            return act;
        }

        private void CheckAndProcessFirstSolverChange(tHdTicket ticket, int authorId, Ticket.ChangeSolverFlags flags)
        {
            // The step is skipped when DontCheckFirstSolverChange is set, when the ticket is not
            // in a New-behavior state, or while an approval is in progress.
            if (flags.HasFlag(Ticket.ChangeSolverFlags.DontCheckFirstSolverChange) || !IsNewTicket(ticket) || ticketService.IsApprovalInProgress(ticket))
            {
                return;
            }

            // The first available state for the ticket whose behavior is Resolve is chosen. If
            // there is none, nothing happens.
            TicketState solvingState = ticketStateRepository.GetAvailable(ticket).FirstOrDefault(state =>
                state.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Resolve);

            if (solvingState is null)
            {
                return;
            }

            // The state change runs with solver-group change disabled. IgnoreRequiredColumns also
            // turns off rights checks for that change.
            var settings = new ChangeTicketStateSettingsModel
            {
                SolverGroupChangeEnabled = false
            };
            if (flags.HasFlag(Ticket.ChangeSolverFlags.IgnoreRequiredColumns))
            {
                settings.IgnoreRequiredColumns = true;
                settings.IgnoreRights = true;
            }
            // A new state change service is created from the factory for each call.
            stateChangeServiceFactory.Create().Change(ticket.iHdTicketId, solvingState.id, authorId, settings);
        }

        private bool IsNewTicket(tHdTicket ticket)
        {
            // The ticket's current state is loaded in the current person's locale, and only its
            // behavior id is compared.
            return ticketStateRepository.GetById(ticket.TicketStateId, currentPersonService.GetLocaleId()).TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.New;
        }

        /// <summary>
        /// Each changed field is reported to both the web-service and the webhook event
        /// collections.
        /// </summary>
        private void AddCustomEvents(tHdTicket ticket, string changedField, int? authorId)
        {
            webServiceContext.Events.AddTicketChangedEvent(ticket, changedField, authorId);
            webhookContext.Events.AddTicketChangedEvent(ticket, changedField, authorId);
        }

        private bool PersonDeletedOrDisabled(int solverId)
        {
            // A person who cannot be loaded counts as deleted.
            var solver = personRepository.GetById(solverId);
            if (solver is null)
            {
                return true;
            }
            return solver.dPersonRemoved is not null || solver.bPersonAccountDisabled;
        }

        private bool GroupDeleted(int groupId)
        {
            // A role that cannot be loaded counts as deleted.
            var role = roleRepository.GetById(groupId);
            if (role is null)
            {
                return true;
            }
            return role.iRoleId != groupId;
        }
    }
}
