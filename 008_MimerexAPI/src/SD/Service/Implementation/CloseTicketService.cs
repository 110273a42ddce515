/*
 * Closes a ticket inside one transaction. It checks the author's rights unless IgnoreRights is
 * set, and it assigns the author as solver when the ticket has none and the author holds a section
 * solving role. It then stamps who closed the ticket and when, and clears any internal target.
 * Unless DontCallChangeState is set, it finally moves the ticket to the section's Close-behavior
 * state. The solver change and the state change both run before CommitTransaction.
 */
using System;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Context;
using Mimerex.API.Resources.NLog;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.Context.DB;

using static Mimerex.API.Resources.Localization;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class CloseTicketService : ServiceBase, ICloseTicketService
    {
        private readonly IDbContext dbContext;
        private readonly IWebServiceContext webServiceContext;
        private readonly ITicketRepository ticketRepository;
        private readonly ITicketChangeService ticketChangeService;
        private readonly IStateChangeService stateChangeService;
        private readonly IPersonRightsService personRightsService;
        private readonly IChangeSolverService solverChangeService;
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly IWebhookContext webhookContext;
        private readonly IPersonRepository personRepository;
        private readonly ICurrentPersonService currentPersonService;

        public CloseTicketService(IDbContext dbContext, IWebServiceContext webServiceContext, ITicketRepository ticketRepository,
            ITicketChangeService ticketChangeService, IStateChangeService stateChangeService, IPersonRightsService personRightsService,
            IChangeSolverService solverChangeService, ITicketStateRepository ticketStateRepository, IWebhookContext webhookContext,
            IPersonRepository personRepository, ICurrentPersonService currentPersonService)
        {
            this.dbContext = dbContext;
            this.webServiceContext = webServiceContext;
            this.ticketRepository = ticketRepository;
            this.ticketChangeService = ticketChangeService;
            this.stateChangeService = stateChangeService;
            this.personRightsService = personRightsService;
            this.solverChangeService = solverChangeService;
            this.ticketStateRepository = ticketStateRepository;
            this.webhookContext = webhookContext;
            this.personRepository = personRepository;
            this.currentPersonService = currentPersonService;
        }

        /// <summary>
        /// Throws ArgumentException for an unknown ticket and ValidationException when rights are
        /// missing. Either way the transaction is not committed.
        /// </summary>
        public void Close(int ticketId, int authorPersonId, Ticket.CloseFlags flags = Ticket.CloseFlags.None)
        {
            Log.Trace("{TicketId} {AuthorPersonId} {Flags}", ticketId, authorPersonId, flags);

            using IConnectionScope connectionScope = dbContext.GetScope();
            connectionScope.BeginTransaction();

            tHdTicket ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");
            ValidateRights(ticketId, authorPersonId, flags);
            var solverId = ticket.liHdTicketSolverPersonId;
            // The system person is never auto-assigned, and a solver is set only when the ticket
            // has none.
            if (!solverId.HasValue && !personRepository.IsSystem(authorPersonId)
                && personRightsService.HaveTicketRole(authorPersonId, null, ticket.liHdTicketHdSectionId, TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager | TicketRoles.SectionExceptionalSolver))
            {
                // The -1 keeps the current solver group. First-solver processing and notifications
                // are suppressed, so this assignment does not by itself move the ticket to a
                // Resolve state or notify anyone.
                solverChangeService.Change(ticket.iHdTicketId, authorPersonId, -1, null, null, authorPersonId, Ticket.ChangeSolverFlags.DontCheckFirstSolverChange | Ticket.ChangeSolverFlags.DontSendNotification);
                // The ticket is reloaded, so the update below starts from the ticket as saved by
                // Change, including the new solver.
                ticket = ticketRepository.GetById(ticket.iHdTicketId);
            }

            ticket.ClosedByPersonId = authorPersonId;
            // The close date is stored in UTC.
            ticket.ClosedDate = DateTime.UtcNow;
            // The internal target is cleared on the entity here and is persisted by the Update
            // that follows.
            CancelInternalTarget(ticket, authorPersonId);

            ticketRepository.Update(ticket);

            /* Call change state only when is allowed */
            if (!flags.HasFlag(Ticket.CloseFlags.DontCallChangeState))
            {
                // IsAfterClose marks this state change as following a close. IgnoreRights is
                // passed on only when the caller set it.
                var settings = new ChangeTicketStateSettingsModel { IsAfterClose = true };
                if (flags.HasFlag(Ticket.CloseFlags.IgnoreRights))
                {
                    settings.IgnoreRights = true;
                }
                // The Close-behavior state is looked up for the ticket's section in the current
                // person's locale.
                var closeState = ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Close, ticket.liHdTicketHdSectionId, currentPersonService.GetLocaleId());
                stateChangeService.Change(ticket.iHdTicketId, closeState.id, authorPersonId, settings);
            }

            connectionScope.CommitTransaction();
        }

        /// <summary>
        /// Closing needs a section solver, operator or manager role, or the ticket's solver or
        /// solver-group-member role for this ticket. IgnoreRights skips the check entirely.
        /// </summary>
        private void ValidateRights(int ticketId, int authorPersonId, Ticket.CloseFlags flags)
        {
            if (flags.HasFlag(Ticket.CloseFlags.IgnoreRights))
            {
                return;
            }

            if (!personRightsService.HaveTicketRole(authorPersonId, ticketId, null,
                TicketRoles.SectionSolver | TicketRoles.SectionOperator
                | TicketRoles.SectionManager | TicketRoles.TicketSolver | TicketRoles.TicketSolverGroupMember))
            {
                throw new ValidationException(DontHavePermissionToClose);
            }
        }

        /// <summary>
        /// When an internal target is set, the old target and deadline are recorded as changes to
        /// null, both fields are cleared, and events are raised. The caller is responsible for
        /// persisting the ticket. A null or empty target returns early and leaves the deadline
        /// untouched.
        /// </summary>
        private void CancelInternalTarget(tHdTicket ticket, int authorPersonId)
        {
            if (string.IsNullOrEmpty(ticket.InternalTarget))
            {
                return;
            }

            ticketChangeService.NewChange(ticket.iHdTicketId, authorPersonId, "InternalTarget", ticket.InternalTarget, null);
            ticketChangeService.NewChange(ticket.iHdTicketId, authorPersonId, "InternalTargetDeadline", ticket.InternalTargetDeadline, null);

            ticket.InternalTarget = null;
            ticket.InternalTargetDeadline = null;
            webServiceContext.Events.AddTicketChangedEvent(ticket, "tHdTicket.InternalTarget", authorPersonId);
            webServiceContext.Events.AddTicketChangedEvent(ticket, "tHdTicket.InternalTargetDeadline", authorPersonId);
            // The webhook context gets both fields in one event, while the web-service context
            // gets one event per field.
            webhookContext.Events.AddTicketChangedEvent(ticket, new[] { "tHdTicket.InternalTarget", "tHdTicket.InternalTargetDeadline" }, authorPersonId);
        }
    }
}
