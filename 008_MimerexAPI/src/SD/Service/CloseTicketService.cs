/*
 * Closes a ticket inside one database transaction. It loads the ticket and checks the author's
 * rights unless told to ignore them. If the ticket has no solver and the author is not the system
 * person, it runs a solver change for the author when they hold a section role. It then stamps who
 * closed the ticket and when, clears any internal target with change records and events, and saves
 * the ticket. Unless suppressed by a flag, it finally moves the ticket to the section's
 * close-behavior state.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;
using System;
using static Mimerex.API.Common.Model.Database.TicketState;
using static Mimerex.API.SD.Ticket;

namespace Mimerex.API.SD.Service
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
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
        /// Flags combine. IgnoreRights skips the permission check and is passed on to the state
        /// change, while DontCallChangeState leaves the ticket's state untouched. An exception
        /// thrown anywhere before the last line skips the commit.
        /// </summary>
        public void Close(int ticketId, int authorPersonId, CloseFlags flags = CloseFlags.None)
        {
            Log.Trace("{TicketId} {AuthorPersonId} {Flags}", ticketId, authorPersonId, flags);

            using var scope = dbContext.GetScope();
            scope.BeginTransaction();

            // An unknown ID fails here with an ArgumentException before any rights are checked.
            var ticket = ticketRepository.GetById(ticketId) ?? throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");

            ValidateRights(ticketId, authorPersonId, flags);

            // Only tickets without a solver go through this step, and a system author always skips
            // it.
            if (ticket.liHdTicketSolverPersonId is null && !personRepository.IsSystem(authorPersonId))
            {
                // Null goes where ValidateRights passes the ticket ID, so this check rests only on
                // the author's roles in the ticket's section.
                int? personId = null;
                bool canChangeSolver = personRightsService.HaveTicketRole(authorPersonId, personId, ticket.liHdTicketHdSectionId, 
                    TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager | TicketRoles.SectionExceptionalSolver);
                if (canChangeSolver)
                {
                    solverChangeService.Change(ticket.iHdTicketId, authorPersonId, -1, null, null, authorPersonId, ChangeSolverFlags.DontSendNotification | ChangeSolverFlags.DontCheckFirstSolverChange);
                    // The solver change goes through another service, so the ticket is reloaded.
                    // This lets the close stamps and the Update below build on the row as that
                    // change left it.
                    ticket = ticketRepository.GetById(ticket.iHdTicketId);
                }
            }

            ticket.ClosedByPersonId = authorPersonId;
            // UTC time, not local time.
            ticket.ClosedDate = DateTime.UtcNow;

            CancelInternalTarget(ticket, authorPersonId);

            ticketRepository.Update(ticket);

            if (!flags.HasFlag(CloseFlags.DontCallChangeState))
            {
                // IsAfterClose tells the state change that this call follows a close.
                var changeSettings = new ChangeTicketStateSettingsModel();
                changeSettings.IsAfterClose = true;
                if (flags.HasFlag(CloseFlags.IgnoreRights))
                    changeSettings.IgnoreRights = true;
                // The target state is looked up by its Close behavior within the ticket's section,
                // using the current person's locale.
                TicketState candidateState = ticketStateRepository.GetByStateId(TicketStateBehavior.BehaviorId.Close, ticket.liHdTicketHdSectionId, currentPersonService.GetLocaleId());
                stateChangeService.Change(ticket.iHdTicketId, candidateState.id, authorPersonId, changeSettings);
            }
            // Nothing above becomes final until this commit.
            scope.CommitTransaction();
        }

        private void ValidateRights(int ticketId, int authorPersonId, CloseFlags flags)
        {
            // Callers set IgnoreRights to skip the role check entirely.
            if (flags.HasFlag(CloseFlags.IgnoreRights))
                return;
            // Any one of these ticket or section roles is enough to close.
            if (!personRightsService.HaveTicketRole(
                authorPersonId,
                ticketId,
                roles: TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager |TicketRoles.TicketSolver
                    | TicketRoles.TicketSolverGroupMember
            ))
                throw new ValidationException(Localization.DontHavePermissionToClose);
        }

        /// <summary>
        /// Clears the internal target and its deadline, logging each old-to-null change and raising
        /// changed events for both fields.
        /// </summary>
        private void CancelInternalTarget(tHdTicket ticket, int authorPersonId)
        {
            // With no target text, nothing is cleared, even if a deadline is set.
            if (string.IsNullOrEmpty(ticket.InternalTarget))
                return;

            // The old values are recorded before the fields are nulled below; swapping the order
            // would log null as the old value.
            ticketChangeService.NewChange(ticket.iHdTicketId, authorPersonId, nameof(tHdTicket.InternalTarget), ticket.InternalTarget, null);
            ticketChangeService.NewChange(ticket.iHdTicketId, authorPersonId, nameof(tHdTicket.InternalTargetDeadline), ticket.InternalTargetDeadline, null);
            ticket.InternalTarget = null;
            ticket.InternalTargetDeadline = null;
            webServiceContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.InternalTarget)}", authorPersonId);
            webServiceContext.Events.AddTicketChangedEvent(ticket, $"{nameof(tHdTicket)}.{nameof(tHdTicket.InternalTargetDeadline)}", authorPersonId);
            // Webhooks get one event naming both fields, while the web service context gets one
            // event per field.
            webhookContext.Events.AddTicketChangedEvent(ticket, [$"{nameof(tHdTicket)}.{nameof(tHdTicket.InternalTarget)}", $"{nameof(tHdTicket)}.{nameof(tHdTicket.InternalTargetDeadline)}"], authorPersonId);
        }
    }
}
