/*
 * Reads and writes approval items, the single steps of a ticket's approval, and answers who may
 * act on them. Each item links to an approval row, and the ticket's ApprovalId column marks its
 * current approval. The expiration and current-item queries treat an item whose
 * dHdTicketApprovalItem date is null as still open. Approver lists come from the database function
 * ftApprovers, joined to tPerson for delegation, visibility and notification settings. Every query
 * runs on a scope from the shared context, so it shares the caller's transaction.
 */
using Dapper;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using System.Data.Common;

namespace Mimerex.API.SD.Repository
{
    internal class TicketApprovalItemRepository : RepositoryBase, Interfaces.ITicketApprovalItemRepository
    {
        public TicketApprovalItemRepository(Mimerex.Context.DB.IDbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Create, GetById and Update pass straight to the RepositoryBase helpers for the item
        /// type.
        /// </summary>
        public void Create(tHdTicketApprovalItem approvalItem) { base.Create(approvalItem); }

        public tHdTicketApprovalItem? GetById(int approvalItemId) { return base.Get<tHdTicketApprovalItem>(approvalItemId); }

        public void Update(tHdTicketApprovalItem approvalItem) { base.Update(approvalItem); }
        
        /// <summary>
        /// Returns the ids of tickets whose current approval has an open item and whose dExpiration
        /// is at or before the given time. A ticket appears once for each open item, so it is
        /// repeated when several items are open.
        /// </summary>
        public IEnumerable<int> GetTicketIdsForExpiration(DateTime expirationTime)
        {
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>(
                    @"SELECT iHdTicketId
                FROM tHdTicket
                INNER JOIN tHdTicketApprovalItem ON liHdTicketApprovalItemHdTicketApprovalId = ApprovalId AND dHdTicketApprovalItem IS NULL
                WHERE dExpiration <= @checkTime",
                    new { checkTime = expirationTime }, scope.Transaction);
            }
        }

        public int? GetLastItemIdBySchema(int schemaId, int ticketId)
        {
            Log.Trace("{SchemaId} {TicketId}", schemaId, ticketId);
            using (var scope = dbContext.GetScope())
            {
                // Takes the newest approval the ticket has for this schema, found by the max-id
                // subquery, and returns one of its items. It returns null when the ticket has no
                // approval for the schema.
                return scope.Connection.QueryFirstOrDefault<int?>(@"
                select top 1 iHdTicketApprovalItemId 
                from tHdTicketApproval a
                inner join tHdTicketApprovalItem ai on ai.liHdTicketApprovalItemHdTicketApprovalId = a.iHdTicketApprovalId
                where liHdTicketApprovalHdTicketId = @ticketId
                and liHdTicketApprovalApprovalSchemaId = @schemaId
                and iHdTicketApprovalId = (select max(iHdTicketApprovalId) from tHdTicketApproval where liHdTicketApprovalHdTicketId = @ticketId and liHdTicketApprovalApprovalSchemaId = @schemaId)
                order by iHdTicketApprovalId", new { ticketId, schemaId }, scope.Transaction);
            }
        }

        public int? GetTicketCurrentApprovalItemId(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            using (var scope = dbContext.GetScope())
            {
                // Returns the id of an open item in the ticket's current approval. It returns null
                // when the ticket has no current approval or that approval has no open item.
                return scope.Connection.QueryFirstOrDefault<int?>(@"
                SELECT iHdTicketApprovalItemId
                FROM tHdTicket
                INNER JOIN tHdTicketApprovalItem ON liHdTicketApprovalItemHdTicketApprovalId = ApprovalId AND dHdTicketApprovalItem IS NULL
                WHERE iHdTicketId = @ticketId",
                    new { ticketId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Gets active approval items for current state of ticket
        /// </summary>
        /// <param name="ticketId">Ticket which is processed</param>
        public IEnumerable<tHdTicketApprovalItem> GetActive(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            // Active items are the current items whose result is still NA, so this method only
            // supplies that filter to GetCurrent.
            return GetCurrent(ticketId, tHdTicketApprovalItem.ApprovalResult.NA);
        }

        /// <summary>
        /// Gets current approval items for current state of ticket
        /// </summary>
        /// <param name="ticketId">Ticket which is processed</param>
        public IEnumerable<tHdTicketApprovalItem> GetCurrent(int ticketId, tHdTicketApprovalItem.ApprovalResult? approvalResult = null)
        {
            Log.Trace("{TicketId}", ticketId);
            using (var scope = dbContext.GetScope())
            {
                // The result filter is written into the SQL text as the enum's integer value
                // rather than sent as a parameter. With NA the text reads "where
                // liHdTicketApprovalItemHdTicketApprovalItemResultId=<value> and t.iHdTicketId =
                // @ticketId". With a null approvalResult, every item of the ticket's current
                // approval is returned.
                return scope.Connection.Query<tHdTicketApprovalItem>(@"
                select i.* from tHdTicketApprovalItem i
                    join tHdTicket t on t.ApprovalId = i.liHdTicketApprovalItemHdTicketApprovalId
                    where " +
                    (approvalResult != null ? $" liHdTicketApprovalItemHdTicketApprovalItemResultId={(int)approvalResult} and" : "") +
                    @" t.iHdTicketId = @ticketId", new { ticketId }, scope.Transaction);
            }
        }
        
        public IEnumerable<tHdTicketApprovalItem> GetItemsToApprove(int ticketId, int personId)
        {
            Log.Trace("{TicketId} {PersonId}", ticketId, personId);
            using (var scope = dbContext.GetScope())
            {
                // The approval must belong to the ticket and be a ticket's current approval, and
                // the item must have result id 1 and list personId among the approvers from
                // ftApprovers. Distinct keeps one row per item when the function lists the same
                // person more than once.
                return scope.Connection.Query<tHdTicketApprovalItem>(@"
                select distinct ai.* from tHdTicketApprovalItem ai
                join tHdTicketApproval a on ai.liHdTicketApprovalItemHdTicketApprovalId=a.iHdTicketApprovalId
                join tHdTicket t on t.ApprovalId = a.iHdTicketApprovalId
                cross apply ftApprovers(ai.iHdTicketApprovalItemId)
                where a.liHdTicketApprovalHdTicketId=@ticketId and ai.liHdTicketApprovalItemHdTicketApprovalItemResultId=1 
                and iPersonId=@personId",
                new { ticketId, personId }, scope.Transaction);
            }
        }

        public int GetAbsentApproverId(int approvalItemId, int delegateId)
        {
            Log.Trace("{ApprovalItemId} {DelegateId}", approvalItemId, delegateId);
            using (var scope = dbContext.GetScope())
            {
                // Finds an approver of the item who is marked out of office and has delegated to
                // delegateId. Because the type is a non-nullable int, QueryFirstOrDefault returns
                // 0 when no such approver exists.
                return scope.Connection.QueryFirstOrDefault<int>(@"
                    SELECT p.iPersonId
                    FROM dbo.ftApprovers(@approvalItemId) AS a
                    INNER JOIN tPerson AS p ON p.iPersonId = a.iPersonId
                    WHERE p.liPersonDelegatePersonId = @delegateId AND p.IsOutOfOffice = 1",
                                new { approvalItemId, delegateId }, scope.Transaction);
            }
        }

        public IEnumerable<tPerson> GetApprovalAuthorities(int? personId, int approvalItemId, bool teams = false)
        {
            Log.Trace("{PersonId} {ApprovalItemId} {Teams}", personId, approvalItemId, teams);
            using (var scope = dbContext.GetScope())
            {
                // Returns the item's approvers who are visible, enabled and not removed, narrowed
                // to one person when personId is given. The profile value name and the IntValue
                // test are built into the SQL text from teams. With teams false, a person with no
                // non-backup profile row for that name still counts; with teams true, only
                // IntValue 1 qualifies.
                return scope.Connection.Query<tPerson>(
                    $@"
				    select p.* 
                    from tHdTicketApprovalItem ai
					cross apply ftApprovers(ai.iHdTicketApprovalItemId) approver
					join tPerson p on approver.iPersonId=p.iPersonId
					LEFT JOIN ProfileValue PV ON PV.ValueName = '{NotificationUtil.GetProfileValueItemName(teams)}' AND PV.PersonId=p.iPersonId AND [Backup] = 0
					where ai.iHdTicketApprovalItemId=@approvalItemId
					    AND (@personId IS NULL OR p.iPersonId = @personId)
					    AND p.bHidden = 0
                        AND p.bPersonAccountDisabled = 0
					    AND p.dPersonRemoved IS NULL
					    AND (PV.IntValue = 1 {(teams ? "" : "OR PV.IntValue IS NULL")})",
                new { personId, approvalItemId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Gets the DateTime of end of the previous approval step
        /// </summary>
        /// <param name="approvalItemId">Approval step identifier</param>
        public DateTime? GetEndOfPrevousStep(int approvalItemId)
        {
            Log.Trace("{ApprovalItemId}", approvalItemId);
            using (var scope = dbContext.GetScope())
            {
                // Looks in the same approval for the item whose schema order is this item's order
                // minus one, and returns its completion date; an item at order 3 reads the date of
                // the order-2 item. The result is null for the first step, when that earlier item
                // has no date, or when no such item exists.
                return scope.Connection.QueryFirstOrDefault<DateTime?>(@"
                    SELECT dHdTicketApprovalItem from tHdTicketApprovalItem ai 
                    JOIN tApprovalSchemaItem si on ai.liHdTicketApprovalItemApprovalSchemaItemId = si.iApprovalSchemaItemId 
                    WHERE liHdTicketApprovalItemHdTicketApprovalId = (
	                    select liHdTicketApprovalItemHdTicketApprovalId from tHdTicketApprovalItem where iHdTicketApprovalItemId=@approvalItemId
	                    ) 
                        AND si.iApprovalSchemaItemOrder = (
	                        (select si2.iApprovalSchemaItemOrder from tHdTicketApprovalItem ai2 
	                        join tApprovalSchemaItem si2 on ai2.liHdTicketApprovalItemApprovalSchemaItemId = si2.iApprovalSchemaItemId
	                            WHERE iHdTicketApprovalItemId=@approvalItemId) - 1)", new { approvalItemId }, scope.Transaction);
            }
        }
    }
}
