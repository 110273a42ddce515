/*
 * Records ticket changes and moves them between tickets, running each Dapper call on the
 * connection and transaction of a scope from the shared context. UpdateTicketId reassigns every
 * change row of one ticket to another, and Insert adds a single change through Dapper.Contrib.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.Context.DB;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;

namespace Mimerex.API.SD.Repository
{
    internal class TicketChangeRepository : RepositoryBase, Interfaces.ITicketChangeRepository
    {
        public TicketChangeRepository(IDbContext dbContext) : base(dbContext) { }

        public void UpdateTicketId(int originalTicketId, int newTicketId)
        {
            Log.Trace("{OriginalTicketId} {NewTicketId}", originalTicketId, newTicketId);
            using (var scope = dbContext.GetScope())
            {
                // Rows already on newTicketId stay as they are, and a source id with no rows
                // updates nothing.
                scope.Connection.Execute("update TicketChange set TicketId=@dst where TicketId=@src", new { src = originalTicketId, dst = newTicketId }, scope.Transaction);
            }
        }

        public void Insert(TicketChange ticketChange)
        {
            Log.Trace();
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Insert(ticketChange, transaction: scope.Transaction);
            }
        }
    }
}
