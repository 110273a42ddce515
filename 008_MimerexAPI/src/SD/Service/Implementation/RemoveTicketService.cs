/*
 * Marks a help-desk ticket as removed or restores it, inside one database transaction per call.
 * Each method checks that the ticket exists, checks section roles unless rights are bypassed,
 * stamps or clears the removal timestamp, and records a process act with a localized title.
 * Removal also cancels approvals tied to the ticket. Unless the caller passes DontCallChangeState,
 * both methods then move the ticket to the system state for their behavior through the state
 * change service. The person-rights removed cache for the ticket is cleared just before commit, so
 * later rights lookups see the new removal state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.Common.Data.Access;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.Context.DB;
using NLog;
using Logger = NLog.Logger;

namespace Mimerex.API.SD.Service.Implementation
{
    /// <summary>
    /// Works only through its injected repositories and services and keeps no state of its own
    /// between calls.
    /// </summary>
    class RemoveTicketService : ServiceBase, IRemoveTicketService
    { 
        #region Attributes

        private ITicketRepository ticketRepository;
        private IDbContext dbContext;
        private ITicketStateRepository ticketStateRepository;
        private ISlaDeadlineRepository slaDeadlineRepository;
        private IApprovalService ticketApprovalService;
        private IActService actService;
        private IPersonRightsService personRightsService;
        private ITicketApprovalItemRepository ticketApprovalItemRepository;
        private readonly IStateChangeService stateChangeService;

        #endregion

        #region Constructors and destructors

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

        #endregion

        #region Methods

        /// <summary>
        /// Soft-deletes a ticket by setting its removal timestamp; the row itself is kept, so
        /// RestoreRemoved can undo the change.
        /// </summary>
        public void Remove(int ticketId, int personId, Ticket.RemoveFlags flags = Ticket.RemoveFlags.None)
        {
            Log.Trace("{TicketId} {PersonId} {Flags}", ticketId, personId, flags);

            // Every step below, including the approval cancel, the act and the state change, runs
            // in this one transaction, so a throw before CommitTransaction leaves none of them
            // stored.
            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                // A missing ticket throws ArgumentException before anything is written.
                if (!ticketRepository.Exists(ticketId))
                    throw new ArgumentException("ticketId");

                tHdTicket ticket = ticketRepository.GetById(ticketId);
                bool ignoreRights = flags.HasFlag(Ticket.RemoveFlags.IgnoreRights);

                // The IgnoreRights flag skips the role check. Without it the person needs the
                // solver, operator or manager role in the ticket's section. If the check fails,
                // the ticket is left as it is, but the cache is still cleared and the transaction
                // commits, so the call returns without error.
                if (ignoreRights ||
                    personRightsService.HaveTicketRole(
                            personId,
                            ticket.iHdTicketId,
                            ticket.liHdTicketHdSectionId,
                            TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager))
                {
                    // The removal time is stored in UTC, not local time.
                    ticket.dHdTicketRemoved = DateTime.UtcNow;
                    ticketRepository.Update(ticket);

                    // Approvals only need handling when the ticket has an approval attached.
                    if (ticket.ApprovalId != null)
                    {
                        // In a state that allows ad hoc approval, only the approval items still
                        // pending are cancelled. Otherwise the whole approval is cancelled.
                        if (ticketStateRepository.IsAdHocApprovalEnabled(ticket.TicketStateId))
                        {
                            // Items whose result is still NA are the ones nobody has decided yet.
                            // If there are none, nothing is cancelled.
                            IEnumerable<tHdTicketApprovalItem> current = ticketApprovalItemRepository.GetCurrent(ticket.iHdTicketId, tHdTicketApprovalItem.ApprovalResult.NA);
                            if (current.Any())
                            {
                                List<int> ticketApprovalItemIds = new List<int>();
                                ticketApprovalItemIds = current.Select(x => x.iHdTicketApprovalItemId).ToList();

                                ticketApprovalService.CancelItems(ticket.iHdTicketId, ticketApprovalItemIds);
                            }
                        }
                        else
                        {
                            ticketApprovalService.Cancel(ticket.iHdTicketId, false);
                        }                       
                    }

                    // The act is logged with an empty body. Its title is the localized Removed
                    // text.
                    actService.Create(ticketId, Localization.Removed, new HtmlTextModel(string.Empty), personId, actKind: tActKind.ActKind.Process, settings: new ActCreateSettings());

                    // IsAfterRemove tells the state change that it follows a removal. IgnoreRights
                    // is passed on so the state change can bypass rights the same way.
                    if (!flags.HasFlag(Ticket.RemoveFlags.DontCallChangeState))
                    {
                        ChangeTicketStateSettingsModel settings = new ChangeTicketStateSettingsModel();
                        settings.IsAfterRemove = true;
                        if (flags.HasFlag(Ticket.RemoveFlags.IgnoreRights))
                        {
                            settings.IgnoreRights = true;
                        }

                        // The target is the system-wide state with the Remove behavior, not a
                        // state chosen per section.
                        TicketState ticketState = ticketStateRepository.GetSystemStateByBehaviorId(TicketStateBehavior.BehaviorId.Remove);
                        stateChangeService.Change(ticket.iHdTicketId, ticketState.id, personId, settings);
                    }

                }
                // Runs on both branches, so the cache is cleared even when the rights check
                // failed.
                personRightsService.ClearTicketRemovedCache(ticketId);
                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Reverses Remove by clearing the removal timestamp, using the same transaction, act and
        /// state change pattern.
        /// </summary>
        public void RestoreRemoved(int ticketId, int personId, Ticket.RemoveFlags flags = Ticket.RemoveFlags.None)
        {
            Log.Trace("{TicketId} {PersonId}", ticketId, personId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                if (!ticketRepository.Exists(ticketId))
                    throw new ArgumentException("ticketId");

                tHdTicket ticket = ticketRepository.GetById(ticketId);
                // This role check does not look at IgnoreRights. That flag only reaches the
                // settings of the state change below.
                if (personRightsService.HaveTicketRole(
                            personId,
                            ticket.iHdTicketId,
                            ticket.liHdTicketHdSectionId,
                            TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager))
                {
                    // A null removal timestamp is what marks the ticket as not removed.
                    ticket.dHdTicketRemoved = null;
                    ticketRepository.Update(ticket);

                    actService.Create(ticketId, Localization.RestoredAfterRemoved, new HtmlTextModel(string.Empty), personId, actKind: tActKind.ActKind.Process, settings: new ActCreateSettings());

                    if (!flags.HasFlag(Ticket.RemoveFlags.DontCallChangeState))
                    {
                        ChangeTicketStateSettingsModel settings = new ChangeTicketStateSettingsModel();
                        settings.IsAfterRestoreRemoved = true;
                        if (flags.HasFlag(Ticket.RemoveFlags.IgnoreRights))
                        {
                            settings.IgnoreRights = true;
                        }

                        // Moves the ticket to the system state whose behavior is RestoreRemoved.
                        TicketState ticketState = ticketStateRepository.GetSystemStateByBehaviorId(TicketStateBehavior.BehaviorId.RestoreRemoved);
                        stateChangeService.Change(ticket.iHdTicketId, ticketState.id, personId, settings);
                    }
                }
                personRightsService.ClearTicketRemovedCache(ticketId);
                scope.CommitTransaction();
            }
        }

        #endregion
    }
}
