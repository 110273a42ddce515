/*
 * Turns ticket, act and approval events into delegates on ICustomAppsClientService and hands each
 * one to the parent context's PrepareNotification, so none is sent from here. Created, removed and
 * approval events queue one delegate per call, capturing ids and author at once. Changed events
 * instead put their columns into a per-savepoint store keyed by (id, author) and queue a flush
 * method that reads the whole store only when it runs. Savepoint renames and clears are applied to
 * both stores together so their keys keep matching the transaction.
 */
using NLog;
using System;
using System.Linq;
using System.Collections.Generic;
using Mimerex.API.Utils;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Context
{

    //-------------------------------------------------------------------
    /// <summary>
    /// Collects the ticket, act and approval events of a unit of work and queues the custom-app
    /// calls for them on the parent context, so they are sent after commit and dropped on rollback.
    /// Changed columns of one ticket or act by one author gather into a single call.
    /// </summary>
    internal class WebServiceEvent : IClearableWebServiceEvent
    {
        /// <summary>
        /// Receives every queued delegate and supplies the savepoint name under which changed
        /// columns are stored.
        /// </summary>
        private readonly IWebServiceContext parentContext;
        /// <summary>
        /// Gives the author when a caller passes no authorPersonId.
        /// </summary>
        private readonly ICurrentPersonService currentPersonService;
        private readonly IPropertyRepository propertyRepository;
        private readonly NLog.ILogger Log;
        /// <summary>
        /// Keyed by savepoint and then by (ticket id, author id) and (act id, author id).
        /// </summary>
        private readonly TransactionChangedFields ChangedTicketFields = new();
        /// <summary>
        /// Same shape as the ticket store, keyed by act id instead of ticket id.
        /// </summary>
        private readonly TransactionChangedFields ChangedActFields = new();

        //-------------------------------------------------------------------
        public WebServiceEvent(IWebServiceContext parentContext, ICurrentPersonService currentPersonService, IPropertyRepository propertyRepository)
        {
            Log = LogUtils.GetLoggerForClass(GetType());
            this.parentContext = parentContext;
            this.currentPersonService = currentPersonService;
            this.propertyRepository = propertyRepository;
        }

        //----------------------
        public void AddActCreatedEvent(tAct act, int? authorPersonId = null)
        {
            Log.Trace("{ActId} {AuthorPersonId}", act?.iActId, authorPersonId);
            // The author is fixed now, when the event is added, so the request names this person
            // even if the current person differs at send time.
            int author = authorPersonId ?? currentPersonService.Get().iPersonId;
            // Copying the id into a local makes the lambda capture an int rather than the act
            // object.
            int actId = act!.iActId;
            AddWebServiceEvent(s => s.IActAutoAction_OnActCreated(new OnActCreatedRequest { ActId = actId, PersonId = author }));
        }

        //----------------------
        public void AddActChangedEvent(tAct act, string changedColumns, int? authorPersonId = null)
        {
            // The string is wrapped as one element and not split, so "a, b" stays a single entry
            // and is joined as it stands.
            AddActChangedEvent(act, new[] { changedColumns }, authorPersonId);
        }

        //----------------------
        public void AddActChangedEvent(tAct act, IEnumerable<string> changedColumns, int? authorPersonId = null)
        {
            Log.Trace("{ActId} {AuthorPersonId}", act?.iActId, authorPersonId);
            // An empty column list or a null act queues nothing.
            if (!changedColumns.Any() || act == null)
            {
                return;
            }

            int author = authorPersonId ?? currentPersonService.Get().iPersonId;
            // Example: ticket 42 changed by person 7 under savepoint SP1 is keyed (42, 7) within
            // SP1. The send is queued only when Add reports true; otherwise the columns wait in
            // the store for any flush queued earlier, because each flush empties the whole store.
            if (ChangedActFields.Add(parentContext.GetClosestSavePointName(), new Tuple<int, int>(act.iActId, author), changedColumns))
            {
                // Passed as a method group, so the store is read when the delegate runs, and
                // columns added after this point but before the send are included.
                AddWebServiceEvent(SendAllActChanges);
            }
        }

        //----------------------
        public void AddActRemovedEvent(tAct act, int? authorPersonId = null)
        {
            Log.Trace("{ActId} {AuthorPersonId}", act?.iActId, authorPersonId);
            int author = authorPersonId ?? currentPersonService.Get().iPersonId;
            int actId = act!.iActId;
            // As for creation, the id and author are copied into locals before the delegate
            // captures them.
            AddWebServiceEvent(s => s.IActAutoAction_OnActRemoved(new OnActRemovedRequest { ActId = actId, PersonId = author }));
        }

        //----------------------
        public void AddTicketCreatedEvent(tHdTicket ticket, int? authorPersonId = null)
        {
            Log.Trace("{TicketId} {AuthorPersonId}", ticket?.iHdTicketId, authorPersonId);
            int author = authorPersonId ?? currentPersonService.Get().iPersonId;
            int ticketId = ticket!.iHdTicketId;
            AddWebServiceEvent(s => s.ITicketAutoAction_OnTicketCreated(new OnTicketCreatedRequest { TicketId = ticketId, PersonId = author }));
        }

        //----------------------
        public void AddTicketChangedEvent(tHdTicket ticket, string changedColumns, int? authorPersonId = null)
        {
            AddTicketChangedEvent(ticket, new[] { changedColumns }, authorPersonId);
        }

        //----------------------
        public void AddTicketChangedEvent(tHdTicket ticket, IEnumerable<string> changedColumns, int? authorPersonId = null)
        {
            Log.Trace("{TicketId} {AuthorPersonId}", ticket?.iHdTicketId, authorPersonId);
            if (!changedColumns.Any() || ticket == null)
            {
                return;
            }

            int author = authorPersonId ?? currentPersonService.Get().iPersonId;
            // Same keying and conditional queueing as for acts, with the ticket id in place of the
            // act id.
            if (ChangedTicketFields.Add(parentContext.GetClosestSavePointName(), new Tuple<int, int>(ticket.iHdTicketId, author), changedColumns))
            {
                AddWebServiceEvent(SendAllTicketChanges);
            }
        }

        //----------------------
        public void AddOnApprovedEvent(int ticketId, int approvalItemId)
        {
            // Approval events are neither merged nor deduplicated: each call queues its own
            // request.
            AddWebServiceEvent(s => s.ITicketApprovalAutoAction_OnApproved(new OnApprovedRequest { TicketId = ticketId, ApprovalItemId = approvalItemId }));
        }

        //----------------------
        public void AddOnRejectedEvent(int ticketId, int approvalItemId)
        {
            AddWebServiceEvent(s => s.ITicketApprovalAutoAction_OnRejected(new OnRejectedRequest { TicketId = ticketId, ApprovalItemId = approvalItemId }));
        }

        //----------------------
        public void AddOnApproverAddedEvent(int ticketId, IEnumerable<int> approvalItemIds)
        {
            // ToArray copies the ids now, so a deferred or later-changed sequence cannot alter the
            // request sent after commit.
            int[] ids = approvalItemIds.ToArray();
            AddWebServiceEvent(s => s.ITicketApprovalAutoAction_OnApproverAdded(new OnApproverAddedRequest { TicketId = ticketId, ApprovalItemIds = ids }));
        }

        //----------------------
        public void AddOnApproverCanceledEvent(int ticketId, IEnumerable<int> approvalItemIds)
        {
            // Copied for the same reason as in AddOnApproverAddedEvent.
            int[] ids = approvalItemIds.ToArray();
            AddWebServiceEvent(s => s.ITicketApprovalAutoAction_OnApproverCanceled(new OnApproverCanceledRequest { TicketId = ticketId, ApprovalItemIds = ids }));
        }

        //----------------------
        private void SendAllTicketChanges(ICustomAppsClientService customAppsClientService)
        {
            Log.Trace("");
            // The snapshot is taken and the store cleared before any call, so changes added while
            // sending start a new batch.
            var snapshot = ChangedTicketFields.ToFlattenedDictionary();
            ChangedTicketFields.Clear(null);

            foreach (var ticketChanges in snapshot)
            {
                // Example: (42, 7) holding Subject, State, Subject sends one request with TicketId
                // 42, PersonId 7 and Properties "Subject, State", because Distinct keeps the first
                // occurrence of each name.
                customAppsClientService.ITicketAutoAction_OnTicketChanged(new OnTicketChangedRequest
                {
                    TicketId = ticketChanges.Key.Item1,
                    PersonId = ticketChanges.Key.Item2,
                    Properties = string.Join(", ", ticketChanges.Value.Distinct()),
                });
            }
        }

        //----------------------
        private void SendAllActChanges(ICustomAppsClientService customAppsClientService)
        {
            Log.Trace("");
            // Snapshot, then clear, before any call, exactly as for tickets.
            var snapshot = ChangedActFields.ToFlattenedDictionary();
            ChangedActFields.Clear(null);

            foreach (var actChanges in snapshot)
            {
                customAppsClientService.IActAutoAction_OnActChanged(new OnActChangedRequest
                {
                    ActId = actChanges.Key.Item1,
                    PersonId = actChanges.Key.Item2,
                    Properties = string.Join(", ", actChanges.Value.Distinct()),
                });
            }
        }

        //----------------------
        protected void AddWebServiceEvent(Action<ICustomAppsClientService> webServiceEvent)
        {
            Log.Trace("");
            // Rejects a null delegate here, where the caller is known, rather than at send time.
            if (webServiceEvent == null)
            {
                throw new ArgumentNullException(nameof(webServiceEvent));
            }

            // The parent context owns the queue, so whether and when the call goes out is decided
            // there.
            parentContext.PrepareNotification(webServiceEvent);
        }

        //----------------------
        public void ChangeSavePoint(string savePointNameOld, string savePointNameNew)
        {
            Log.Trace("{SavePointNameOld} {SavePointNameNew}", savePointNameOld, savePointNameNew);
            // A blank old name leaves both stores untouched.
            if (string.IsNullOrWhiteSpace(savePointNameOld))
            {
                return;
            }

            // Both stores are renamed together so ticket and act keys stay under the same
            // savepoint.
            ChangedTicketFields.ChangeSavePoint(savePointNameOld, savePointNameNew);
            ChangedActFields.ChangeSavePoint(savePointNameOld, savePointNameNew);
        }

        //----------------------
        public void ClearAllEvents(string savePointName)
        {
            Log.Trace("{SavePointName}", savePointName);
            // The name is passed on unchanged; what a given name clears is decided inside
            // TransactionChangedFields.
            ChangedTicketFields.Clear(savePointName);
            ChangedActFields.Clear(savePointName);
        }
    }
}
