/*
 * Inserts rows linking a ticket template to a value for one column, inside the scope's connection
 * and transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;
using NLog;

namespace Mimerex.API.SD.Repository
{
    internal class TicketTemplateColumnValueRepository : RepositoryBase, ITicketTemplateColumnValueRepository
    {
        public TicketTemplateColumnValueRepository(IDbContext dbContext) : base(dbContext) { }

        public int Insert(TicketTemplateColumnValue ticketTemplateColumnValue)
        {
            Log.Trace("{TicketTemplateColumnValue}", ticketTemplateColumnValue);

            using (var scope = dbContext.GetScope())
            {
                // Dapper.Contrib's Insert returns the new identity as a long, and it is narrowed
                // to int here.
                return (int)scope.Connection.Insert(ticketTemplateColumnValue, scope.Transaction);
            }
        }
    }
}
