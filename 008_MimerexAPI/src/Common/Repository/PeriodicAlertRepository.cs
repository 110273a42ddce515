/*
 * Persists periodic alert state and runs queries an alert supplies. Updates go through the shared
 * context scope, while the query method runs on a connection the caller passes in.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using NLog;

namespace Mimerex.API.Common.Repository
{
    class PeriodicAlertRepository : RepositoryBase, IPeriodicAlertRepository
    {
        public PeriodicAlertRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public async Task UpdateAsync(PeriodicAlert periodicAlert)
        {
            Log.Trace("{Id}", periodicAlert?.id);
            // Traces the id, then hands the whole entity to the base class update.
            await base.UpdateAsync(periodicAlert);
        }
        
        public async Task UpdateErrorMessageAsync(int periodicAlertId, string message)
        {
            Log.Trace("{PeriodicAlertId} {Message}", periodicAlertId, message);
            using var Scope = dbContext.GetScope();
            // Overwrites only ErrorMessage of one alert; an unknown id changes no row.
            await Scope.Connection.ExecuteAsync(
                "update PeriodicAlert set ErrorMessage = @message where id = @periodicAlertId",
                new { message, periodicAlertId }, Scope.Transaction);
        }

        public async Task<IEnumerable<object>> QueryAsyncOnSpecificConnection(
            System.Data.IDbConnection dbConnection,
            string sqlQuery,
            int commandTimeout,
            CancellationToken cancellationToken)
        {
            Log.Trace("{SqlQuery} {CommandTimeout}", sqlQuery, commandTimeout);
            // Runs on the given connection without the context scope's transaction, so the caller
            // owns that connection and its lifetime. Buffered loads every row as a dynamic object
            // before returning, and commandTimeout is in seconds. The full SQL text is written to
            // the trace log.
            return await dbConnection.QueryAsync(new CommandDefinition(
                sqlQuery,
                commandTimeout: commandTimeout,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }
    }
}
