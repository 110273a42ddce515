/*
 * Counts tColumn rows whose IncludeInIntegrations flag is 1. It runs one Dapper scalar query on
 * the connection and transaction of a scope taken from the injected context. The count covers
 * columns of every table, and the query honours the caller's cancellation token.
 */
using Dapper;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// The query is the one the service (007) runs for the same figure.
    /// </summary>
    internal class CustomFieldRepository(IDbContext dbContext) : RepositoryBase(dbContext), ICustomFieldRepository
    {
        public async Task<int> GetIncludedCustomFieldCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
                SELECT COUNT(1)
                FROM tColumn
                WHERE IncludeInIntegrations = 1",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }
    }
}
