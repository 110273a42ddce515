/*
 * Plans new detection scans hourly, with the hour counted from the end of the previous run. It is
 * gated on the extended inventory and scheduled detection request modules, and a planning failure
 * is only logged.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class PlanNewDetectionsTask : PeriodicAfterPreviousTask
{
    private readonly IDetectionsService detectionsService;

    public PlanNewDetectionsTask(ILogger<PlanNewDetectionsTask> logger, IServiceScopeFactory serviceScopeFactory, IDetectionsService detectionsService, IActivationKeyService activationService) : base(logger, serviceScopeFactory, activationService)
    {
        this.detectionsService = detectionsService;
    }

    /// <summary>
    /// 60 minutes expressed in seconds gives 3600.
    /// </summary>
    protected override int PeriodSeconds => (int)TimeSpan.FromMinutes(60).TotalSeconds;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public override async Task<Task> Action(CancellationToken cancellationToken)
    {
        try
        {
            // Awaited inside the try so that faults of the returned task reach the catch.
            await detectionsService.PlanNewDetectionsAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during planning new scans.");
        }

        return Task.CompletedTask;
    }

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        // Both modules are required, the same condition the other detection tasks use.
        return activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.InventoryExtended) &&
               activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.ScheduledDetection_DetectionRequests);
    }
}
