/*
 * Counts custom fields in two ways. One counts every column that CustomColumn reports for a named
 * custom table; the other counts the tColumn rows flagged for inclusion in integrations.
 */
using Mimerex.API.Common;
using Mimerex.Context;
using Mimerex.Global.Entities.Database;
using Dapper;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Implementation
{
    internal class CustomFieldRepository : RepositoryBase, ICustomFieldRepostory
    {
        public CustomFieldRepository(ILogger<RepositoryBase> logger) : base(logger) { }

        /// <inheritdoc/>
        public int GetCustomFieldCount(string customTable)
        {
            // This count does not open a connection scope here. It enumerates the whole sequence
            // returned for customTable just to get its length.
            return CustomColumn.GetAllColumns(customTable).Count();
        }

        /// <inheritdoc/>
        public async Task<int> GetIncludedCustomFieldCountAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = MimerexContext.GetConnectionScope();
            // Only rows with IncludeInIntegrations equal to 1 are counted, across every table in
            // tColumn. No matching rows gives 0.
            int result = await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(@"
                SELECT COUNT(1)
                FROM tColumn
                WHERE IncludeInIntegrations = 1",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            return result;
        }
    }
}
