/*
 * Dapper-based storage for automatic monitor creation: one settings row, the list of excluded
 * class ids, the list of scope parent node ids, and three lookups over monitor nodes and their
 * ownership values. Every method opens a scope from dbContext and passes scope.Transaction to each
 * of its commands, so the commands run in whatever transaction that scope carries. The two list
 * setters replace their whole table by deleting every row and then inserting the given ids. The
 * monitor queries join tblNode to NodeCust, so a node with no NodeCust row is never returned or
 * counted.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using cmbClassEnum = Mimerex.API.Common.Model.Database.tblClass.ClassCode;
using cmbNodeKindCode = Mimerex.API.AM.Model.Kind.KindCode;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository;

/// <summary>
/// Reads and writes settings and node data through the dbContext handed to RepositoryBase; holds no
/// state of its own beyond that.
/// </summary>
class AutomaticMonitorCreationRepository : RepositoryBase, IAutomaticMonitorCreationRepository
{
    public AutomaticMonitorCreationRepository(IDbContext dbContext) : base(dbContext)
    { }

    #region Settings

    /// <summary>
    /// Synchronous twin of GetSettingsAsync; QuerySingle throws when AutomaticMonitorCreation holds
    /// zero rows or more than one, so the table must hold exactly one settings row.
    /// </summary>
    public AutomaticMonitorCreation GetSettings()
    {
        Log.Trace("");
        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.QuerySingle<AutomaticMonitorCreation>("SELECT * FROM AutomaticMonitorCreation", transaction: scope.Transaction);
        }
    }

    /// <summary>
    /// Same single-row rule as GetSettings: Dapper's QuerySingleAsync fails on an empty table or on
    /// a second row instead of picking one.
    /// </summary>
    public async Task<AutomaticMonitorCreation> GetSettingsAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace("");
        using (var scope = dbContext.GetScope())
        {
            return await scope.Connection.QuerySingleAsync<AutomaticMonitorCreation>(new CommandDefinition("SELECT * FROM AutomaticMonitorCreation", transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Returns every ClassId in AutomaticMonitorCreationException, in no guaranteed order, and an
    /// empty sequence when the table is empty.
    /// </summary>
    public async Task<IEnumerable<int>> GetAmcExceptionClassIdsAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace("");
        using (var scope = dbContext.GetScope())
        {
            return await scope.Connection.QueryAsync<int>(new CommandDefinition($"SELECT ClassId FROM AutomaticMonitorCreationException", transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Returns every ParentNodeId in AutomaticMonitorCreationScope, unordered, empty when nothing
    /// is stored.
    /// </summary>
    public async Task<IEnumerable<int>> GetAmcScopeParentNodeIdsAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace("");
        using (var scope = dbContext.GetScope())
        {
            return await scope.Connection.QueryAsync<int>(new CommandDefinition($"SELECT ParentNodeId FROM AutomaticMonitorCreationScope", transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Persists only IsEnabled, CreateAnywhere and PlaceAlongside; any other property on settings
    /// is not written.
    /// </summary>
    public async Task UpdateSettingsAsync(AutomaticMonitorCreation settings, CancellationToken cancellationToken = default)
    {
        Log.Trace("");
        using (var scope = dbContext.GetScope())
        {
            // The UPDATE has no WHERE clause, so it rewrites every row, which matches the single
            // settings row that GetSettings requires.
            await scope.Connection.ExecuteAsync(new CommandDefinition("UPDATE AutomaticMonitorCreation SET IsEnabled = @IsEnabled, CreateAnywhere = @CreateAnywhere, PlaceAlongside = @PlaceAlongside", new { settings.IsEnabled, settings.CreateAnywhere, settings.PlaceAlongside }, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Replaces the exception list: the old rows are deleted and classIds inserted, so passing an
    /// empty sequence clears it; classIds is enumerated by Count, Any and Select, so pass a
    /// materialized collection.
    /// </summary>
    public async Task SetExceptionClassIdsAsync(IEnumerable<int> classIds, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ClassesCount}", classIds.Count());
        // The using declaration keeps the scope open until the method ends, so the delete and the
        // insert share one scope and one transaction.
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition("DELETE FROM AutomaticMonitorCreationException", transaction: scope.Transaction, cancellationToken: cancellationToken));
        // Skipping the insert on an empty list leaves the table empty after the delete, e.g.
        // passing an empty list removes all exceptions.
        if (classIds.Any())
        {
            // Given a sequence of parameter objects, Dapper runs the INSERT once per element, e.g.
            // ids 3 and 8 produce two inserted rows.
            await scope.Connection.ExecuteAsync(new CommandDefinition($"INSERT INTO AutomaticMonitorCreationException (ClassId) VALUES (@classId)", classIds.Select(id => new { classId = id }), transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Same replace-all pattern as SetExceptionClassIdsAsync, applied to the scope parent node
    /// list; nodeIds is also enumerated several times.
    /// </summary>
    public async Task SetScopeParentNodeIdsAsync(IEnumerable<int> nodeIds, CancellationToken cancellationToken = default)
    {
        Log.Trace("{NodesCount}", nodeIds.Count());
        using var scope = dbContext.GetScope();
        // Deletion comes first so the stored list ends up equal to nodeIds rather than a union
        // with older rows.
        await scope.Connection.ExecuteAsync(new CommandDefinition("DELETE FROM AutomaticMonitorCreationScope", transaction: scope.Transaction, cancellationToken: cancellationToken));
        if (nodeIds.Any())
        {
            await scope.Connection.ExecuteAsync(new CommandDefinition($"INSERT INTO AutomaticMonitorCreationScope (ParentNodeId) VALUES (@parentNodeId)", nodeIds.Select(id => new { parentNodeId = id }), transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }

    #endregion

    /// <summary>
    /// Finds active monitor-class nodes whose NodeCust serial number matches case- and
    /// accent-insensitively, ranked by how close each sits to the computer with id computerId.
    /// </summary>
    public async Task<IEnumerable<tblNode>> GetMonitorsBySNAsync(string serialNumber, int computerId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{SerialNumber} {ComputerId}", serialNumber, computerId);
        using (var scope = dbContext.GetScope())
        {
            // c and sp are left joins on fixed ids, so they only feed the ranking; rank 0 is a
            // monitor directly under the computer, 1 a monitor under the computer's own parent, 2
            // anything else, ties broken by node id. Example: computer 10 under parent 5, monitors
            // 20 (parent 10), 21 (parent 5), 22 (parent 7) come back as 20, 21, 22. If computerId
            // matches no node, sp is null and rank 1 never applies. tblNode is read with nolock,
            // so uncommitted rows can appear.
            return await scope.Connection.QueryAsync<tblNode>(new CommandDefinition($"SELECT n.* " +
                                                                                    $"FROM tblNode n with(nolock) " +
                                                                                    $"JOIN NodeCust nc on nc.NodeId = n.intNodeId " +
                                                                                    $"LEFT JOIN tblNode c with(nolock) on c.intNodeId = @computerId " +
                                                                                    $"LEFT JOIN tblNode sp with(nolock) on sp.intNodeId = c.lintParentId " +
                                                                                    $"WHERE n.lintClassId = @monitorClassCode " +
                                                                                    $"    AND nc.[SerialNumber] = @serialNumber COLLATE Latin1_General_CI_AI " +
                                                                                    $"    AND n.IsActive = 1 " +
                                                                                    $"ORDER BY " +
                                                                                    $"    CASE " +
                                                                                    $"        WHEN n.lintParentId = @computerId THEN 0 " +
                                                                                    $"        WHEN sp.intNodeId IS NOT NULL AND n.lintParentId = sp.intNodeId THEN 1 " +
                                                                                    $"        ELSE 2 " +
                                                                                    $"    END ASC, " +
                                                                                    $"    n.intNodeId ASC",
                                                                                    new
                                                                                    {
                                                                                        serialNumber,
                                                                                        computerId,
                                                                                        monitorClassCode = (int)cmbClassEnum.Monitor,
                                                                                    },
                                                                                    transaction: scope.Transaction,
                                                                                    cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Returns the tblKindValue of the ownership kind attached to the node's class whose txtValue
    /// equals the node's NodeCust Ownership text, or null when the node, the link or the matching
    /// value is absent; the node is not filtered by class or IsActive.
    /// </summary>
    public async Task<tblKindValue> GetOwnershipValueForObjectAsync(int objectId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ObjectId}", objectId);
        using (var scope = dbContext.GetScope())
        {
            // QueryFirstOrDefaultAsync takes the first row without an ORDER BY, so if several
            // ownership values match, which one returns is not fixed.
            return await scope.Connection.QueryFirstOrDefaultAsync<tblKindValue>(new CommandDefinition($"SELECT " +
                                                                                               $"    tkv.* " +
                                                                                               $"FROM tblNode n with(nolock) " +
                                                                                               $"JOIN NodeCust nc on nc.NodeId = n.intNodeId " +
                                                                                               $"JOIN tblClass c on c.intClassId = n.lintClassId " +
                                                                                               $"JOIN ClassKind ck on ck.ClassId = c.intClassId " +
                                                                                               $"JOIN tblKind k on k.intKindId = ck.KindId and k.intKindCode = @kindCode " +
                                                                                               $"JOIN tblKindValue tkv on tkv.lintKindId = k.intKindId and tkv.txtValue = nc.[Ownership] " +
                                                                                               $"WHERE n.intNodeId = @objectId",
                                                                                               new { objectId, kindCode = (int)cmbNodeKindCode.Ownership },
                                                                                               transaction: scope.Transaction,
                                                                                               cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Returns one tuple per ownership txtValue that has a non-null KindValueBehaviorId; the first
    /// tuple element is filled from all_ids.txtValue, since Dapper maps value tuples by column
    /// position.
    /// </summary>
    public async Task<List<(string KindValueBehaviorId, int Count)>> GetOwnershipCountOnActiveMonitorsByTypeAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace("");
        // Thanks to the left join, values that no active monitor carries still appear, with a
        // count of 0, because COUNT(DISTINCT) ignores the null node ids.
        using (var scope = dbContext.GetScope())
        {
            // DISTINCT runs over the (KindValueBehaviorId, txtValue) pair while grouping is on
            // txtValue alone, so a value listed under two ownership kinds still yields one row.
            // Monitors are counted by distinct node id, so such duplicates do not inflate the
            // count, e.g. 3 monitors and 2 matching all_ids rows still give a count of 3.
            return (await scope.Connection.QueryAsync<(string, int)>(new CommandDefinition($"SELECT" +
                                                                                            $" all_ids.txtValue, count(DISTINCT monitors.intNodeId) as Count" +
                                                                                            $" FROM (" +
                                                                                            $"    SELECT DISTINCT tkv2.KindValueBehaviorId, tkv2.txtValue" +
                                                                                            $"    FROM tblKind k2" +
                                                                                            $"    JOIN tblKindValue tkv2 on tkv2.lintKindId = k2.intKindId" +
                                                                                            $"    WHERE k2.intKindCode = @kindCode" +
                                                                                            $"        AND tkv2.KindValueBehaviorId IS NOT NULL" +
                                                                                            $") all_ids" +
                                                                                            $" LEFT JOIN (" +
                                                                                            $"    SELECT n.intNodeId, tkv.txtValue" +
                                                                                            $"    FROM tblNode n with(nolock)" +
                                                                                            $"    JOIN NodeCust nc on nc.NodeId = n.intNodeId" +
                                                                                            $"    JOIN tblClass c on c.intClassId = n.lintClassId" +
                                                                                            $"    JOIN ClassKind ck on ck.ClassId = c.intClassId" +
                                                                                            $"    JOIN tblKind k on k.intKindId = ck.KindId and k.intKindCode = @kindCode" +
                                                                                            $"    JOIN tblKindValue tkv on tkv.lintKindId = k.intKindId and tkv.txtValue = nc.[Ownership]" +
                                                                                            $"    WHERE n.IsActive = 1" +
                                                                                            $"        AND n.lintClassId = @monitorClassCode" +
                                                                                            $"        AND tkv.KindValueBehaviorId IS NOT NULL" +
                                                                                            $") monitors on monitors.txtValue = all_ids.txtValue" +
                                                                                            $" GROUP BY all_ids.txtValue",
                                                                                            new
                                                                                            {
                                                                                                kindCode = (int)cmbNodeKindCode.Ownership,
                                                                                                monitorClassCode = (int)cmbClassEnum.Monitor,
                                                                                            },
                                                                                            transaction: scope.Transaction,
                                                                                            cancellationToken: cancellationToken)))?.ToList();
        }
    }
}
