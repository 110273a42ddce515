/*
 * Recomputes detection statistics once per cron slot, and is active only when both the extended
 * inventory module and the scheduled detection request module are licensed. A failure is logged
 * and does not leave Action.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class DetectUpdateStatisticsTask : PeriodicAtTimeTask
{
    private readonly IDetectionsService detectionsService;

    public DetectUpdateStatisticsTask(ILogger<DetectUpdateStatisticsTask> logger,
        IServiceScopeFactory serviceScopeFactory, IDetectionsService detectionsService,
        IActivationKeyService activationService) : base(logger, serviceScopeFactory, activationService)
    {
        this.detectionsService = detectionsService;
    }

    /// <summary>
    /// Uses the same random-minute helper as the settings check, with "0" where that task passes
    /// "5".
    /// </summary>
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("0");

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            await detectionsService.UpdateStatisticsAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during update statistics for scans.");
        }
    }

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        // && short-circuits, so the second module is queried only when the first is active.
        return activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.InventoryExtended) &&
               activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.ScheduledDetection_DetectionRequests);
    }
}
