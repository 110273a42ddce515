/*
 * Maintains PersonEventDisplay rows that record which events a person has seen. It can clear rows
 * tied to a ticket's approval items and mark one act as read for one person, each call in its own
 * database scope.
 */
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.SD.Repository
{
    internal class PersonEventDisplayRepository : RepositoryBase, IPersonEventDisplayRepository
    {

        public PersonEventDisplayRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Deletes display rows for every approval item of every approval that belongs to the
        /// ticket, going through two nested lookups.
        /// </summary>
        public void RemoveTicketApprovalItem(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            using var scope = dbContext.GetScope();

            scope.Connection.Execute(@"
                DELETE FROM PersonEventDisplay
				WHERE TicketApprovalItemId IN
				    (SELECT iHdTicketApprovalItemId FROM tHdTicketApprovalItem WHERE liHdTicketApprovalItemHdTicketApprovalId IN
				        (SELECT iHdTicketApprovalId FROM tHdTicketApproval WHERE liHdTicketApprovalHdTicketId = @ticketId))",
                new { ticketId = ticketId }, scope.Transaction);
        }

        public void MarkActAsRead(int actId, int personId)
        {
            Log.Trace("{ActId} {PersonId}", actId, personId);

            using var scope = dbContext.GetScope();

            // Deleting before inserting leaves exactly one row per person and act, so repeated
            // calls do not pile up duplicates.
            scope.Connection.Execute(@"
                DELETE FROM PersonEventDisplay 
                WHERE PersonId = @personId AND ActId = @actId 

                INSERT INTO PersonEventDisplay(PersonId, ActId)
                VALUES (@personId, @actId)",
                new { actId, personId },
                scope.Transaction);
        }
    }
}
