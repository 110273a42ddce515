namespace Mimerex.API.SD.Repository
{
    using System.Collections.Generic;
    using System.Linq;
    using Mimerex.API.Common.Model.Database;
    using Mimerex.API.Common.Repository;
    using Mimerex.API.SD.Repository.Interfaces;
    using Mimerex.Context.DB;
    using Dapper;

    /// <summary>
    /// Ticket tag repository
    /// </summary>
    [RegisterTransientDependency(Interface = typeof(ITicketTagRepository))]
    internal class TicketTagRepository : RepositoryBase, ITicketTagRepository
    {
        /// <summary>
        /// Creates a new <see cref="TicketTagRepository"/> instance.
        /// </summary>
        /// <param name="dbContext"></param>
        public TicketTagRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Inserts a new <see cref="TicketTag"/> entity into database.
        /// </summary>
        /// <param name="ticketTag"></param>
        public void Create(TicketTag ticketTag)
        {
            Log.Trace("");
            // Delegates to the generic insert on RepositoryBase, inside the current database
            // context.
            Create<TicketTag>(ticketTag);
        }

        /// <summary>
        /// Gets all <see cref="TicketTag"/> for given ticket.
        /// </summary>
        /// <param name="ticketId"></param>
        /// <returns></returns>
        public IEnumerable<TicketTag> GetAll(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            using (var connectionScope = this.dbContext.GetScope())
            {
                // The query runs on the scope's connection and transaction. All tags of the ticket
                // are returned in no set order, and an unknown ticket gives an empty sequence.
                return connectionScope.Connection.Query<TicketTag>(
                    "select * from TicketTag where TicketId = @ticketId", new
                    {
                        ticketId = ticketId
                    }, connectionScope.Transaction);
            }
        }

        /// <summary>
        /// Deletes <see cref="TicketTag"/> entities with the specified ids.
        /// </summary>
        /// <param name="ticketTags">Ticket tags to remove</param>
        public void Remove(IEnumerable<TicketTag> ticketTags)
        {
            Log.Trace("");
            // Skips the database call when there is nothing to delete, because Dapper would expand
            // an empty list into an IN clause that cannot match anything.
            if (ticketTags.Any())
            {
                using (var connectionScope = this.dbContext.GetScope())
                {
                    // Dapper expands @ids into one parameter per id. Duplicate ids are harmless,
                    // and ids with no matching row are ignored. The sequence is enumerated again
                    // here, after Any().
                    connectionScope.Connection.Execute(
                        "delete from TicketTag WHERE id in @ids", new
                        {
                            ids = ticketTags.Select(t => t.id)
                        }, connectionScope.Transaction);
                }
            }
        }
    }
}
