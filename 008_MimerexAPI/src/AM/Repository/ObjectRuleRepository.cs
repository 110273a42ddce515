/*
 * Reads and maintains object rules, their source mappings and their run logs with Dapper, and
 * reports counts of history rows whose flag is 2816. Every method opens its own scope from the
 * injected context and passes that scope's transaction, so each call runs on whatever connection
 * and transaction the scope supplies. The read methods share one module filter: a null or empty
 * module list, or one containing AMAutopilot, means no filter. The two bulk methods run a
 * temp-table script once per object id. One detaches objects from the rules that use them and
 * disables those rules; the other only clears run-log references to the given objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Repository;

internal class ObjectRuleRepository : RepositoryBase, IObjectRuleRepository
{
    public ObjectRuleRepository(Mimerex.Context.DB.IDbContext dbContext) : base(dbContext)
    { }

    /// <summary>
    /// Returns one rule by id, optionally limited to the given modules, and throws through Dapper's
    /// QueryFirstAsync when no row matches, including when the module filter excludes the rule.
    /// </summary>
    public async Task<ObjectRule> GetAsync(int id, IEnumerable<MimerexModule.ModuleId> modules, CancellationToken cancellationToken)
    {
        Log.Trace("{Id} {Modules}", id, modules);

        // Example: modules [AMAutopilot, X] gives false and no module filter, while modules [X]
        // gives true and the query adds an IN clause over X.
        var moduleFilterRequired = modules != null &&
                                       modules.Any() &&
                                       !modules.Contains(MimerexModule.ModuleId.AMAutopilot);

        using (var scope = dbContext.GetScope())
        {
            // The module clause is built from a fixed string and the module list goes in as a
            // parameter, which Dapper expands into an IN list.
            var sql = @"SELECT *
FROM ObjectRule
WHERE id = @id
    " + (moduleFilterRequired ? "AND MimerexModuleId in @modules" : "");

            return await scope.Connection.QueryFirstAsync<ObjectRule>(new CommandDefinition(sql, new { id, modules }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Returns enabled rules sorted by their Order column, using the same module rule as GetAsync;
    /// the result is buffered before the scope is disposed.
    /// </summary>
    public async Task<IEnumerable<ObjectRule>> GetAllEnabledOrderedAsync(IEnumerable<MimerexModule.ModuleId> modules, CancellationToken cancellationToken)
    {
        Log.Trace("{Modules}", modules);

        var moduleFilterRequired = modules != null &&
                                       modules.Any() &&
                                       !modules.Contains(MimerexModule.ModuleId.AMAutopilot);

        using (var scope = dbContext.GetScope())
        {
            var sql = @"SELECT *
FROM ObjectRule
WHERE IsEnabled = 1
    " + (moduleFilterRequired ? "AND MimerexModuleId in @modules" : "") + @"
ORDER BY [Order]";
            return await scope.Connection.QueryAsync<ObjectRule>(new CommandDefinition(sql, new { modules }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Lists every mapping row for one rule, and an empty sequence if the rule has none.
    /// </summary>
    public async Task<IEnumerable<ObjectRuleMapping>> GetMappingsAsync(int objectRuleId, CancellationToken cancellationToken)
    {
        Log.Trace("{ObjectRuleId}", objectRuleId);

        using (var scope = dbContext.GetScope())
        {
            return await scope.Connection.QueryAsync<ObjectRuleMapping>(new CommandDefinition("SELECT * FROM ObjectRuleMapping WHERE ObjectRuleId = @objectRuleId", new { objectRuleId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Counts active, non-template nodes whose class equals the rule's target object type. An
    /// unknown rule id or a null ToObjectTypeId makes the subquery NULL, so nothing matches and the
    /// result is 0.
    /// </summary>
    public async Task<int> GetTargetObjectCountAsync(int ruleId, CancellationToken cancellationToken)
    {
        Log.Trace("{RuleId}", ruleId);

        using (var scope = dbContext.GetScope())
        {
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                               @"
            select count(*)
            from tblNode n
            where n.IsTemplate = 0 and
                    n.IsActive = 1 and
                    n.lintClassId = (select ToObjectTypeId from ObjectRule where Id = @ruleId)", new { ruleId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Returns node and rule pairs that moved more than once under a rule, where the node had no
    /// other recorded activity in the same date range.
    /// </summary>
    public async Task<IEnumerable<ObjectMovingInCycleModel>> GetMovedObjectsInCyclesAsync(DateTime fromDate,
                                                                                          DateTime toDate,
                                                                                          CancellationToken cancellationToken)
    {
        Log.Trace("{FromDate} {ToDate}", fromDate, toDate);

        using (var scope = dbContext.GetScope())
        {
            // The first block groups history rows with flag 2816 by node and rule in the inclusive
            // range and keeps the groups whose count is not 1, which means 2 or more. The outer
            // query right-joins those groups to every node with a history row of another flag or
            // any tblLog row in the range, and keeps only the groups with no match. Example: node
            // 7 moved twice by rule 3 with no other rows gives (7, 3), and one extra tblLog row
            // for node 7 removes it.
            var sql = @"
            with #multipleMovedObjects as (
	        select *
	        from (
		        select lintNodeId as nodeId, ObjectRuleId as ruleId, count(*) as movingCount
		        from tblHistory
		        where ObjectRuleId is not null and intFlags = 2816 -- automatic moving
			        and dteDateTime between @startDate and @endDate
		        group by lintNodeId, ObjectRuleId
		        ) as mh
	        where mh.movingCount != 1
            )

            select nodeId, ruleId
            from
	            (select * from
		            (select distinct *
		            from (
				            select lintNodeId
				            from tblHistory
				            where intFlags != 2816 and intFlags != 3072 and intFlags != 3328 -- automatic moving
					            and dteDateTime between @startDate and @endDate

				            union all

				            select lintNodeId
				            from tblLog
				            where dteLog between @startDate and @endDate
				            ) as t
			            ) as nh
		            right join #multipleMovedObjects m on m.nodeId = nh.lintNodeId) as pn
            where pn.lintNodeId is null
                ";

            return await scope.Connection.QueryAsync<ObjectMovingInCycleModel>(new CommandDefinition(sql,
                                               new { startDate = fromDate, endDate = toDate },
                                               scope.Transaction,
                                               flags: CommandFlags.Buffered,
                                               cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Overwrites the rule's Error column with the message; an unknown id updates no rows and
    /// raises nothing.
    /// </summary>
    public async Task AddErrorToRule(int ruleId, string errorMessage, CancellationToken cancellationToken)
    {
        Log.Trace("{RuleId} {ErrorMessage}", ruleId, errorMessage);

        using (var scope = dbContext.GetScope())
        {
            var sql = @"
            update ObjectRule set [Error] = @errorMessage where id = @ruleId";

            await scope.Connection.ExecuteAsync(new CommandDefinition(sql,
                                               new { ruleId, errorMessage },
                                               scope.Transaction,
                                               flags: CommandFlags.Buffered,
                                               cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Inserts the log entity through Dapper.Contrib, which takes the table and columns from the
    /// entity's mapping; the generated key it returns is discarded.
    /// </summary>
    public async Task InsertObjectRuleLogAsync(ObjectRuleLog objectRuleLog)
    {
        Log.Trace("{ObjectRuleLog}", objectRuleLog);

        using (var scope = dbContext.GetScope())
        {
            await scope.Connection.InsertAsync(objectRuleLog, scope.Transaction);
        }
    }

    /// <summary>
    /// Takes ids as one comma-separated string and returns true when a non-removed rule targets one
    /// of them, or a mapping of a non-removed rule comes from one of them.
    /// </summary>
    public bool IsObjectUsedInRule(string objectIds)
    {
        Log.Trace("{ObjectIds}", objectIds);

        using (var scope = dbContext.GetScope())
        {
            // Both EXISTS checks split the same string with dbo.tfSplitString and read its word
            // column, so matching depends on that function's output.
            var sql = @"
SELECT CASE WHEN EXISTS (
    SELECT 1 FROM ObjectRule WHERE ToObjectId IN (SELECT word FROM dbo.tfSplitString(@objectIds, ',')) AND Removed IS NULL
) OR EXISTS (
    SELECT 1 FROM ObjectRuleMapping obrm
    INNER JOIN ObjectRule obr ON obr.id = obrm.ObjectRuleId
    WHERE obrm.FromObjectId IN (SELECT word FROM dbo.tfSplitString(@objectIds, ',')) AND obr.Removed IS NULL
) THEN 1 ELSE 0 END";

            // Unlike the other reads this call is synchronous, and it takes no cancellation token.
            return scope.Connection.ExecuteScalar<bool>(sql, new { objectIds }, scope.Transaction);
        }
    }

    /// <summary>
    /// Counts every rule row, including removed and disabled rules.
    /// </summary>
    public async Task<int> GetRulesCountAsync(CancellationToken cancellationToken)
    {
        Log.Trace($"");

        using (var scope = dbContext.GetScope())
        {
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                               @"
                select count(*) from ObjectRule", transaction: scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Counts history rows with flag 2816 over all time, with no date limit.
    /// </summary>
    public async Task<int> GetTotalMovedObjects(CancellationToken cancellationToken)
    {
        Log.Trace($"");

        using (var scope = dbContext.GetScope())
        {
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                               @"
                select count(*) from tblHistory where intFlags = 2816", transaction: scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Compares MONTH and YEAR of each row's date, so month is expected in 1 to 12; the functions
    /// on the column cannot narrow the scan by date.
    /// </summary>
    public async Task<int> GetMovedObjectInMonth(int month, int year, CancellationToken cancellationToken)
    {
        Log.Trace("{Month} {Year}", month, year);

        using (var scope = dbContext.GetScope())
        {
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                               @"
                select count(*)
                from tblHistory
                where intFlags = 2816 
                    and MONTH(dteDateTime) = @month 
                    and YEAR(dteDateTime) = @year",
                               new { month, year },
                               transaction: scope.Transaction,
                               flags: CommandFlags.Buffered,
                               cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Detaches the given objects from all rules: it deletes mappings that come from them, clears
    /// rule targets that point at them, then disables and unorders every affected rule and clears
    /// all node references in those rules' logs.
    /// </summary>
    public void RemoveObjectsFromRules(IEnumerable<int> objectIds)
    {
        Log.Trace("{ObjectIdsCount}", objectIds?.Count() ?? 0);

        // The affected rule ids are gathered before the delete and the first update, because both
        // remove the very links the joins rely on. The NOT IN check keeps a rule that is both
        // source and target from being inserted twice into the keyed table variable. Because Order
        // becomes NULL and IsEnabled becomes 0, GetAllEnabledOrderedAsync stops returning these
        // rules.
        const string sql = @"
            if object_id('tempdb..#objectIds') is not null drop table #objectIds;
            CREATE TABLE #objectIds (id INT PRIMARY KEY);
            INSERT INTO #objectIds (id)
            VALUES (@id);

            DECLARE @Affected TABLE (RuleId INT PRIMARY KEY);

            INSERT INTO @Affected (RuleId)
            SELECT DISTINCT orm.ObjectRuleId
            FROM ObjectRuleMapping orm
            JOIN #objectIds oi ON orm.FromObjectId = oi.id;

            INSERT INTO @Affected (RuleId)
            SELECT r.id
            FROM ObjectRule r
            JOIN #objectIds oi ON r.ToObjectId = oi.id
            WHERE r.id NOT IN (SELECT RuleId FROM @Affected);

            DELETE orm
            FROM ObjectRuleMapping orm
            JOIN #objectIds oi ON orm.FromObjectId = oi.id;

            UPDATE r
            SET 
                r.ToObjectId = NULL,
                r.ToObjectTypeId = NULL
            FROM ObjectRule r
            JOIN #objectIds oi ON r.ToObjectId = oi.id;

            UPDATE r
            SET 
                r.[Order] = NULL,
                r.IsEnabled = 0
            FROM ObjectRule r
            JOIN @Affected a ON r.id = a.RuleId;

            UPDATE log
            SET log.NodeId = NULL
            FROM ObjectRuleLog log
            JOIN @Affected a ON log.ObjectRuleId = a.RuleId
            WHERE log.NodeId IS NOT NULL;

            UPDATE log
            SET log.FromNodeId = NULL
            FROM ObjectRuleLog log
            JOIN @Affected a ON log.ObjectRuleId = a.RuleId
            WHERE log.FromNodeId IS NOT NULL;

            DROP TABLE #objectIds;
        ";

        using (var scope = dbContext.GetScope())
        {
            // Dapper runs the script once for each id in the sequence, so each run holds exactly
            // one id. That is why the script drops any leftover #objectIds first: temp tables last
            // for the session, and CREATE would fail if one remained.
            scope.Connection.Execute(sql,
                                     objectIds.Select(id => new { id = id }),
                                     scope.Transaction);
        }
    }

    /// <summary>
    /// Clears NodeId and FromNodeId only where they equal one of the given ids, across all rules'
    /// logs; rules and mappings are left unchanged.
    /// </summary>
    public void ClearObjectRuleLogReferences(IEnumerable<int> objectIds)
    {
        Log.Trace("{ObjectIdsCount}", objectIds?.Count() ?? 0);

        // Each column is cleared by its own join, so a log row that matches one id by NodeId and
        // another by FromNodeId has both references cleared in the same run.
        const string sql = @"
            if object_id('tempdb..#objectIds') is not null drop table #objectIds;
            CREATE TABLE #objectIds (id INT PRIMARY KEY);
            INSERT INTO #objectIds (id)
            VALUES (@id);

            UPDATE log
            SET log.NodeId = NULL
            FROM ObjectRuleLog log
            JOIN #objectIds oi ON log.NodeId = oi.id
            WHERE log.NodeId IS NOT NULL;

            UPDATE log
            SET log.FromNodeId = NULL
            FROM ObjectRuleLog log
            JOIN #objectIds oi ON log.FromNodeId = oi.id
            WHERE log.FromNodeId IS NOT NULL;

            DROP TABLE #objectIds;
        ";

        using (var scope = dbContext.GetScope())
        {
            scope.Connection.Execute(sql,
                                     objectIds.Select(id => new { id = id }),
                                     scope.Transaction);
        }
    }
}
