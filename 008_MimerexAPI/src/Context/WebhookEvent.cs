/*
 * Collects webhook events for tickets and hands them to the parent context's PrepareNotification.
 * Field changes are merged per ticket and author under the closest savepoint, and a send is
 * scheduled only when Add reports a new entry; that send flushes every pending pair with its
 * distinct column names. Status transitions are scheduled once per call. ChangeSavePoint and
 * ClearAllEvents let the parent re-key or clear pending field changes as savepoints commit or roll
 * back.
 */
using NLog;
using System;
using System.Linq;
using System.Collections.Generic;
using Mimerex.API.Utils;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Context
{

    //-------------------------------------------------------------------
    internal class WebhookEvent : IWebhookEvent
    {
        private readonly IWebhookContext parentContext;
        private readonly ICurrentPersonService currentPersonService;
        private readonly NLog.ILogger Log;
        /// <summary>
        /// Keyed by a (ticket id, author person id) pair, with changed column names as values,
        /// grouped by savepoint name.
        /// </summary>
        private readonly TransactionChangedFields ChangedTicketFields = new();

        //-------------------------------------------------------------------
        public WebhookEvent(IWebhookContext parentContext, ICurrentPersonService currentPersonService)
        {
            Log = LogUtils.GetLoggerForClass(GetType());
            this.parentContext = parentContext;
            this.currentPersonService = currentPersonService;
        }

        //----------------------
        public void AddTicketChangedEvent(tHdTicket ticket, string changedColumn, int? authorPersonId = null)
        {
            AddTicketChangedEvent(ticket, new[] { changedColumn }, authorPersonId);
        }

        //----------------------
        public void AddTicketChangedEvent(tHdTicket ticket, IEnumerable<string> changedColumns, int? authorPersonId = null)
        {
            Log.Trace("{TicketId} {AuthorPersonId}", ticket?.iHdTicketId, authorPersonId);
            // An empty column list or a null ticket records nothing and schedules nothing.
            if (!changedColumns.Any() || ticket == null)
            {
                return;
            }

            // Without an explicit author, the current person at the time of the call is used.
            int author = authorPersonId ?? currentPersonService.Get().iPersonId;
            var ticketChanges = new Tuple<int, int>(ticket.iHdTicketId, author);
            // When Add returns true, a send is scheduled. When it returns false, the columns join
            // a pending entry and go out with the send already scheduled.
            if (ChangedTicketFields.Add(parentContext.GetClosestSavePointName(), ticketChanges, changedColumns))
            {
                Log.Debug($"{nameof(AddTicketChangedEvent)} - Changed columns are first for this ticket. TicketId={{0}}", ticket.iHdTicketId);
                AddWebhookEvent(SendAllTicketChanges);
            }
            else
            {
                Log.Debug($"{nameof(AddTicketChangedEvent)} - Changed columns added to queued ticket changes. TicketId={{0}}", ticket.iHdTicketId);
            }
        }

        //----------------------
        private void SendAllTicketChanges(IWebhookService webhookService)
        {
            Log.Trace("");
            var ticketChangesSnapshot = ChangedTicketFields.ToFlattenedDictionary();
            // The loop works from the snapshot taken before the clear.
            ChangedTicketFields.Clear(null);

            foreach (var ticketChanges in ticketChangesSnapshot)
            {
                // Grouping by the column and returning the key removes duplicates in first-seen
                // order: A, B, A becomes A, B.
                var issueChangesDistinct = ticketChanges.Value
                    .GroupBy(
                        Column => Column,
                        (Column, ColumnList) => Column
                    );
                webhookService.WhenRequestFieldChanged(ticketChanges.Key.Item1, ticketChanges.Key.Item2, issueChangesDistinct.ToArray());
            }
        }

        //----------------------
        public void AddTicketTransitionsToStatusEvent(tHdTicket ticket, int? authorPersonId = null)
        {
            Log.Trace("{TicketId} {AuthorPersonId}", ticket?.iHdTicketId, authorPersonId);
            int author = authorPersonId ?? currentPersonService.Get().iPersonId;
            // The lambda reads the ticket's id and state only when the notification runs, which
            // can be later than this call, while the author is fixed now.
            AddWebhookEvent(s => s.WhenRequestTransitionsToStatus(ticket!.iHdTicketId, author, ticket.TicketStateId));
        }

        //----------------------
        protected void AddWebhookEvent(Action<IWebhookService> webhookEvent)
        {
            Log.Trace("");
            if (webhookEvent == null)
            {
                throw new ArgumentNullException(nameof(webhookEvent));
            }

            // When the send happens is left to the parent context's PrepareNotification.
            parentContext.PrepareNotification(webhookEvent);
        }

        //----------------------
        public void ChangeSavePoint(string savePointNameOld, string savePointNameNew)
        {
            Log.Trace("{SavePointNameOld} {SavePointNameNew}", savePointNameOld, savePointNameNew);
            if (string.IsNullOrWhiteSpace(savePointNameOld))
            {
                // Transaction started from cmd -> context1 -> cmd, is detected as transaction commit/rollback without any savepoint
                return;
            }

            // Pending field changes follow the move to the new savepoint name.
            ChangedTicketFields.ChangeSavePoint(savePointNameOld, savePointNameNew);
        }

        //----------------------
        public void ClearAllEvents(string savePointName)
        {
            Log.Trace("{SavePointName}", savePointName);
            ChangedTicketFields.Clear(savePointName);
        }
    }
}
