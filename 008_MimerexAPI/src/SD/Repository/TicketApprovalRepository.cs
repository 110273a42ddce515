/*
 * Creates, reads, updates and deletes a ticket's approval rows, and checks whether any approval
 * authority of a ticket holds an item in a given approval. The work goes through the
 * RepositoryBase helpers or through Dapper on the scope's connection and transaction, so it joins
 * the caller's transaction.
 */
using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using System.Data.Common;

namespace Mimerex.API.SD.Repository
{
    internal class TicketApprovalRepository : RepositoryBase, Interfaces.ITicketApprovalRepository
    {
        public TicketApprovalRepository(Mimerex.Context.DB.IDbContext dbContext) : base(dbContext) { }
        public bool AnyOfCurrentApproversApprovedInPreviousSteps(int ticketId, int approvalId)
        {
            using (var scope = dbContext.GetScope())
            {
                // Counts the ticket's authorities from vApprovalAuthority that also hold an item
                // in the given approval and are active persons. The conditions on p drop any rows
                // the left join leaves without a person. ExecuteScalar returns object, so a result
                // that is not an int becomes null through the as cast and reads as false.
                var count = scope.Connection.ExecuteScalar(@"
                select count(*) as cnt from vApprovalAuthority va
                inner join tHdTicketApprovalItem tai on tai.liHdTicketApprovalItemPersonId=va.liApprovalAuthorityPersonId
                left join tPerson p on p.iPersonId = va.liApprovalAuthorityPersonId
                where liApprovalAuthorityHdTicketId = @ticketId
                and tai.liHdTicketApprovalItemHdTicketApprovalId = @approvalId
                and p.dPersonRemoved is null and p.bHidden=0 and p.bPersonAccountDisabled=0"
                    , new { ticketId, approvalId }, scope.Transaction) as int?;
                return count.GetValueOrDefault() > 0;
            }
        }

        public void Create(tHdTicketApproval ticketApproval)
        {
            base.Create(ticketApproval);
        }

        public tHdTicketApproval? GetById(int ticketApprovalId)
        {
            return base.Get<tHdTicketApproval>(ticketApprovalId);
        }

        public void RemoveByTicketId(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            using (var scope = dbContext.GetScope())
            {
                // Removes all approval rows of the ticket in one statement. A ticket with no
                // approvals deletes nothing and raises no error.
                scope.Connection.Execute("DELETE FROM tHdTicketApproval WHERE liHdTicketApprovalHdTicketId=@ticketId", new { ticketId }, scope.Transaction);
            }
        }

        public void Update(tHdTicketApproval approval)
        {
            base.Update(approval);
        }
    }
}
