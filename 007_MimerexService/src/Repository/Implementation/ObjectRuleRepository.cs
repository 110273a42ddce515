/*
 * Counts object rules and the history entries whose intFlags equals 2816, either overall or for a
 * single calendar month. Each method opens its own connection scope and runs one scalar COUNT
 * query with the scope's transaction and the caller's cancellation token.
 */
using Mimerex.API.Common;
using Mimerex.Context;
using Mimerex.Global.Entities.Database;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Implementation
{
    public class ObjectRuleRepository : RepositoryBase, IObjectRuleRepository
    {
        public ObjectRuleRepository(ILogger<ObjectRuleRepository> logger) : base(logger) { }

        /// <inheritdoc/>
        public async Task<int> GetRulesCountAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = MimerexContext.GetConnectionScope();
            int result = await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"
                select count(*) from ObjectRule",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            return result;
        }

        /// <inheritdoc/>
        public async Task<int> GetTotalMovedObjects(CancellationToken cancellationToken)
        {
            logger.LogTrace("");

            using var scope = MimerexContext.GetConnectionScope();
            // The filter compares intFlags for equality, not by a bit test. A history row whose
            // flags hold 2816 plus any other bit is therefore not counted.
            int result = await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"
                select count(*) from tblHistory where intFlags = 2816",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            return result;
        }

        /// <inheritdoc/>
        public async Task<int> GetMovedObjectInMonth(int month, int year, CancellationToken cancellationToken)
        {
            logger.LogTrace("");

            using var scope = MimerexContext.GetConnectionScope();
            // Month and year are matched separately on dteDateTime, in the time base stored in
            // that column. For example, month 3 and year 2023 count only March 2023 entries. A
            // month outside 1 to 12 matches no row and gives 0.
            int result = await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"
                select count(*)
                from tblHistory
                where intFlags = 2816 
                    and MONTH(dteDateTime) = @month 
                    and YEAR(dteDateTime) = @year",
            new { month, year },
            transaction: scope.Transaction,
            cancellationToken: cancellationToken));

            return result;
        }
    }
}
