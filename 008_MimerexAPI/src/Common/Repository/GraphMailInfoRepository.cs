/*
 * Tracks mail messages per Graph subscription in the GraphMailInfo table. Rows are inserted and
 * then picked up while they are unprocessed and have fewer than three errors. Each one is then
 * either stamped with a processed date or given an extra error. Rows are deleted one message at a
 * time, per subscription, or in bulk by error count and age. Updates and deletes address rows by
 * the MessageId string, so every row sharing that id is affected. Each call uses its own scope and
 * transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;
using Dapper;

namespace Mimerex.API.Common.Repository
{
    internal class GraphMailInfoRepository : RepositoryBase, IGraphMailInfoRepository
    {
        public GraphMailInfoRepository(IDbContext dbContext) : base(dbContext)
        {
            
        }

        /// <summary>
        /// Dapper.Contrib builds the INSERT from the GraphMailInfo entity.
        /// </summary>
        public async Task InsertAsync(GraphMailInfo graphMailInfo)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            await scope.Connection.InsertAsync(graphMailInfo, scope.Transaction);
        }

        /// <summary>
        /// A row stops being returned once ErrorCount reaches 3 or DateProcessed is set. It then
        /// stays in the table until one of the delete methods removes it.
        /// </summary>
        public async Task<IEnumerable<GraphMailInfo>> GetUnprocessedByGraphSubscriptionIdAsync(int graphSubscriptionId, CancellationToken cancellationToken)
        {
            Log.Trace("{GraphSubscriptionId}", graphSubscriptionId);
            string sqlCommand = @"SELECT *
FROM GraphMailInfo
WHERE GraphSubscriptionId = @graphSubscriptionId
    AND DateProcessed IS NULL
    AND ErrorCount < 3";

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<GraphMailInfo>(
                new CommandDefinition(
                    sqlCommand, 
                    new { graphSubscriptionId },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// With no ORDER BY, TOP 1 picks an unspecified row when several share the MessageId.
        /// </summary>
        public async Task<GraphMailInfo?> GetByMessageIdAsync(string messageId, CancellationToken cancellationToken)
        {
            Log.Trace("{MessageId}", messageId);
            string sqlCommand = @"SELECT TOP 1 *
FROM GraphMailInfo
WHERE MessageId = @messageId";

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryFirstOrDefaultAsync<GraphMailInfo>(
                    new CommandDefinition(
                        sqlCommand, 
                        new { messageId },
                        transaction: scope.Transaction,
                        cancellationToken: cancellationToken));
        }

        public async Task UpdateDateProcessedAsync(DateTime date, string messageId, CancellationToken cancellationToken)
        {
            Log.Trace("{Date} {MessageId}", date, messageId);
            string sqlCommand = @"UPDATE GraphMailInfo
SET DateProcessed = @date
WHERE MessageId = @messageId";

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                new CommandDefinition(
                    sqlCommand, 
                    new { date, messageId },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        public async Task DeleteByMessageIdAsync(string messageId, CancellationToken cancellationToken)
        {
            Log.Trace("{MessageId}", messageId);
            string sqlCommand = @"DELETE FROM GraphMailInfo
WHERE MessageId = @messageId";

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                new CommandDefinition(
                    sqlCommand, 
                    new { messageId },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Each call adds one to ErrorCount and keeps only the latest message. After the third
        /// failure the row drops out of GetUnprocessedByGraphSubscriptionIdAsync.
        /// </summary>
        public async Task UpdateMailErrorDataAsync(string messageId, string errorMessage, CancellationToken cancellationToken)
        {
            Log.Trace("{MessageId} {ErrorMessage}", messageId, errorMessage);
            string sqlCommand = @"UPDATE GraphMailInfo
SET ErrorCount = ErrorCount + 1, LastErrorMessage = @errorMessage
WHERE MessageId = @messageId";

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                new CommandDefinition(
                    sqlCommand, 
                    new { messageId, errorMessage },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        public async Task DeleteByGraphSubscriptionIdAsync(int graphSubscriptionId, CancellationToken cancellationToken)
        {
            Log.Trace("{GraphSubscriptionId}", graphSubscriptionId);
            string sqlCommand = @"DELETE FROM GraphMailInfo
WHERE GraphSubscriptionId = @graphSubscriptionId";

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                new CommandDefinition(
                    sqlCommand, 
                    new { graphSubscriptionId },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Any one of three conditions deletes a row. With maxErrorCount 3 and maxHoursForMessages
        /// 24, it removes rows with 3 or more errors, rows processed 24 or more hours ago, and rows
        /// created 48 or more hours ago. For unprocessed rows DATEDIFF on a NULL DateProcessed
        /// gives NULL, so only the error and creation-age rules can remove them. DATEDIFF(HOUR)
        /// counts hour boundaries crossed, not elapsed minutes.
        /// </summary>
        public async Task DeleteUnnecesaryMessagesAsync(int maxErrorCount, int maxHoursForMessages, CancellationToken cancellationToken)
        {
            Log.Trace("{MaxErrorCount} {MaxHoursForMessages}", maxErrorCount, maxHoursForMessages);
            string sqlCommand = @"DELETE FROM GraphMailInfo
WHERE ErrorCount >= @maxErrorCount
    OR DATEDIFF(HOUR, DateProcessed, GETUTCDATE()) >= @maxHoursForMessages
    OR DATEDIFF(HOUR, DateCreated, GETUTCDATE()) >= (@maxHoursForMessages*2)";

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                new CommandDefinition(
                    sqlCommand, 
                    new { maxErrorCount, maxHoursForMessages },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }
    }
}
