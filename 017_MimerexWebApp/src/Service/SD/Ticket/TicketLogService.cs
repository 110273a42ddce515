using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Act;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket
{
    /// <summary>
    /// The ticket's log as the detail page lists it: one page of events, or every event a search
    /// finds, with the runs of notifications the list folds into groups.
    /// </summary>
    public class TicketLogService : ITicketLogService
    {
        /// <summary>
        /// The act kind of the notifications the log folds together (tActKind.ActKind.Notification).
        /// </summary>
        private const int NotificationActKindId = (int)API.Common.Model.Database.tActKind.ActKind.Notification;

        private readonly ITicketRepository ticketRepository;

        public TicketLogService(ITicketRepository ticketRepository)
        {
            this.ticketRepository = ticketRepository;
        }

        /// <summary>
        /// The first page of the log in the ticket's tab mode (Next is where the next page starts,
        /// -1 when there is none), or with a query every event the search finds. Person defaults
        /// to the signed-in one.
        /// </summary>
        public async Task<TicketLogModel> GetTicketLogModelAsync(TicketDetailsModel ticket, string query = null, tPerson person = null, CancellationToken cancellationToken = default)
        {
            person ??= PersonPrincipal.CurrentPerson;
            bool isSearch = !string.IsNullOrWhiteSpace(query);

            var log = (isSearch
                ? await SearchLogAsync(ticket.iHdTicketId, query, 0, person, cancellationToken)
                : await ticketRepository.GetLogAsync(ticket.iHdTicketId, null, false, 0, ticket.TabMode, person, top: TicketLogModel.LogPageSize, cancellationToken: cancellationToken))
                .ToList();

            return new TicketLogModel
            {
                Ticket = ticket,
                Log = log,
                Start = 0,
                Next = !isSearch && log.Count >= TicketLogModel.LogPageSize ? TicketLogModel.LogPageSize : -1,
                IsSearch = isSearch,
                NotificationGroupInfo = GetNotificationGroups(log),
                EventReadTimeDelaySeconds = DbProperty.ServiceDesk_EventReadTimeDelaySeconds,
                TailInfo = isSearch ? null : await GetLogTailInfoAsync(ticket, cancellationToken)
            };
        }

        /// <summary>
        /// A further page of the log in the ticket's tab mode (the communication tab's Expand all and
        /// Unread messages): from offset start, every event left with showAll, else as many as
        /// unread's CalculateTop gives; Next is where the page after it starts, -1 when there is none.
        /// </summary>
        public async Task<TicketLogModel> GetTicketLogPageAsync(TicketDetailsModel ticket, int start, bool showAll, UnreadPaginationParams unread, CancellationToken cancellationToken = default)
        {
            var log = (await ticketRepository.GetLogAsync(ticket.iHdTicketId, null, false, start, ticket.TabMode, PersonPrincipal.CurrentPerson, top: unread.CalculateTop(showAll, start), cancellationToken: cancellationToken)).ToList();

            return new TicketLogModel
            {
                Ticket = ticket,
                Log = log,
                Start = start,
                Next = unread.ShouldBreakPagination(showAll, log.Count) ? start + log.Count : -1,
                NotificationGroupInfo = GetNotificationGroups(log),
                EventReadTimeDelaySeconds = DbProperty.ServiceDesk_EventReadTimeDelaySeconds
            };
        }

        /// <summary>
        /// The events from offset start that match the query: with full-text search by its
        /// condition over the act's texts, its attachments' names and the approval notes, else by
        /// the query alone. A person whose only roles on the ticket are the requester's side ones
        /// searches the communication, anyone else the whole log.
        /// </summary>
        public async Task<IEnumerable<object>> SearchLogAsync(int ticketId, string query, int start, tPerson person, CancellationToken cancellationToken)
        {
            string ftsConditions = null;
            if (person.GetCachedFTSEnabled())
            {
                var columns = new[] { "AT.sAct", "AT.mActNotice", "AT.sActFrom", "AT.sActFromEmail", "AT.sActTo", "AT.sActToEmail", "D.sDocument", "mHdTicketApprovalItemNotes" };
                ftsConditions = SqlHelpers.FTSBuildCondition(query, columns);
            }

            var tabMode = person.IsOnlyTicketAnyRequesterRole(ticketId) ? DetailTabMode.Communication : DetailTabMode.Detailed;
            return await ticketRepository.GetLogAsync(ticketId, null, false, start, tabMode, person, ftsConditions, query, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// How many events the ticket's log holds in its tab mode, and the oldest of them.
        /// </summary>
        public async Task<TicketLogTailInfo> GetLogTailInfoAsync(TicketDetailsModel ticket, CancellationToken cancellationToken = default)
        {
            var person = PersonPrincipal.CurrentPerson;
            dynamic first = (await ticketRepository.GetLogAsync(ticket.iHdTicketId, null, false, 0, ticket.TabMode, person, top: 1, includeTotal: true, cancellationToken: cancellationToken)).FirstOrDefault();
            int total = first == null || first.Total == null ? 0 : (int)first.Total;

            var oldest = total == 0
                ? null
                : (await ticketRepository.GetLogAsync(ticket.iHdTicketId, null, false, total - 1, ticket.TabMode, person, top: 1, cancellationToken: cancellationToken)).FirstOrDefault();

            return new TicketLogTailInfo { TotalCount = total, OldestAct = oldest };
        }

        /// <summary>
        /// The runs of consecutive notifications in the page, numbered from 1 in the order the list
        /// shows them: how many each run holds and the time of its latest one.
        /// </summary>
        private static Dictionary<int, TicketLogNotificationGroupInfo> GetNotificationGroups(IEnumerable<object> log)
        {
            var groups = new Dictionary<int, TicketLogNotificationGroupInfo>();
            int group = 0;
            bool inRun = false;
            foreach (dynamic act in log)
            {
                if ((int?)act.liActKindId != NotificationActKindId)
                {
                    inRun = false;
                    continue;
                }

                DateTime when = act.dAct == null ? DateTime.MinValue : (DateTime)act.dAct;
                if (!inRun)
                {
                    group++;
                    groups[group] = new TicketLogNotificationGroupInfo(when);
                    inRun = true;
                }

                groups[group].Count++;
                if (when > groups[group].Last)
                {
                    groups[group].Last = when;
                }
            }

            return groups;
        }
    }
}
