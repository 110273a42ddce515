/*
 * Runs a caller-supplied SQL string through Dapper on a scope from the database context and
 * returns the rows as dynamic objects.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;

using Dapper;

namespace Mimerex.API.Common.Repository.Implementation
{
    internal class CustomQueryRepository : RepositoryBase, ICustomQueryRepository
    {
        public CustomQueryRepository(IDbContext dbContext) : base(dbContext) { }

        public IEnumerable<object> Query(string query)
        {
            Log.Trace("{Query}", query);

            using (var scope = dbContext.GetScope())
            {
                // Dapper buffers rows by default, so all are read before the scope is disposed.
                return scope.Connection.Query(query, transaction: scope.Transaction);
            }
        }
    }
}
