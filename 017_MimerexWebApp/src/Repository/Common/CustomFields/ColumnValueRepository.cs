/*
 * Updates custom field column values stored as a tree in tColumnValue. One method rewrites the
 * sort order of several rows, and the other moves a row under a new parent. Both run on the
 * ambient ConnectionScope and its transaction, with Dapper's query cache turned off.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.CustomFields.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common.CustomFields
{
    public class ColumnValueRepository : IColumnValueRepository
    {
        /// <summary>
        /// Each pair sets row id to the position orderTo. The updates run one statement per pair in
        /// the order given, and an empty sequence runs nothing.
        /// </summary>
        public async Task SwapOrdersAsync(IEnumerable<(int id, int orderTo)> swaps, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            foreach (var (id, order) in swaps)
            {
                // The nOrder != @order condition skips rows that already have the target order, so
                // those cause no write.
                string query = @"UPDATE tColumnValue SET nOrder = @order 
                      WHERE iColumnValueId = @id AND nOrder != @order";

                await scope.Connection.ExecuteAsync(
                    new CommandDefinition(query,
                        new { order, id },
                        scope.Transaction,
                        flags: CommandFlags.NoCache,
                        cancellationToken: cancellationToken
                ));
            }
        }

        /// <summary>
        /// A null newParentId stores NULL in ParentValue, which makes the node a root.
        /// </summary>
        public async Task ChangeLevelAsync(int nodeId, int? newParentId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            string query = @"UPDATE tColumnValue SET ParentValue = @newParentId 
              WHERE iColumnValueId = @nodeId";

            await scope.Connection.ExecuteAsync(
                    new CommandDefinition(query,
                        new { nodeId, newParentId },
                        scope.Transaction,
                        flags: CommandFlags.NoCache,
                        cancellationToken: cancellationToken
                ));
        }
    }
}
