/*
 * Reads ticket states from the database with Dapper, each method opening its own connection scope
 * from dbContext and passing that scope's transaction so the query runs inside it. One method
 * lists the states of a ticket type in display order. The rest are async queries that each return
 * a single count over states whose Removed column is NULL, filtered by linked form columns,
 * behavior id, a notification flag or attached script text.
 */
namespace Mimerex.API.SD.Repository
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Mimerex.API.Common.Model.Database;
    using Mimerex.API.Common.Repository;
    using Mimerex.API.SD.Repository.Interfaces;
    using Mimerex.Context.DB;
    using Dapper;
    using NLog;

    /// <summary>
    /// Ticket states repository.
    /// </summary>
    [RegisterTransientDependency(Interface = typeof(ITicketStatesRepository))]
    internal class TicketStatesRepository : RepositoryBase, ITicketStatesRepository
    {
        /// <summary>
        /// Creates a new <see cref="TicketStatesRepository"/> instance.
        /// </summary>
        /// <param name="dbContext"></param>
        public TicketStatesRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Gets collection of ticket states by ticket type id
        /// </summary>
        /// <param name="ticketTypeId"></param>
        /// <returns></returns>
        public IEnumerable<TicketState> GetByTicketTypeId(int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);

            // The scope is disposed when the method returns. Dapper's Query buffers rows by
            // default, so the returned sequence is already filled before the connection scope
            // closes.
            using (var connectionScope = this.dbContext.GetScope())
            {
                // The TicketState column comes back a second time under the alias _TicketState.
                // [Order] is bracketed because ORDER is a reserved word in SQL.
                return connectionScope.Connection.Query<TicketState>(
                    "SELECT *, TicketState " +
                    "_TicketState FROM TicketState WHERE TicketTypeId = @ticketTypeId AND Removed IS NULL " +
                    "ORDER BY [Order] ASC", new
                    {
                        ticketTypeId = ticketTypeId
                    }, connectionScope.Transaction);
            }
        }

        #region Validation queries

        public async Task<int> GetStatesCountWithMandatoryFieldsAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            // A using declaration keeps the scope open until the method ends, which is after the
            // awaited query has finished.
            using var scope = this.dbContext.GetScope();
            // EXISTS counts each state once, however many required columns it has. For example, a
            // state with three required columns adds 1, not 3.
            const string sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND EXISTS (
                        SELECT 1 FROM dbo.TicketStatusTransitionFormColumn AS fc
                        WHERE fc.StatusId = ts.id AND fc.Required = 1
                    )";
            // CommandDefinition carries the transaction and the cancellation token, which the
            // plain ExecuteScalarAsync overload used elsewhere would not take together.
            var cmd = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
            // ExecuteScalarAsync reads the first column of the first row, which here is the
            // COUNT(*) result.
            return await scope.Connection.ExecuteScalarAsync<int>(cmd);
        }

        public async Task<int> GetStatesCountWithNonMandatoryFieldsExcludingResolvedAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            // States with behavior id 3 are left out. A state with both required and non-required
            // columns is counted here and also by the mandatory-fields query.
            const string sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND ts.TicketStateBehaviorId <> 3
                    AND EXISTS (
                        SELECT 1 FROM dbo.TicketStatusTransitionFormColumn AS fc
                        WHERE fc.StatusId = ts.id AND fc.Required = 0
                    )";
            var cmd = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
            return await scope.Connection.ExecuteScalarAsync<int>(cmd);
        }

        public async Task<int> GetStatesCountWithNonMandatoryFieldsResolvedOnlyAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            // This counts only behavior id 3 states with at least two non-required columns, so
            // together with the query above it covers every behavior id. For example, one optional
            // column gives 1 >= 2, which is false, so the state is not counted, while two optional
            // columns make it count.
            const string sql = @"SELECT COUNT(*) AS StateCount
                    FROM dbo.TicketState AS ts
                    WHERE ts.Removed IS NULL
                      AND ts.TicketStateBehaviorId = 3
                      AND (
                            SELECT COUNT(*)
                            FROM dbo.TicketStatusTransitionFormColumn AS fc
                            WHERE fc.StatusId = ts.id AND fc.Required = 0
                          ) >= 2;";
            var cmd = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
            return await scope.Connection.ExecuteScalarAsync<int>(cmd);
        }

        public async Task<int> GetStatesCountWithNotificationForRequestersAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            const string sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND ts.SendNotificationForRequester = 1";
            var cmd = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
            return await scope.Connection.ExecuteScalarAsync<int>(cmd);
        }

        public async Task<int> GetStatesCountWithCommentForRequesterAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            // '@CommentForRequester' sits inside quotes, so it is a literal column name and not a
            // Dapper parameter. If the tColumn lookup finds no row, the comparison with NULL never
            // matches and the count is 0. If it finds more than one row, SQL Server raises an
            // error.
            const string sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND EXISTS (
                        SELECT 1 FROM dbo.TicketStatusTransitionFormColumn AS fc
                        WHERE fc.StatusId = ts.id
                          AND fc.ColumnId = (
                              SELECT iColumnId FROM dbo.tColumn
                              WHERE sTable = 'tHdTicket' AND sColumn = '@CommentForRequester'
                          )
                    )";
            var cmd = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
            return await scope.Connection.ExecuteScalarAsync<int>(cmd);
        }

        public async Task<int> GetStatesCountWithCustomJavascriptAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            // NULLIF over the trimmed text makes NULL, empty and whitespace-only scripts all count
            // as no script, so only states with some non-blank Javascript are counted.
            const string sql = @"SELECT COUNT(*) FROM dbo.TicketState AS ts
                  WHERE ts.Removed IS NULL
                    AND EXISTS (
                        SELECT 1 FROM dbo.FormScriptExtension AS js
                        WHERE js.StatusId = ts.id
                          AND NULLIF(LTRIM(RTRIM(js.Javascript)), '') IS NOT NULL
                    )";
            var cmd = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
            return await scope.Connection.ExecuteScalarAsync<int>(cmd);
        }

        #endregion

    }
}
