/*
 * Stores a single TicketTemplateColumnValue row through Dapper.Contrib, using the connection and
 * transaction of a scope taken from the injected database context.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.API.SD.Model;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using static Dapper.SqlMapper;

namespace Mimerex.API.SD.Repository.Implementation
{
    internal class TicketTemplateColumnValueRepository : RepositoryBase, ITicketTemplateColumnValueRepository
    {
        public TicketTemplateColumnValueRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public int Insert(TicketTemplateColumnValue ticketTemplateColumnValue)
        {
            Log.Trace("{TicketTemplateColumnValue}", ticketTemplateColumnValue);

            using (var scope = dbContext.GetScope())
            {
                // Contrib's Insert returns the generated identity as a long, which is narrowed to
                // int for callers; the scope is disposed as the method returns.
                return (int)scope.Connection.Insert(ticketTemplateColumnValue, transaction: scope.Transaction);
            }
        }
    }
}
