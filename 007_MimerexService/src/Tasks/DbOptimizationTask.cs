/*
 * Asks the database maintenance service to plan a maintenance run on a cron schedule built by
 * CronUtils. A run is requested only when the last finished request is more than five days old.
 * RunMaintenance reports whether it planned a run now or one was already running or scheduled, and
 * the two cases differ only in the message they log. Any exception is logged and swallowed, so a
 * failed attempt just waits for the next scheduled slot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

public class DbOptimizationTask : PeriodicAtTimeTask
{
    private readonly IDbMaintenanceService dbMaintenanceService;
    private readonly IPropertyService propertyService;
    private readonly IDateTimeProvider dateTimeProvider;

    public DbOptimizationTask(ILogger<DbOptimizationTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
        IDbMaintenanceService dbMaintenanceService, IPropertyService propertyService, IDateTimeProvider dateTimeProvider)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.dbMaintenanceService = dbMaintenanceService;
        this.propertyService = propertyService;
        this.dateTimeProvider = dateTimeProvider;
    }

    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("3", "*", "*", "0"); // Each Sunday at randomly chosen minute between 3:00 and 4:00

    public override Task Action(CancellationToken cancellationToken)
    {
        try
        {
            // A missing last-finished value falls back to dateTimeProvider.MinValue, so the check
            // passes and a run is planned. For example, if the last run finished on a Monday at
            // 10:00, adding five days gives Saturday 10:00, which is earlier than the next Sunday
            // slot, so a run is planned. If it finished on a Wednesday, the limit is the following
            // Monday, so that Sunday's slot is skipped.
            if (propertyService.DbOptimization_LastRequestFinished.GetValueOrDefault(dateTimeProvider.MinValue).AddDays(5) < dateTimeProvider.UtcNow)
            {
                logger.LogInformation("Plannig database optimization.");
                // The return value only selects which message is logged; both outcomes count as
                // success.
                bool plannedNow = dbMaintenanceService.RunMaintenance();
                if (plannedNow)
                {
                    logger.LogInformation("Database optimization planned.");
                }
                else
                {
                    logger.LogInformation("Database optimization already running or scheduled.");
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during database optimization planning.");
        }

        return Task.CompletedTask;
    }
}
