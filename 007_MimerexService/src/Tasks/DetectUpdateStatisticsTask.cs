/*
 * Updates scan statistics through the detections service on a CronUtils schedule built from "0"
 * and three "*" fields. It is active only when both the LM module and the SAM periodic scan module
 * are activated. A failed update is logged instead of leaving Action.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodic task for updating statistics for scans.
/// </summary>
internal class DetectUpdateStatisticsTask : PeriodicAtTimeTask
{
    private readonly IDetectionsService detectionsService;

    public DetectUpdateStatisticsTask(ILogger<DetectUpdateStatisticsTask> logger, IServiceScopeFactory serviceScopeFactory, IDetectionsService detectionsService, IActivationKeyService activationService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.detectionsService = detectionsService;
    }

    /// <summary>
    /// Because this property is expression-bodied, a new expression is requested from CronUtils on
    /// each read.
    /// </summary>
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("0", "*", "*", "*");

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

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        // Both modules are required, and && skips the second lookup when LM is not activated.
        return activationKeyService.IsModuleActivated(Module_LM.ModuleId) && activationKeyService.IsModuleActivated(Module_SAM_Periodic_Scan.ModuleId);
    }
}
