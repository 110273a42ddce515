/*
 * Reads and adds links between ticket types and custom columns, using the scope's connection and
 * transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using NLog;

namespace Mimerex.API.SD.Repository
{
    internal class TicketTypeColumnRepository : RepositoryBase, ITicketTypeColumnRepository
    {
        public TicketTypeColumnRepository(IDbContext dbContext) : base(dbContext) { }

        public IEnumerable<TicketTypeColumn> GetById(int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);

            using (var scope = dbContext.GetScope())
            {
                // Only ColumnId is selected, so every other TicketTypeColumn property keeps its
                // default. Links to columns with a non-null Removed are left out.
                return scope.Connection.Query<TicketTypeColumn>(@"
SELECT TTC.ColumnId
                    FROM TicketTypeColumn TTC JOIN tColumn C ON TTC.ColumnId = C.iColumnId AND C.Removed IS NULL
                    WHERE TicketTypeId = @ticketTypeId", new { ticketTypeId },
                scope.Transaction);
            }
        }

        public void Insert(TicketTypeColumn ticketTypeColumn)
        {
            Log.Trace("{TicketTypeColumn}", ticketTypeColumn);

            using (var scope = dbContext.GetScope())
            {
                // The id that Dapper.Contrib returns is discarded.
                scope.Connection.Insert(ticketTypeColumn, scope.Transaction);
            }
        }
    }
}
