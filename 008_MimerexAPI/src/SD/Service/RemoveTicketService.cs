/*
 * Soft-deletes a ticket by stamping its removal time, and restores it by clearing that stamp, each
 * inside one database transaction. Both paths check that the ticket exists, then check a section
 * role, then update the ticket and record a process act. Unless DontCallChangeState is set, they
 * also move the ticket into the system state bound to the Remove or RestoreRemoved behavior.
 * Removal first cancels pending approval work. The removed-ticket rights cache is cleared and the
 * transaction committed on both paths, even when the role check fails and the ticket is left
 * unchanged.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service
{
    class RemoveTicketService : ServiceBase, IRemoveTicketService
    {
        private ITicketRepository ticketRepository;
        private IDbContext dbContext;
        private ITicketStateRepository ticketStateRepository;
        private ISlaDeadlineRepository slaDeadlineRepository;
        private IApprovalService ticketApprovalService;
        private IActService actService;
        private IPersonRightsService personRightsService;
        private ITicketApprovalItemRepository ticketApprovalItemRepository;
        private readonly IStateChangeService stateChangeService;

        public RemoveTicketService(
            ITicketRepository ticketRepository,
            IDbContext dbContext,
            ITicketStateRepository ticketStateRepository,
            ISlaDeadlineRepository slaDeadlineRepository,
            IApprovalService ticketApprovalService,
            IActService actService,
            IPersonRightsService personRightsService,
            IStateChangeService stateChangeService,
            ITicketApprovalItemRepository ticketApprovalItemRepository)
        {
            this.ticketRepository = ticketRepository;
            this.dbContext = dbContext;
            this.ticketStateRepository = ticketStateRepository;
            this.slaDeadlineRepository = slaDeadlineRepository;
            this.ticketApprovalService = ticketApprovalService;
            this.actService = actService;
            this.personRightsService = personRightsService;
            this.stateChangeService = stateChangeService;
            this.ticketApprovalItemRepository = ticketApprovalItemRepository;
        }

        /// <summary>
        /// IgnoreRights skips the role check and is passed on to the state change.
        /// DontCallChangeState leaves the ticket's state untouched.
        /// </summary>
        public void Remove(int ticketId, int personId, Ticket.RemoveFlags flags = Ticket.RemoveFlags.None)
        {
            Log.Trace("{TicketId} {PersonId} {Flags}", ticketId, personId, flags);
            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction(null);
                // A missing ticket throws before any write, so CommitTransaction is never reached
                // and the scope is disposed.
                if (!ticketRepository.Exists(ticketId)) throw new ArgumentException("ticketId");
                var ticket = ticketRepository.GetById(ticketId);
                // Solver, operator or manager in the ticket's section is enough. Without one of
                // these roles and without IgnoreRights, the method falls through to the cache
                // clear and commit with no change to the ticket.
                if (flags.HasFlag(Ticket.RemoveFlags.IgnoreRights) ||
                    personRightsService.HaveTicketRole(personId, ticket.iHdTicketId, ticket.liHdTicketHdSectionId,
                    TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager))
                {
                    // Removal is a timestamp rather than a delete, and RestoreRemoved undoes it by
                    // setting this field back to null.
                    ticket.dHdTicketRemoved = DateTime.UtcNow;
                    ticketRepository.Update(ticket);

                    if (ticket.ApprovalId != null)
                    {
                        // In states with ad hoc approval, only the current items whose result is
                        // still NA are cancelled. Otherwise the whole approval is cancelled
                        // through Cancel.
                        if (ticketStateRepository.IsAdHocApprovalEnabled(ticket.TicketStateId))
                        {
                            var ticketApprovalItems = ticketApprovalItemRepository.GetCurrent(ticket.iHdTicketId,
                                tHdTicketApprovalItem.ApprovalResult.NA);
                            // CancelItems is skipped when no item is still pending.
                            if (ticketApprovalItems.Any())
                            {
                                var ids = new List<int>();
                                ids = ticketApprovalItems.Select(x => x.iHdTicketApprovalItemId).ToList();
                                ticketApprovalService.CancelItems(ticket.iHdTicketId, ids);
                            }
                        }
                        else
                        {
                            ticketApprovalService.Cancel(ticket.iHdTicketId, false);
                        }
                    }

                    actService.Create(ticketId, Localization.Removed, new HtmlTextModel(string.Empty, null), personId, null,
                            tActKind.ActKind.Process, new ActCreateSettings());

                    if (!flags.HasFlag(Ticket.RemoveFlags.DontCallChangeState))
                    {
                        var settings = new ChangeTicketStateSettingsModel { IsAfterRemove = true };
                        if (flags.HasFlag(Ticket.RemoveFlags.IgnoreRights)) settings.IgnoreRights = true;
                        // The target is whichever system state carries the Remove behavior.
                        // IsAfterRemove tells the state change that it follows a removal.
                        var state = ticketStateRepository.GetSystemStateByBehaviorId(TicketStateBehavior.BehaviorId.Remove);
                        stateChangeService.Change(ticket.iHdTicketId, (int)state.id, personId, settings);
                    }
                }
                // This runs outside the role branch, so cached removed status is refreshed
                // whatever the outcome.
                personRightsService.ClearTicketRemovedCache(ticketId);
                scope.CommitTransaction();
            }
        }

        public void RestoreRemoved(int ticketId, int personId, Ticket.RemoveFlags flags = Ticket.RemoveFlags.None)
        {
            Log.Trace("{TicketId} {PersonId}", ticketId, personId);
            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction(null);
                if (!ticketRepository.Exists(ticketId)) throw new ArgumentException("ticketId");
                var ticket = ticketRepository.GetById(ticketId);
                // includeRemovedTicket lets rights be evaluated on a ticket that is currently
                // removed. This check always runs here, and IgnoreRights only reaches the state
                // change settings.
                if (personRightsService.HaveTicketRole(personId, ticket.iHdTicketId, ticket.liHdTicketHdSectionId,
                    TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager, includeRemovedTicket: true))
                {
                    ticket.dHdTicketRemoved = null;
                    ticketRepository.Update(ticket);
                    actService.Create(ticketId, Localization.RestoredAfterRemoved, new HtmlTextModel(string.Empty, null), personId, null,
                        tActKind.ActKind.Process, new ActCreateSettings());

                    if (!flags.HasFlag(Ticket.RemoveFlags.DontCallChangeState))
                    {
                        var settings = new ChangeTicketStateSettingsModel { IsAfterRestoreRemoved = true };
                        if (flags.HasFlag(Ticket.RemoveFlags.IgnoreRights)) settings.IgnoreRights = true;
                        // This mirrors Remove, using the state bound to the RestoreRemoved
                        // behavior and marking the transition with IsAfterRestoreRemoved.
                        var state = ticketStateRepository.GetSystemStateByBehaviorId(TicketStateBehavior.BehaviorId.RestoreRemoved);
                        stateChangeService.Change(ticket.iHdTicketId, (int)state.id, personId, settings);
                    }
                }
                personRightsService.ClearTicketRemovedCache(ticketId);
                scope.CommitTransaction();
            }
        }
    }
}
