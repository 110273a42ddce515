/*
 * Reads and updates agent scan records through Dapper: it stamps a node's last agent contact time,
 * finds the earliest pending scan for a node, loads a pending scan by id, marks a scan as created,
 * and reads two service settings. Each method opens its own scope and passes that scope's
 * transaction and the cancellation token with its command. A scan counts as pending while
 * dteCreated is null and its options use method 5 or 7, so UpdateScanCreatedDateAsync removes it
 * from what both scan queries return.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM
{
    public class AgentRepository(IDbContext dbContext) : BaseRepository(dbContext), IAgentRepository
    {
        public async Task UpdateLastCallAsync(int objectId, CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();

            // GETUTCDATE runs on the database server, so the stamp is server UTC time, not the
            // caller's clock.
            var sql = "update tblNode set LastAgentWSContact = GETUTCDATE() where intNodeId = @objectId";
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { objectId }, scope.Transaction, cancellationToken: cancellationToken));
        }

        public async Task<AgentNextScheduledScan> GetNextScheduledScanAsync(int objectId, CancellationToken cancellationToken)
        {
            string sql = @"
            select top 1
	            D.intDetectId as ScanId,
                D.lintDetectKindId as ScanType,
                bolSwFull as SwFull,
                txtSwInclude as SwInclude,
                txtSwExclude as SwExclude
            from tblDetect D
                join tblDetectOpts DO on DO.lintDetectId = D.intDetectId
            where D.lintComputerNodeId = @objectId
                and D.dteCreated is null
                and DO.lintDetectMethodId in (5,7) -- Automatically, Autonomous agent
            order by D.dteRqCreated asc";

            using var scope = dbContext.GetScope();
            // Null when the node has no pending scan; TOP 1 with the ascending dteRqCreated order
            // picks the earliest requested one.
            var nextScan = await scope.Connection.QueryFirstOrDefaultAsync<AgentNextScheduledScan>(new CommandDefinition(sql, new { objectId }, scope.Transaction, cancellationToken: cancellationToken));
            return nextScan;
        }

        public async Task<string?> GetAzureBlobConnectionStringAsync(CancellationToken cancellationToken)
        {
            string? result;
            using (var scope = dbContext.GetScope())
            {
                // ExecuteScalar yields the first column of the first row, or null when the table
                // has no rows.
                result = await scope.Connection.ExecuteScalarAsync<string?>(new CommandDefinition("select AutoLoadStorageConString from MimerexServiceSettings", transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
            return result;
        }

        public async Task UpdateScanCreatedDateAsync(int scanId, CancellationToken cancellationToken)
        {
            string sql = @"
            update tblDetect 
            set dteCreated = getutcdate(), DetectSourceMethod = @method 
            where intDetectId = @scanId";

            using var scope = dbContext.GetScope();
            // Writes method 7, one of the two values the scan queries accept, alongside the
            // creation stamp.
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { scanId, method = 7 }, scope.Transaction, cancellationToken: cancellationToken));
        }

        public async Task<string?> GetAutoLoadFolderAsync(CancellationToken cancellationToken)
        {
            string? result;
            using (var scope = dbContext.GetScope())
            {
                result = await scope.Connection.ExecuteScalarAsync<string?>(new CommandDefinition("select AutoLoadFolder from MimerexServiceSettings where AutoLoadActive = 1", transaction: scope.Transaction, cancellationToken: cancellationToken));
            }
            return result;
        }

        public async Task<tblDetect?> GetScanDataByIdAsync(int scanId, CancellationToken cancellationToken)
        {
            string sql = @"
            select D.*
            from tblDetect D
                inner join tblDetectOpts DO on DO.lintDetectId = D.intDetectId
            where D.dteCreated is null
                and (DO.lintDetectMethodId = 5 OR DO.lintDetectMethodId = 7)
                and D.intDetectId=@scanId";

            using var scope = dbContext.GetScope();
            // Null when the id is missing, already created, or has no options row with method 5 or
            // 7.
            var scanData = await scope.Connection.QueryFirstOrDefaultAsync<tblDetect>(new CommandDefinition(sql, new { scanId }, scope.Transaction, cancellationToken: cancellationToken));
            return scanData;
        }
    }
}
