/*
 * Counts the apps whose IsEnabled flag is 1. It uses a connection scope that is disposed when the
 * method returns, and the command carries the scope's transaction and the caller's cancellation
 * token.
 */
using Mimerex.Context;
using Microsoft.Extensions.Logging;
using Dapper;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Repository.Implementation
{
    public class AppsRepository : RepositoryBase, IAppsRepository
    {
        public AppsRepository(ILogger<AppsRepository> logger) : base(logger) { }

        /// <inheritdoc/>
        public async Task<int> GetEnabledCountAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = MimerexContext.GetConnectionScope();
            // ExecuteScalar reads the first column of the single row that COUNT returns. An empty
            // App table gives 0.
            int result = await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"
                select count(1) cnt from Apps.App where IsEnabled = 1",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            return result;
        }
    }
}
