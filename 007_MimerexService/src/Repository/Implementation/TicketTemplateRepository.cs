/*
 * Counts ticket templates that have no RemovedDate. One method counts all of them, and the other
 * counts only those with Planning set to 1. Each method opens its own connection scope and passes
 * the scope's transaction and the caller's cancellation token to its command.
 */
using Mimerex.Context;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Implementation
{
    public class TicketTemplateRepository : RepositoryBase, ITicketTemplateRepository
    {
        public TicketTemplateRepository(ILogger<TicketTemplateRepository> logger) : base(logger) { }

        /// <inheritdoc/>
        public async Task<int> GetCountAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = MimerexContext.GetConnectionScope();
            // A null RemovedDate is what marks a template as live, so soft-removed templates are
            // left out.
            int result = await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"select count(1) cnt from TicketTemplate where RemovedDate is null",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            return result;
        }

        /// <inheritdoc/>
        public async Task<int> GetPlannedCountAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = MimerexContext.GetConnectionScope();
            // This query uses the same filter as GetCountAsync plus Planning = 1. Its result can
            // therefore never exceed that total when both run against unchanged data.
            int result = await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"select count(1) cnt from TicketTemplate where RemovedDate is null and Planning = 1",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            return result;
        }
    }
}
