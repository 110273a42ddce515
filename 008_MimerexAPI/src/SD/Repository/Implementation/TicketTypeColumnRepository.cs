/*
 * Reads and adds the links between ticket types and columns in TicketTypeColumn, each call running
 * on a scope from the injected database context.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using static Dapper.SqlMapper;

namespace Mimerex.API.SD.Repository.Implementation
{
    internal class TicketTypeColumnRepository : RepositoryBase, ITicketTypeColumnRepository
    {
        public TicketTypeColumnRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public IEnumerable<TicketTypeColumn> GetById(int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);

            using (var scope = dbContext.GetScope())
            {
                // Only ColumnId is selected, so the other TicketTypeColumn properties keep their
                // defaults. The join drops links to columns that have a Removed value, and an
                // unknown type gives an empty sequence.
                return scope.Connection.Query<TicketTypeColumn>(
                    @"
SELECT TTC.ColumnId
                    FROM TicketTypeColumn TTC JOIN tColumn C ON TTC.ColumnId = C.iColumnId AND C.Removed IS NULL
                    WHERE TicketTypeId = @ticketTypeId",
                    new { ticketTypeId },
                    scope.Transaction);
            }
        }

        public void Insert(TicketTypeColumn ticketTypeColumn)
        {
            Log.Trace("{TicketTypeColumn}", ticketTypeColumn);

            using (var scope = dbContext.GetScope())
            {
                // The transaction is passed by position into Contrib's transaction parameter, and
                // the returned id is ignored.
                scope.Connection.Insert(ticketTypeColumn, scope.Transaction);
            }
        }
    }
}
