/*
 * Runs database housekeeping: index and statistics upkeep, purges of old search-log and
 * performance data, cleanup of license and install-history rows, node tree rebuilds and cache
 * refreshes. Most public methods open a connection scope from dbContext, read the maintenance
 * timeout, and send one command through Dapper on that scope's connection and transaction; the
 * scope is disposed when its using block ends. Most SQL text comes from GetSqlQueryByMethodName,
 * which maps a task name, with or without the Async suffix, to one statement, so the sync and
 * async variants of a task send identical SQL. Two tasks run their statement in a loop until it
 * affects no rows, and duplicate install-history removal stops after at most 50 passes.
 */
namespace Mimerex.API.Common.Repository
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Threading;
    using Mimerex.Context;
    using Mimerex.Context.DB;
    using Dapper;
    using NLog;
    using Mimerex.API.Common.Repository.Interfaces;

    /// <summary>
    /// Repository for database housekeeping. Every command runs on the connection and transaction
    /// of an IConnectionScope taken from dbContext. Most commands use the timeout from
    /// Mimerex_DbMaintenance_TimeoutLimit, which is read again on each call so a changed setting
    /// applies to the next run.
    /// </summary>
    internal class DbMaintenanceRepository : RepositoryBase, IDbMaintenanceRepository
    {
        /// <summary>
        /// Supplies the Mimerex_DbMaintenance_TimeoutLimit setting; its Value is passed straight to
        /// Dapper as the command timeout in seconds.
        /// </summary>
        private readonly IPropertyRepository propertyRepository;

        /// <summary>
        /// dbContext is handed to RepositoryBase, and every method below reaches it through the
        /// inherited dbContext member to open its scope.
        /// </summary>
        public DbMaintenanceRepository(IDbContext dbContext, IPropertyRepository propertyRepository) : base(dbContext)
        {
            // Stored as given, with no null check, so a null repository only fails on the first
            // maintenance call.
            this.propertyRepository = propertyRepository;
        }
        
        /// <summary>
        /// Executes the stored procedure spRebuildReorganizeIndexes as a single command; the token
        /// travels inside the CommandDefinition, so cancelling it asks ADO.NET to cancel the
        /// running command.
        /// </summary>
        public async Task RebuildIndexesAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            // The await sits inside the using block, so the scope is disposed only after the
            // command finishes; returning the task without awaiting it would dispose the
            // connection scope while the command was still running.
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: "EXEC spRebuildReorganizeIndexes",
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Executes spUpdateStatistics with the same scope, timeout and cancellation handling as
        /// RebuildIndexesAsync.
        /// </summary>
        public async Task UpdateStatisticsAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: "EXEC spUpdateStatistics",
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Deletes SearchLog rows stamped earlier than olderThanDays days before the current UTC
        /// time; with 30 and a server clock at noon on day 31, rows older than noon on day 1 go.
        /// Zero deletes every row stamped before now, and a negative value moves the cutoff into
        /// the future.
        /// </summary>
        public async Task DeleteSearchLogAsync(int olderThanDays, CancellationToken cancellationToken)
        {
            Log.Trace("{OlderThanDays}", olderThanDays);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                // The anonymous object's property becomes the @olderThanDays parameter, so the
                // value is never spliced into the SQL text; the SQL negates it inside DATEADD.
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: @"
                delete from SearchLog where TimeStamp < DATEADD(dd, - @olderThanDays, GETUTCDATE())",
                    parameters: new { olderThanDays },
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Runs Perf.spPerfPurgeData through the plain sql/param overload, which takes no
        /// cancellation token, so once started the purge ends only on completion, error or timeout.
        /// </summary>
        public async Task PurgePerfDataAsync()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                // param is null because the procedure is called without arguments.
                await scope.Connection.ExecuteAsync(
                    sql: "EXEC Perf.spPerfPurgeData",
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Returns the SQL for a maintenance task; the sync and async names of a task share one
        /// case, so both variants always send the same text. The name must match a case label
        /// exactly, since a string switch compares case-sensitively, and any unknown name throws.
        /// </summary>
        private string GetSqlQueryByMethodName(string methodName)
        {

            // Every matched case overwrites this value and the default case throws, so an empty
            // string is never returned.
            string text = string.Empty;
            switch (methodName)
            {
                // Passes null as the procedure's single argument.
                case "AmRebuildNodeParent":
                case "AmRebuildNodeParentAsync":
                    {
                        text = "EXEC spRefreshNodeParent null";
                        break;
                    }
                case "AmCalcNodeNameAsync":
                case "AmCalcNodeName":
                    {
                        text = "EXEC spCalcNodeNameAll";
                        break;
                    }
                // Removes tblInstTrial rows whose product and computer pair no longer has a
                // matching row in vSwInst.
                case "AmRefreshInstTrial":
                case "AmRefreshInstTrialAsync":
                    {
                        text = "\r\n                        DELETE FROM tblInstTrial\r\n                        WHERE NOT(EXISTS(\r\n                            SELECT * FROM vSwInst AS IH\r\n                            WHERE IH.lintProductId = tblInstTrial.lintProductId\r\n                            AND IH.lintComputerNodeId = tblInstTrial.lintComputerNodeId\r\n                        ))";
                        break;
                    }
                case "AmRefreshLicProductCoverage":
                case "AmRefreshLicProductCoverageAsync":
                    {
                        text = "EXEC spRefreshLicProductCoverage";
                        break;
                    }
                // Each run deletes, for every computer and product pair that has more than one row
                // in vSwInst_ProductComputer, the tblInstHist row whose intInstHistId is the
                // highest for that pair in the view, so at most one row per duplicated pair goes
                // per run; the callers repeat it.
                case "AmRemoveDuplicateInstHist":
                case "AmRemoveDuplicateInstHistAsync":
                    {
                        text = "\r\n                        DELETE FROM tblInstHist \r\n                        WHERE \r\n\t                        EXISTS(\r\n\t\t                        SELECT \r\n\t\t\t                        IH1.lintComputerNodeId, \r\n\t\t\t                        IH1.lintProductId \r\n\t\t                        FROM vSwInst_ProductComputer AS IH1 \r\n\t\t                        WHERE tblInstHist.lintComputerNodeId=IH1.lintComputerNodeId AND tblInstHist.lintProductId=IH1.lintProductId \r\n\t\t                        GROUP BY IH1.lintComputerNodeId, IH1.lintProductId \r\n\t\t                        HAVING COUNT(*)>1\r\n\t                        )\r\n\t                        AND tblInstHist.intInstHistId=(\r\n\t\t                        SELECT MAX(IH2.intInstHistId) \r\n\t\t                        FROM vSwInst_ProductComputer AS IH2 \r\n\t\t                        WHERE tblInstHist.lintComputerNodeId=IH2.lintComputerNodeId AND tblInstHist.lintProductId=IH2.lintProductId\r\n\t\t                    )";
                        break;
                    }
                // Counts computer and product pairs that appear more than once in
                // vSwInst_ProductComputer, not the surplus rows: pairs with 3, 2 and 1 rows give
                // 2.
                case "AmDuplicateInstHistCount":
                case "AmDuplicateInstHistCountAsync":
                    {
                        text = "\r\n                        SELECT COUNT (*) FROM\r\n                        (\r\n\t                        SELECT\r\n\t\t                        lintComputerNodeId,\r\n\t\t                        lintProductId\r\n\t                        FROM vSwInst_ProductComputer\r\n\t                        GROUP BY lintComputerNodeId, lintProductId\r\n\t                        HAVING COUNT(*) > 1\r\n                        ) AS results";
                        break;
                    }
                // Collects license items that have no NodeId and empty or null department,
                // activation key, memo, request and inventory number, then deletes their
                // LicHistItemAssign rows before the items themselves so no assignment row is left
                // naming a deleted item.
                case "AmRemoveEmptyLicItems":
                case "AmRemoveEmptyLicItemsAsync":
                    {
                        text = "\r\n                        declare @t table(id int primary key)\r\n\t\t                insert into @t(id)\r\n\t\t                    select lhi.intLicHistItemId\r\n\t\t                    from tblLicHistItem lhi\r\n\t\t                    join tblLicHist lh on lh.intLicHistId = lhi.lintLicHistId\r\n\t                        where lhi.NodeId is null\r\n\t                        and isnull(lhi.txtDepartment, '') = ''\r\n\t\t                        and isnull(lhi.ActivationKey, '') = ''\r\n\t\t                        and isnull(lhi.txtMemo, '') = ''\r\n\t\t                        and isnull(lhi.txtRequest, '') = ''\r\n\t\t                        and isnull(lhi.txtInventoryNum, '') = ''\r\n\r\n\t\t                delete from LicHistItemAssign where LicHistItemId in(select id from @t)\r\n\t\t                delete from tblLicHistItem where intLicHistItemId in(select id from @t)";
                        break;
                    }
                // Within license headers whose MultiAssign is 0, groups assigned items by header
                // and node. An item counts as removable when its department and activation key
                // equal the header's and its memo, request and inventory number are empty. Rows
                // are numbered with non-removable ones first, and every removable row after the
                // first is passed to spTakeLicence by a cursor, one id at a time. Example: items
                // flagged 0, 1, 1 number 1, 2, 3, and the two flagged 1 are processed.
                case "AmRemoveLicItemDupesAsync":
                case "AmRemoveLicItemDupes":
                    {
                        text = "\r\n                        declare @t table(id int primary key)\r\n                        insert into @t(id)\r\n                        select intLicHistItemId\r\n                        from(\r\n                        select\r\n                            intLicHistItemId,\r\n                            CanBeRemoved,\r\n                            row_number() over(partition by lintLicHistId, NodeId order by CanBeRemoved) rn\r\n                        from(\r\n                            select\r\n                                lhi.intLicHistItemId,\r\n                                lhi.lintLicHistId,\r\n                                lhi.NodeId,\r\n                                case when \r\n                                        isnull(lhi.txtDepartment, '') = isnull(lh.txtDepartment, '')\r\n                                        and isnull(lhi.ActivationKey, '') = isnull(lh.txtActivationKey, '')\r\n                                        and isnull(lhi.txtMemo, '') = ''\r\n                                        and isnull(lhi.txtRequest, '') = ''\r\n                                        and isnull(lhi.txtInventoryNum, '') = ''\r\n                                    then 1 else 0 end CanBeRemoved\r\n                            from tblLicHist lh\r\n                            join tblLicHistItem lhi on lhi.lintLicHistId = lh.intLicHistId and lhi.NodeId is not null\r\n                            where lh.MultiAssign = 0\r\n                        ) t\r\n                        ) t2\r\n                        where CanBeRemoved = 1 and rn> 1\r\n\r\n                        declare cur cursor fast_forward for\r\n                        select id from @t\r\n\r\n                        open cur\r\n                        declare @id int\r\n                        fetch next from cur into @id\r\n\r\n                        while @@FETCH_STATUS = 0\r\n                        begin\r\n                        EXEC spTakeLicence @id\r\n                        fetch next from cur into @id\r\n                        end\r\n\r\n                        close cur\r\n                        deallocate cur";
                        break;
                    }
                // For each valid header whose LicTypeId is not 2 or 3 and that has more items than
                // LicenseCount, the surplus is items minus LicenseCount: 8 items and a count of 5
                // give 3. Eligible items are ranked by NodeId descending and the first 3 deleted,
                // assignments first. If only 2 items qualify, both go and 6 remain. Headers with
                // no items drop out, because comparing LicenseCount with a null count is never
                // true.
                case "AmRemoveSurplusLicItems":
                case "AmRemoveSurplusLicItemsAsync":
                    {
                        text = "\r\n                        declare @t table(id int primary key, cnt int)\r\n\t\t                insert into @t(id, cnt)\r\n\t\t                select\r\n\t\t                    lh.intLicHistId,\r\n\t\t                    lhi.AllItmCnt - (lh.LicenseCount) ToRemoveCnt\r\n\t\t                from tblLicHist lh\r\n\t\t                left join(\r\n\t\t                    select\r\n\t\t                        lhi.lintLicHistId,\r\n\t\t                        count(lhi.intLicHistItemId) AllItmCnt\r\n\t\t                    from tblLicHistItem lhi\r\n\t                        group by lhi.lintLicHistId\r\n\t\t                ) lhi on lhi.lintLicHistId = lh.intLicHistId\r\n\t                    where lh.IsValid = 1\r\n\t                        and lh.LicTypeId not in(2, 3)\r\n\t\t                    and lh.LicenseCount < lhi.AllItmCnt\r\n\t\t                order by lh.intLicHistId\r\n\r\n\t\t                declare @itm table(id int primary key)\r\n\r\n\t\t                insert into @itm(id)\r\n\t\t                select intLicHistItemId\r\n\t\t                from (\r\n\t\t                    select\r\n\t\t                        lhi.intLicHistItemId,\r\n\t\t                        t.cnt,\r\n\t\t                        row_number() over(partition by lhi.lintLicHistId order by lhi.NodeId desc) rn\r\n\t\t                    from tblLicHistItem lhi\r\n\t\t                    join tblLicHist lh on lh.intLicHistId = lhi.lintLicHistId\r\n\t\t                    join @t t on t.id = lhi.lintLicHistId\r\n\t                        where (isnull(lhi.txtDepartment, '') = '' or isnull(lhi.txtDepartment, '') = isnull(lh.txtDepartment, ''))\r\n\t\t                        and(isnull(lhi.ActivationKey, '') = '' or isnull(lhi.ActivationKey, '') = isnull(lh.txtActivationKey, ''))\r\n\t\t                        and isnull(lhi.txtMemo, '') = ''\r\n\t\t                        and isnull(lhi.txtRequest, '') = ''\r\n\t\t                        and isnull(lhi.txtInventoryNum, '') = ''\r\n\t\t                ) t\r\n\t                    where rn <= cnt\r\n\r\n\t                    delete from LicHistItemAssign where LicHistItemId in(select id from @itm)\r\n\t\t                delete from tblLicHistItem where intLicHistItemId in(select id from @itm)";
                        break;
                    }
                // For each tblDetect row with no options row yet, copies every template row of
                // tblDetectOpts (lintDetectId null) that has the same detect kind, taking detect
                // id, computer node and kind from the detect and the method, flags, include and
                // exclude lists and period from the template. A detect whose kind has no template
                // gets no row.
                case "AmRepairDetectOpts":
                case "AmRepairDetectOptsAsync":
                    {
                        text = "\r\n                        insert into tblDetectOpts (\r\n\t\t\t                lintDetectId,\r\n\t\t\t                lintComputerNodeId,\r\n\t\t\t                lintDetectMethodId,\r\n\t\t\t                lintDetectKindId,\r\n\t\t\t                bolSwFull,\r\n\t\t\t                txtSwInclude,\r\n\t\t\t                txtSwExclude,\r\n\t\t\t                intDetectPeriod)\r\n\t\t                (select \r\n\t\t\t                D.intDetectId as lintDetectId,\r\n\t\t\t                D.lintComputerNodeId,\r\n\t\t\t                DO.lintDetectMethodId,\r\n\t\t\t                D.lintDetectKindId,\r\n\t\t\t                DO.bolSwFull,\r\n\t\t\t                DO.txtSwInclude,\r\n\t\t\t                DO.txtSwExclude,\r\n\t\t\t                DO.intDetectPeriod \r\n\t\t                from tblDetect as D, tblDetectOpts as DO \r\n\t\t                where not exists (select * from tblDetectOpts as DO2 where DO2.lintDetectId=D.intDetectId) \r\n\t\t\t                and DO.lintDetectId is null \r\n\t\t\t                and DO.lintDetectKindId = D.lintDetectKindId\r\n                        )";
                        break;
                    }
                // Passes null as the procedure's single argument.
                case "AmUpdateNodeCachedColsAsync":
                case "AmUpdateNodeCachedCols":
                    {
                        text = "EXEC spUpdateNodeCachedCols null";
                        break;
                    }
                // Clears every node path, then gives nodes without a parent an empty path; this
                // seed must run before the AmUpdateNodePathBoth_Affected pass, which only fills
                // children of nodes whose path is already set.
                case "AmUpdateNodePathAsync":
                case "AmUpdateNodePath":
                    {
                        text = "\r\n                        UPDATE tblNode SET txtPath=NULL\r\n\r\n                        UPDATE tblNode\r\n                        SET txtPath=''\r\n                        WHERE lintParentId IS NULL";
                        break;
                    }
                // Used only by the node path loops and has no Async twin. Each run sets the path
                // of nodes whose parent already has one: a child of a root gets the root's name,
                // deeper nodes get the parent's path plus '/' plus the parent's name. With root R,
                // child C and grandchild G, the first run sets C to 'R' and the second sets G to
                // 'R/C'. A node's own name is not part of its path, and the result is converted to
                // NVARCHAR(1024), which cuts longer text.
                case "AmUpdateNodePathBoth_Affected":
                    {
                        text = "\r\n                        UPDATE N1\r\n                        SET \r\n                            N1.txtPath=CONVERT(NVARCHAR(1024),CASE WHEN N2.lintParentId IS NULL THEN ISNULL(N2.txtName,'') ELSE N2.txtPath+'/'+ISNULL(N2.txtName,'') END) \r\n                        FROM tblNode AS N1\r\n                        INNER JOIN tblNode AS N2 ON N2.intNodeId=N1.lintParentId AND N2.txtPath IS NOT NULL\r\n                        WHERE N1.txtPath IS NULL";
                        break;
                    }
                case "AmUpdatePropCacheAllAsync":
                case "AmUpdatePropCacheAll":
                    {
                        text = "EXEC spUpdateNodeCust_All";
                        break;
                    }
                case "RebuildLocalizationCache":
                case "RebuildLocalizationCacheAsync":
                    {
                        text = "EXEC spRebuildLocalizationCache";
                        break;
                    }
                // Copies the three listed columns of tRolePerson to a temporary table, empties the
                // table with TRUNCATE and inserts the rows back. TRUNCATE TABLE restarts any
                // identity column at its seed, so reinserted rows get fresh numbers. The insert
                // names no target columns, so it relies on the table accepting these three values
                // positionally.
                case "ReseedRolePersonAsync":
                case "ReseedRolePerson":
                    {
                        text = "\r\n                        select liRolePersonRoleId, liRolePersonPersonId, liRolePersonIncludedRoleId \r\n                        into #temp from tRolePerson\r\n\r\n                        truncate table tRolePerson\r\n\r\n                        insert into tRolePerson\r\n                        select liRolePersonRoleId, liRolePersonPersonId, liRolePersonIncludedRoleId\r\n                        from #temp \r\n\r\n                        drop table #temp";
                        break;
                    }
                case "RecalcCustColInformation":
                case "RecalcCustColInformationAsync":
                    {
                        text = "EXEC spRecalcCustColInformation";
                        break;
                    }
                // The $ prefix has no placeholders, so the text is fixed; the procedure gets null
                // and 1 as its arguments.
                case "AmRecalculatePropValuesCheck":
                case "AmRecalculatePropValuesCheckAsync":
                    {
                        text = $"EXEC spRequiredPropertyValuesCheck null,1";
                        break;
                    }
                // Declares a table variable of the user-defined table type Node and inserts
                // nothing, so spUpdateNodeSearch receives an empty table.
                case "AmUpdateNodeSearch":
                case "AmUpdateNodeSearchAsync":
                    {
                        text = $"                        \r\n                        declare @nodes Node\r\n                        EXEC spUpdateNodeSearch @nodes";
                        break;
                    }
                // Only the async name is mapped; a sync caller would fall to the default case.
                case "RecomputePersonManagerAsync":
                    {
                        text = "EXEC spUpdatePersonManager";
                        break;
                    }
                default:
                    // A plain Exception is thrown and the name is included in the message so the
                    // failing key can be seen in logs.
                    throw new Exception("Invalid method name: " + methodName);
            }
            return text;
        }

        /// <summary>
        /// Each async task below follows the same steps: open a scope, read the timeout, fetch the
        /// task's SQL by name and await one command that carries the cancellation token.
        /// </summary>
        public async Task AmRebuildNodeParentAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                // The literal passed here must stay equal to a case label; renaming the method
                // does not change it.
                string sqlQuery = GetSqlQueryByMethodName("AmRebuildNodeParentAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Runs spCalcNodeNameAll.
        /// </summary>
        public async Task AmCalcNodeNameAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

            string sqlQuery = GetSqlQueryByMethodName("AmCalcNodeNameAsync");
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                commandText: sqlQuery,
                commandTimeout: commandTimeoutSeconds,
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Removes trial rows whose install no longer exists, with the token and timeout passed as
        /// in the other async tasks.
        /// </summary>
        public async Task AmRefreshInstTrialAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmRefreshInstTrialAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Runs spRefreshLicProductCoverage.
        /// </summary>
        public async Task AmRefreshLicProductCoverageAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmRefreshLicProductCoverageAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Repeats the single-row-per-pair delete in the same scope and transaction. If the view
        /// mirrors tblInstHist, a pair with three rows is down to one after two passes, and the
        /// third pass affects nothing and ends the loop.
        /// </summary>
        public async Task AmRemoveDuplicateInstHistAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                // At most 50 passes, so a pair with more than 51 rows still has extras after one
                // call.
                for (int i = 0; i < 50; i++)
                {
                    // The SQL is looked up again on every pass; the text does not change between
                    // passes.
                    int num = await scope.Connection.ExecuteAsync(new CommandDefinition(
                        commandText: GetSqlQueryByMethodName("AmRemoveDuplicateInstHistAsync"),
                        commandTimeout: commandTimeoutSeconds,
                        transaction: scope.Transaction,
                        cancellationToken: cancellationToken));
                    // Zero affected rows means no duplicated pair was left on the previous pass,
                    // so further passes would change nothing.
                    if (num == 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of duplicated computer and product pairs, handy before or after
        /// AmRemoveDuplicateInstHistAsync to see whether more calls are needed.
        /// </summary>
        public async Task<int> AmDuplicateInstHistCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                // return await stays inside the using block so the scope lives until the scalar is
                // read; Dapper converts the COUNT result to int.
                return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                    commandText: GetSqlQueryByMethodName("AmDuplicateInstHistCountAsync"),
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Deletes license items that are empty and unassigned, together with their assignment
        /// rows, in one batch.
        /// </summary>
        public async Task AmRemoveEmptyLicItemsAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmRemoveEmptyLicItemsAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Hands surplus duplicate item ids to spTakeLicence through the cursor in the SQL, so the
        /// whole loop runs in one round trip.
        /// </summary>
        public async Task AmRemoveLicItemDupesAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmRemoveLicItemDupesAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Trims license items above LicenseCount for each qualifying header in one batch.
        /// </summary>
        public async Task AmRemoveSurplusLicItemsAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmRemoveSurplusLicItemsAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Inserts options rows for detects that lack them, copied from the template rows of the
        /// same kind.
        /// </summary>
        public async Task AmRepairDetectOptsAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmRepairDetectOptsAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Runs spUpdateNodeCachedCols with null as its argument.
        /// </summary>
        public async Task AmUpdateNodeCachedColsAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmUpdateNodeCachedColsAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Rebuilds every node path from the roots down, one tree level per pass.
        /// </summary>
        public async Task AmUpdateNodePathAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            // Starts at -1 rather than 0 so the while loop below runs at least once.
            int num = -1;
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;
                
                string sqlQuery = GetSqlQueryByMethodName("AmUpdateNodePathAsync");
                // The reset goes through the sql/param overload without the token, so only the
                // level passes after it can be cancelled.
                await scope.Connection.ExecuteAsync(
                    sql: sqlQuery,
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);

                // Each pass fills one more tree level; the loop ends when a pass updates no row. A
                // tree five levels deep takes five passes plus one that affects nothing. Nodes
                // whose ancestors never reach a root keep a NULL path.
                while (num != 0)
                {
                    string sqlQuery2 = GetSqlQueryByMethodName("AmUpdateNodePathBoth_Affected");
                    num = await scope.Connection.ExecuteAsync(new CommandDefinition(
                        commandText: sqlQuery2,
                        commandTimeout: commandTimeoutSeconds,
                        transaction: scope.Transaction,
                        cancellationToken: cancellationToken));
                }
            }
        }

        /// <summary>
        /// Runs spUpdateNodeCust_All.
        /// </summary>
        public async Task AmUpdatePropCacheAllAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmUpdatePropCacheAllAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Runs spRebuildLocalizationCache.
        /// </summary>
        public async Task RebuildLocalizationCacheAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("RebuildLocalizationCacheAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Rewrites tRolePerson in place through a temporary table, all within the scope's
        /// transaction.
        /// </summary>
        public async Task ReseedRolePersonAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

            string sqlQuery = GetSqlQueryByMethodName("ReseedRolePersonAsync");
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                commandText: sqlQuery,
                commandTimeout: commandTimeoutSeconds,
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Runs spRecalcCustColInformation.
        /// </summary>
        public async Task RecalcCustColInformationAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("RecalcCustColInformationAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Runs spRequiredPropertyValuesCheck with arguments null and 1.
        /// </summary>
        public async Task AmRecalculatePropValuesCheckAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmRecalculatePropValuesCheckAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Sends the empty Node table to spUpdateNodeSearch.
        /// </summary>
        public async Task AmUpdateNodeSearchAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                string sqlQuery = GetSqlQueryByMethodName("AmUpdateNodeSearchAsync");
                await scope.Connection.ExecuteAsync(new CommandDefinition(
                    commandText: sqlQuery,
                    commandTimeout: commandTimeoutSeconds,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Runs spUpdatePersonManager; this task has no sync counterpart.
        /// </summary>
        public async Task RecomputePersonManagerAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

            string sqlQuery = GetSqlQueryByMethodName("RecomputePersonManagerAsync");
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                commandText: sqlQuery,
                commandTimeout: commandTimeoutSeconds,
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Each sync task below sends the same SQL as its async twin through Execute with sql,
        /// param, transaction and timeout; no token is involved and the calling thread blocks until
        /// the command finishes.
        /// </summary>
        public void AmRefreshLicProductCoverage()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmRefreshLicProductCoverage"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Runs spRebuildLocalizationCache synchronously.
        /// </summary>
        public void RebuildLocalizationCache()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("RebuildLocalizationCache"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Runs spCalcNodeNameAll synchronously.
        /// </summary>
        public void AmCalcNodeName()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmCalcNodeName"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Runs spUpdateNodeCust_All synchronously.
        /// </summary>
        public void AmUpdatePropCacheAll()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmUpdatePropCacheAll"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Runs spRefreshNodeParent with null synchronously.
        /// </summary>
        public void AmRebuildNodeParent()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmRebuildNodeParent"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Deletes orphaned trial rows synchronously.
        /// </summary>
        public void AmRefreshInstTrial()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmRefreshInstTrial"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Sync form of the capped duplicate-removal loop, with the same 50-pass limit and stop on
        /// zero rows.
        /// </summary>
        public void AmRemoveDuplicateInstHist()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                for (int i = 0; i < 50; i++)
                {
                    int num = scope.Connection.Execute(
                        sql: GetSqlQueryByMethodName("AmRemoveDuplicateInstHist"),
                        param: null,
                        transaction: scope.Transaction,
                        commandTimeout: commandTimeoutSeconds);
                    // Stops once a pass deletes nothing.
                    if (num == 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sync form of the duplicated-pair count; the scalar is read inside the using block before
        /// the scope is disposed.
        /// </summary>
        public int AmDuplicateInstHistCount()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                return scope.Connection.ExecuteScalar<int>(
                    sql: GetSqlQueryByMethodName("AmDuplicateInstHistCount"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Deletes empty, unassigned license items and their assignments synchronously.
        /// </summary>
        public void AmRemoveEmptyLicItems()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmRemoveEmptyLicItems"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Runs the spTakeLicence cursor batch synchronously.
        /// </summary>
        public void AmRemoveLicItemDupes()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmRemoveLicItemDupes"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Trims surplus license items synchronously.
        /// </summary>
        public void AmRemoveSurplusLicItems()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmRemoveSurplusLicItems"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Inserts missing detect options synchronously.
        /// </summary>
        public void AmRepairDetectOpts()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmRepairDetectOpts"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Runs spUpdateNodeCachedCols with null synchronously.
        /// </summary>
        public void AmUpdateNodeCachedCols()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmUpdateNodeCachedCols"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Sync form of the path rebuild: clear, seed the roots, then fill one level per pass until
        /// a pass updates nothing.
        /// </summary>
        public void AmUpdateNodePath()
        {
            // -1 forces the first pass of the while loop.
            int num = -1;
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmUpdateNodePath"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
                // The loop has no pass limit; it ends only on a zero count or an exception such as
                // a timeout on one pass.
                while (num != 0)
                {
                    num = scope.Connection.Execute(
                        sql: GetSqlQueryByMethodName("AmUpdateNodePathBoth_Affected"),
                        param: null,
                        transaction: scope.Transaction,
                        commandTimeout: commandTimeoutSeconds);
                }
            }
        }

        /// <summary>
        /// Rewrites tRolePerson through a temporary table synchronously.
        /// </summary>
        public void ReseedRolePerson()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("ReseedRolePerson"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Returns the newest dDay in tDay, or null when the table is empty, since
        /// QueryFirstOrDefault gives the default of DateTime? for no rows. No timeout is passed, so
        /// the connection's default command timeout applies.
        /// </summary>
        public DateTime? GetLastDayGenerated()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<DateTime?>(
                    sql: "SELECT TOP 1 dDay FROM tDay ORDER BY dDay DESC",
                    param: null,
                    transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Adds one row to tDay. Nothing here checks whether the date is already present, and no
        /// maintenance timeout is passed.
        /// </summary>
        public void InsertDay(DateTime dateToInsert)
        {
            Log.Trace("{DateToInsert}", dateToInsert);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                // The date goes as the parameter @dateToInsert, named from the anonymous object's
                // property.
                scope.Connection.Execute(
                    sql: "INSERT INTO tDay (dDay) VALUES(@dateToInsert)",
                    param: new { dateToInsert },
                    transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Runs spRecalcCustColInformation synchronously.
        /// </summary>
        public void RecalcCustColInformation()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("RecalcCustColInformation"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Runs spRequiredPropertyValuesCheck with null and 1 synchronously.
        /// </summary>
        public void AmRecalculatePropValuesCheck()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmRecalculatePropValuesCheck"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }

        /// <summary>
        /// Sends the empty Node table to spUpdateNodeSearch synchronously.
        /// </summary>
        public void AmUpdateNodeSearch()
        {
            Log.Trace(string.Empty);
            using(IConnectionScope scope = dbContext.GetScope())
            {
                int commandTimeoutSeconds = propertyRepository.Mimerex_DbMaintenance_TimeoutLimit.Value;

                scope.Connection.Execute(
                    sql: GetSqlQueryByMethodName("AmUpdateNodeSearch"),
                    param: null,
                    transaction: scope.Transaction,
                    commandTimeout: commandTimeoutSeconds);
            }
        }
    }
}
