/*
 * Purges old performance usage data on a cron schedule through the database maintenance service,
 * and logs any failure instead of throwing it.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    public class PurgePerfDataTask : PeriodicAtTimeTask
    {
        private readonly IDbMaintenanceService dbMaintenanceService;

        public PurgePerfDataTask(
            ILogger<PurgePerfDataTask> logger,
            IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationKeyService,
            IDbMaintenanceService dbMaintenanceService)
            : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.dbMaintenanceService = dbMaintenanceService;
        }

        /// <summary>
        /// This is the same CronUtils helper as the application sync, but the second field here is
        /// "1" where that task passes "*".
        /// </summary>
        protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("3", "1", "*", "*");

        public async override Task Action(CancellationToken cancellationToken)
        {
            // The purge is awaited inside the try, so a failure is caught here and the task ends
            // normally.
            try
            {
                // Purge old data from PerfUsageData table.
                await dbMaintenanceService.PurgePerfDataAsync();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during cleaning perf data.");
            }
        }
    }
}
