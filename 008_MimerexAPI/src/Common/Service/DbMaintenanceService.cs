/*
 * Queues and runs two kinds of database upkeep as background jobs. One is a maintenance pass:
 * statistics, index rebuild and search log trimming, each timed into a performance record. The
 * other is a repair pass that calls a fixed sequence of repository steps and then extends a
 * per-day table. The request methods use a stored "last request created" property as a busy flag:
 * they refuse while it is set, otherwise set it and enqueue the job. The job clears the flag and
 * stores the finish time and error text when it ends. A repair can also run inline through
 * RunDbRepair when forced.
 */
using System.Diagnostics;
using System.Threading;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Mimerex.Global;
using Hangfire;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    internal class DbMaintenanceService : ServiceBase, IDbMaintenanceService
    {
        private readonly IDbMaintenanceRepository dbMaintenanceRepository;
        private readonly IDbContext dbContext;
        private readonly IBackgroundJobService backgroundJobService;
        private readonly IPropertyRepository propertyRepository;
        private readonly IPerformanceService performanceService;

        public DbMaintenanceService(
            IDbMaintenanceRepository dbMaintenanceRepository,
            IDbContext dbContext,
            IBackgroundJobService backgroundJobService,
            IPropertyRepository propertyRepository,
            IPerformanceService performanceService)
        {
            this.dbMaintenanceRepository = dbMaintenanceRepository;
            this.dbContext = dbContext;
            this.backgroundJobService = backgroundJobService;
            this.propertyRepository = propertyRepository;
            this.performanceService = performanceService;
        }

        /// <summary>
        /// Returns false without queuing while a run is pending; otherwise stamps the request time,
        /// enqueues the job and returns true.
        /// </summary>
        public bool RunMaintenance()
        {
            Log.Trace(string.Empty);

            // A stamp still set means a run is queued or running (the job clears it when it ends):
            // nothing is planned then.
            if (propertyRepository.DbOptimization_LastRequestCreated.Value != null)
            {
                return false;
            }

            // The stamp is written before enqueuing, so a second call made while the job still
            // waits in the queue already sees the flag.
            propertyRepository.DbOptimization_LastRequestCreated.Value = DateTime.UtcNow;

            // Hangfire stores this call and later resolves IDbMaintenanceService on a worker to
            // run RunMaintenanceAsyncJob.
            backgroundJobService.BackgroundJobClient.Enqueue<IDbMaintenanceService>(r => r.RunMaintenanceAsyncJob(CancellationToken.None));
            return true;
        }

        /// <summary>
        /// Runs the three maintenance steps in order, checking for cancellation between them. On
        /// success it clears the busy flag and the error. On any failure other than cancellation it
        /// stores the message before rethrowing, so the job itself still fails.
        /// </summary>
        public async Task RunMaintenanceAsyncJob(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);

            try
            {
                // Sets the stamp when the job was started some other way than through
                // RunMaintenance, so the busy flag also covers that run.
                if (propertyRepository.DbOptimization_LastRequestCreated.Value is null)
                {
                    propertyRepository.DbOptimization_LastRequestCreated.Value = DateTime.UtcNow;
                }

                // One stopwatch is shared by all steps; each step restarts it, so each record
                // holds only that step's own elapsed time.
                var stopWatch = new Stopwatch();

                await RunAndMeasureOperationAsync(
                    dbMaintenanceRepository.UpdateStatisticsAsync,
                    stopWatch,
                    Global.Performance.Models.AppOperation.OperationType.Maintenance_UpdateStatistics,
                    cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                await RunAndMeasureOperationAsync(
                    dbMaintenanceRepository.RebuildIndexesAsync,
                    stopWatch,
                    Global.Performance.Models.AppOperation.OperationType.Maintenance_RebuildIndexes,
                    cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                // This step is timed by hand rather than through RunAndMeasureOperationAsync
                // because the call takes an argument besides the token, 3 * 365 = 1095, which the
                // Func<CancellationToken, Task> shape cannot carry.
                var operationStart = DateTime.UtcNow;
                stopWatch.Restart();
                await dbMaintenanceRepository.DeleteSearchLogAsync(3 * 365, cancellationToken);
                stopWatch.Stop();
                RecordPerformance(
                    stopWatch,
                    Global.Performance.Models.AppOperation.OperationType.Maintenance_DeleteSearchLog,
                    operationStart);

                cancellationToken.ThrowIfCancellationRequested();

                // Reached only after every step has finished: clears the busy flag and sets the
                // last error to null.
                SetMaintenanceProperties(null);
            }
            catch (Exception error) when (!(error is TaskCanceledException) && !(error is OperationCanceledException))
            {
                // Cancellation exceptions are filtered out by the catch clause and leave the
                // properties unchanged. Any other message passes through Trunc(2047) before it is
                // stored, and throw; keeps the original stack trace.
                SetMaintenanceProperties(error.Message.Trunc(2047));

                throw;
            }
        }

        /// <summary>
        /// Restarts the shared stopwatch, awaits the step with the token, then stops the watch. It
        /// passes the elapsed time and the UTC start to RecordPerformance. If the step throws,
        /// nothing is recorded.
        /// </summary>
        private async Task RunAndMeasureOperationAsync(
            Func<CancellationToken, Task> method,
            Stopwatch stopWatch,
            Global.Performance.Models.AppOperation.OperationType opType,
            CancellationToken cancellationToken)
        {
            var operationStart = DateTime.UtcNow;
            stopWatch.Restart();
            await method(cancellationToken);
            stopWatch.Stop();
            
            RecordPerformance(stopWatch, opType, operationStart);
        }

        private void RecordPerformance(
            Stopwatch stopWatch,
            Global.Performance.Models.AppOperation.OperationType opType,
            DateTime operationStart)
        {
            // The performance service decides per operation type whether a record is written; the
            // records carry an empty data array.
            if (performanceService.ShouldWriteRecord(opType))
            {
                performanceService.CreateAndAddPerfRecord(
                    opType,
                    Array.Empty<Global.Performance.Models.AppOperationData>(),
                    operationStart,
                    stopWatch);
            }
        }

        /// <summary>
        /// Marks a maintenance run as ended. It sets the finish time, clears the busy flag so
        /// RunMaintenance accepts new requests, and replaces the stored error, where null means
        /// success.
        /// </summary>
        private void SetMaintenanceProperties(string lastErrorMessage)
        {
            propertyRepository.DbOptimization_LastRequestFinished.Value = DateTime.UtcNow;
            propertyRepository.DbOptimization_LastRequestCreated.Value = null;
            propertyRepository.DbOptimization_LastErrorMessage.Value = lastErrorMessage;
        }

        /// <summary>
        /// Same pattern as SetMaintenanceProperties, applied to the repair properties that DbRepair
        /// checks.
        /// </summary>
        private void SetRepairDatabaseProperties(string lastErrorMessage)
        {
            propertyRepository.DbRepair_LastRequestFinished.Value = DateTime.UtcNow;
            propertyRepository.DbRepair_LastRequestCreated.Value = null;
            propertyRepository.DbRepair_LastErrorMessage.Value = lastErrorMessage;
        }

        /// <summary>
        /// Without forceRun it behaves like RunMaintenance: it returns false while a repair is
        /// pending, and otherwise stamps and enqueues. With forceRun it skips the busy check and
        /// runs the repair synchronously on the caller's thread. In that case exceptions reach the
        /// caller, and true is returned only after the repair completes.
        /// </summary>
        public bool DbRepair(bool forceRun = false)
        {
            Log.Trace("{ForceRun}", forceRun);

            // As with RunMaintenance, a stamp still set means a repair is queued or running.
            if (!forceRun && propertyRepository.DbRepair_LastRequestCreated.Value != null)
            {
                return false;
            }

            propertyRepository.DbRepair_LastRequestCreated.Value = DateTime.UtcNow;
            if (!forceRun)
            {
                backgroundJobService.BackgroundJobClient.Enqueue<IDbMaintenanceService>(r => r.RunDbRepairAsyncJob(CancellationToken.None));
                return true;
            }

            RunDbRepair();
            return true;
        }

        /// <summary>
        /// Async form of RunDbRepair, with the same steps in the same order and a cancellation
        /// check before each later step. The node parent, cached columns, path and name steps run
        /// first.
        /// </summary>
        public async Task RunDbRepairAsyncJob(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);

            try
            {
                if (propertyRepository.DbRepair_LastRequestCreated.Value is null)
                {
                    propertyRepository.DbRepair_LastRequestCreated.Value = DateTime.UtcNow;
                }
                
                await dbMaintenanceRepository.AmRebuildNodeParentAsync(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                await dbMaintenanceRepository.AmUpdateNodeCachedColsAsync(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                await dbMaintenanceRepository.AmUpdateNodePathAsync(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                await dbMaintenanceRepository.AmCalcNodeNameAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                // The duplicate removal runs only when the count is above zero.
                if (await dbMaintenanceRepository.AmDuplicateInstHistCountAsync(cancellationToken) > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await dbMaintenanceRepository.AmRemoveDuplicateInstHistAsync(cancellationToken);
                }

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.AmRefreshLicProductCoverageAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.AmRefreshInstTrialAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.AmRepairDetectOptsAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.AmRemoveEmptyLicItemsAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.AmRemoveSurplusLicItemsAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.AmUpdatePropCacheAllAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.AmRecalculatePropValuesCheckAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.RebuildLocalizationCacheAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.ReseedRolePersonAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.RecalcCustColInformationAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.AmUpdateNodeSearchAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                await dbMaintenanceRepository.RecomputePersonManagerAsync(cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                // Runs synchronously and without the token, so it cannot be cancelled once
                // started.
                GenerateDaysCacheIfNeeded();

                SetRepairDatabaseProperties(null);
            }
            catch (Exception error) when (!(error is TaskCanceledException) && !(error is OperationCanceledException))
            {
                SetRepairDatabaseProperties(error.Message.Trunc(2047));

                throw;
            }
        }

        /// <summary>
        /// Blocking form of the repair, used by DbRepair with forceRun. It calls the synchronous
        /// repository methods in the same order as RunDbRepairAsyncJob and records the outcome the
        /// same way.
        /// </summary>
        public void RunDbRepair()
        {
            Log.Trace(string.Empty);

            try
            {
                if (propertyRepository.DbRepair_LastRequestCreated.Value is null)
                {
                    propertyRepository.DbRepair_LastRequestCreated.Value = DateTime.UtcNow;
                }
                
                dbMaintenanceRepository.AmRebuildNodeParent();
                dbMaintenanceRepository.AmUpdateNodeCachedCols();
                dbMaintenanceRepository.AmUpdateNodePath();
                dbMaintenanceRepository.AmCalcNodeName();

                if (dbMaintenanceRepository.AmDuplicateInstHistCount() > 0)
                {
                    dbMaintenanceRepository.AmRemoveDuplicateInstHist();
                }

                dbMaintenanceRepository.AmRefreshLicProductCoverage();
                dbMaintenanceRepository.AmRefreshInstTrial();
                dbMaintenanceRepository.AmRepairDetectOpts();
                dbMaintenanceRepository.AmRemoveEmptyLicItems();
                dbMaintenanceRepository.AmRemoveSurplusLicItems();
                dbMaintenanceRepository.AmUpdatePropCacheAll();
                dbMaintenanceRepository.AmRecalculatePropValuesCheck();
                dbMaintenanceRepository.RebuildLocalizationCache();
                dbMaintenanceRepository.ReseedRolePerson();
                dbMaintenanceRepository.RecalcCustColInformation();
                dbMaintenanceRepository.AmUpdateNodeSearch();
                // This step is called through its async method and blocked on.
                // GetAwaiter().GetResult() rethrows its exception directly rather than wrapped in
                // an AggregateException.
                dbMaintenanceRepository.RecomputePersonManagerAsync(CancellationToken.None).GetAwaiter().GetResult();

                GenerateDaysCacheIfNeeded();

                SetRepairDatabaseProperties(null);
            }
            catch (Exception error) when (!(error is TaskCanceledException) && !(error is OperationCanceledException))
            {
                SetRepairDatabaseProperties(error.Message.Trunc(2047));

                throw;
            }
        }

        /// <summary>
        /// Keeps the per-day table filled ahead of time. Nothing happens while the last stored day
        /// is more than 8 years past now; otherwise days are inserted one at a time up to 10 years
        /// past today. Example: if the last stored day is 7 years ahead, generation starts the day
        /// after it and stops 10 years ahead, which is roughly 3 years or about 1,100 InsertDay
        /// calls.
        /// </summary>
        internal void GenerateDaysCacheIfNeeded()
        {
            var lastGeneratedDate = dbMaintenanceRepository.GetLastDayGenerated();

            if (lastGeneratedDate.HasValue && DateTime.Now.AddYears(8) < lastGeneratedDate.Value)
            {
                return;
            }

            // With no stored day at all, generation starts from the fixed date in the code, so the
            // first run fills every day from then to ten years ahead.
            var dateToGenerate = lastGeneratedDate.HasValue ? lastGeneratedDate.Value.AddDays(1) : new DateTime(2005, 9, 1);
            var endDate = DateTime.Now.Date.AddYears(10);
            
            // The do-while always inserts at least one day. After the early return, the last
            // stored day is at most now plus 8 years, so dateToGenerate is always before endDate.
            do
            {
                dbMaintenanceRepository.InsertDay(dateToGenerate);
                dateToGenerate = dateToGenerate.AddDays(1);
            }
            while (dateToGenerate <= endDate);
        }

        /// <summary>
        /// Passes the purge of performance data to the repository, without a cancellation token.
        /// </summary>
        public async Task PurgePerfDataAsync()
        {
            Log.Trace("");

            await dbMaintenanceRepository.PurgePerfDataAsync();
        }
    }
}
