/*
 * Counts enabled apps with one scalar query on the scoped connection and transaction, passing the
 * caller's token through the CommandDefinition so the query can be cancelled.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository
{
    internal class AppsRepository(IDbContext dbContext) : RepositoryBase(dbContext), IAppsRepository
    {
        public async Task<int> GetEnabledCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            const string sql = @"
                select count(1) cnt from Apps.App where IsEnabled = 1";

            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }
}
