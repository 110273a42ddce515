/*
 * Accesses opening-hours data. It checks whether one definition is active at the current UTC time
 * using two database functions, lists all tOpeningHours rows, and runs the stored procedure
 * spOpeningHoursCache_Update for one id. Each method opens its own scope and runs its command in
 * that scope's transaction.
 */
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.API.SD.Repository.Interface;
using Dapper;
using System.Collections.Generic;
using Mimerex.Context.DB;
using System.Linq;
using System;
using System.Threading;

namespace Mimerex.API.SD.Repository.Implementation;

internal class OpeningHoursRepository : RepositoryBase, IOpeningHoursRepository
{
    public OpeningHoursRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Returns true only when the query yields a row, which happens when dbo.fDeadline for the id
    /// at the current UTC time, with 0 as its third argument, equals dbo.fDateHoursMinutes of the
    /// current UTC time.
    /// </summary>
    public bool IsCurrentlyActive(int openingHoursId)
    {
        Log.Trace("{OpeningHoursId}", openingHoursId);
        using (var connScope = dbContext.GetScope())
        {
            return connScope.Connection.Query<int>(@"SELECT 1 WHERE dbo.fDeadline(@openingHoursId,GETUTCDATE(),0) = dbo.fDateHoursMinutes(GETUTCDATE())", new { openingHoursId }, connScope.Transaction, true).Any();
        }
    }

    public async Task<IEnumerable<tOpeningHours>> GetAllAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var connScope = dbContext.GetScope();
        return await connScope.Connection.QueryAsync<tOpeningHours>(new CommandDefinition("SELECT * FROM tOpeningHours", transaction: connScope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Executes the stored procedure with the id as its only parameter; nothing is read back.
    /// </summary>
    public async Task UpdateCacheAsync(int id, CancellationToken cancellationToken)
    {
        Log.Trace("{Id}", id);
        using var connScope = dbContext.GetScope();
        await connScope.Connection.ExecuteAsync(new CommandDefinition("spOpeningHoursCache_Update", new { id }, connScope.Transaction, commandType: System.Data.CommandType.StoredProcedure, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
}
