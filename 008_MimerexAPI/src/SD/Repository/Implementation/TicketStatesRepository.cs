/*
 * Reads ticket-state configuration from SQL Server through Dapper: one method lists the states of
 * a ticket type, and the others each return a single count of states that have some form or
 * notification feature. Each method opens its own scope from the injected context and passes the
 * scope's transaction with its command, so the queries share no state and can be called in any
 * order. Every query skips rows whose Removed column is set, and each count comes from one scalar
 * query.
 */
using Mimerex.API.Areas.Enums;
using Mimerex.API.Common.Enums.Database;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.API.Common.Tools;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using FastMember;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Repository.Implementation
{
    class TicketStatesRepository : RepositoryBase, ITicketStatesRepository
    {
        public TicketStatesRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public IEnumerable<TicketState> GetByTicketTypeId(int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);
            using (var scope = dbContext.GetScope())
            {
                // The parameter is named with nameof, so the @ticketTypeId placeholder matches the
                // anonymous object's property. Order is bracketed because it is a T-SQL keyword.
                // Dapper's Query buffers by default, so the rows are read before the scope is
                // disposed.
                return scope.Connection.Query<TicketState>($"SELECT *, TicketState _TicketState FROM TicketState WHERE TicketTypeId = @{nameof(ticketTypeId)} AND Removed IS NULL ORDER BY [Order] ASC", new { ticketTypeId }, scope.Transaction);
            }
        }

        public async Task<int> GetStatesCountWithMandatoryFieldsAsync(CancellationToken cancellationToken)
        {
            Log.Trace();
            using var scope = dbContext.GetScope();
            // A state counts once, however many required form columns it has, because EXISTS stops
            // at the first match.
            var sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND EXISTS (
                        SELECT 1 FROM dbo.TicketStatusTransitionFormColumn AS fc
                        WHERE fc.StatusId = ts.id AND fc.Required = 1
                    )";

            // COUNT(*) always yields one non-null row, so the scalar is 0 rather than null when no
            // state matches.
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql,
                transaction: scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }

        public async Task<int> GetStatesCountWithNonMandatoryFieldsExcludingResolvedAsync(CancellationToken cancellationToken)
        {
            Log.Trace();
            using var scope = dbContext.GetScope();
            // A state whose TicketStateBehaviorId is NULL is also left out, because NULL <> 3 is
            // not true in SQL.
            var sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND ts.TicketStateBehaviorId <> 3
                    AND EXISTS (
                        SELECT 1 FROM dbo.TicketStatusTransitionFormColumn AS fc
                        WHERE fc.StatusId = ts.id AND fc.Required = 0
                    )";

            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql,
                transaction: scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }

        public async Task<int> GetStatesCountWithNonMandatoryFieldsResolvedOnlyAsync(CancellationToken cancellationToken)
        {
            Log.Trace();
            using var scope = dbContext.GetScope();
            // This needs at least two non-required columns per state, not just one. For example, a
            // behavior-3 state with one optional column is not counted, but one with two is.
            var sql = @"SELECT COUNT(*) AS StateCount
                    FROM dbo.TicketState AS ts
                    WHERE ts.Removed IS NULL
                      AND ts.TicketStateBehaviorId = 3
                      AND (
                            SELECT COUNT(*)
                            FROM dbo.TicketStatusTransitionFormColumn AS fc
                            WHERE fc.StatusId = ts.id AND fc.Required = 0
                          ) >= 2;";

            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql,
                transaction: scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }

        // Kolik stavů má TicketState.SendNotificationForRequester = 1.
        public async Task<int> GetStatesCountWithNotificationForRequestersAsync(CancellationToken cancellationToken)
        {
            Log.Trace();
            using var scope = dbContext.GetScope();
            // Only the value 1 counts. Both 0 and NULL are left out.
            var sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND ts.SendNotificationForRequester = 1";

            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql,
                transaction: scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }

        // Kolik stavů má povolené pole @CommentForRequester (iColumnId representující tento název).
        public async Task<int> GetStatesCountWithCommentForRequesterAsync(CancellationToken cancellationToken)
        {
            Log.Trace();
            using var scope = dbContext.GetScope();
            // The inner lookup must return at most one iColumnId, or SQL Server raises an error.
            // If no tColumn row matches, the comparison is with NULL and the count is 0.
            var sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND EXISTS (
                        SELECT 1 FROM dbo.TicketStatusTransitionFormColumn AS fc
                        WHERE fc.StatusId = ts.id
                          AND fc.ColumnId = (
                              SELECT iColumnId FROM dbo.tColumn
                              WHERE sTable = 'tHdTicket' AND sColumn = '@CommentForRequester'
                          )
                    )";

            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql,
                transaction: scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }

        // Kolik stavů má FormScriptExtension.Javascript neprázdný.
        public async Task<int> GetStatesCountWithCustomJavascriptAsync(CancellationToken cancellationToken)
        {
            Log.Trace();
            using var scope = dbContext.GetScope();
            // Trimming and then NULLIF treat a whitespace-only or NULL script as empty, so only
            // states with real script text are counted.
            var sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND EXISTS (
                        SELECT 1 FROM dbo.FormScriptExtension AS js
                        WHERE js.StatusId = ts.id
                          AND NULLIF(LTRIM(RTRIM(js.Javascript)), '') IS NOT NULL
                    )";

            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql,
                transaction: scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }
    }
}
