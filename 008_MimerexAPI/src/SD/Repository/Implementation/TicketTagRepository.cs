/*
 * Stores, lists and deletes the tags linked to tickets. Each call opens its own scope from the
 * injected context and uses that scope's transaction.
 */
using Mimerex.API.Areas.Enums;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.SD.Repository.Implementation
{
    class TicketTagRepository : RepositoryBase, ITicketTagRepository
    {
        public TicketTagRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public void Create(TicketTag ticketTag)
        {
            Log.Trace();
            // Insertion goes through the generic Create of the base repository.
            Create<TicketTag>(ticketTag);
        }

        public IEnumerable<TicketTag> GetAll(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            using (var scope = dbContext.GetScope())
            {
                // All tag rows for the ticket are returned, with no Removed filter, in whatever
                // order the database gives them.
                return scope.Connection.Query<TicketTag>("select * from TicketTag where TicketId = @ticketId", new { ticketId }, scope.Transaction);
            }
        }

        public void Remove(IEnumerable<TicketTag> ticketTags)
        {
            Log.Trace();
            // With an empty input, no scope is opened and no statement is sent.
            if (ticketTags.Any())
            {
                using (var scope = dbContext.GetScope())
                {
                    // Dapper expands the ids sequence into one parameter per id inside the IN
                    // list, so a single statement deletes every given tag.
                    scope.Connection.Execute("delete from TicketTag WHERE id in @ids", new { ids = ticketTags.Select(t => t.id) }, scope.Transaction);
                }
            }
        }
    }
}
