/*
 * Checks whether a ticket relation type id exists, using one count query run in a database scope.
 */
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.SD.Repository
{
    class TicketRelationTypeRepository : RepositoryBase, ITicketRelationTypeRepository
    {
        public TicketRelationTypeRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// COUNT(*) always yields one row, so the nullable result is not null here. If it were
        /// null, the lifted comparison would give false.
        /// </summary>
        public bool Exists(int id)
        {
            Log.Trace("{Id}", id);

            using (var connection = dbContext.GetScope())
            {
                var numberOfRecordsWithId = connection.Connection.QuerySingleOrDefault<int?>(
                                    "SELECT COUNT(*) FROM TicketRelationType WHERE id = @RelationTypeId",
                                    new { RelationTypeId = id },
                                    connection.Transaction);

                return numberOfRecordsWithId > 0;
            }
        }
    }
}
