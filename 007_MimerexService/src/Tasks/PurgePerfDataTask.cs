/*
 * Purges performance data through dbMaintenanceService on a time-based schedule. Failures are
 * logged and swallowed. The class does not override IsActivatedCore, so activation follows
 * PeriodicAtTimeTask.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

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
    /// Unlike most schedules in these tasks, three fields are passed: "3", "1" and CRON_EVERY.
    /// </summary>
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("3", "1", CronUtils.CRON_EVERY);

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            // The cancellation token is not passed on, so it cannot stop a purge that is already
            // running.
            await dbMaintenanceService.PurgePerfDataAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during cleaning perf data.");
        }
    }
}
