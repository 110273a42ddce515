/*
 * Evaluates detections through detectionsService with a 10-second period timed from when the
 * previous run ended. The task is active while software utilization plus at least one of the
 * utilization-settings, license-optimization or SCCM modules is on. Errors are logged and not
 * rethrown.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

internal class EvaluateDetectTask : PeriodicAfterPreviousTask
{
    private readonly IDetectionsService detectionsService;

    public EvaluateDetectTask(
        ILogger<EvaluateDetectTask> logger,
        IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationService,
        IDetectionsService detectionsService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.detectionsService = detectionsService;
    }

    protected override int PeriodSeconds => 10;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            await detectionsService.EvaluateDetectionsAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during scan evaluation.");
        }
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        // Software utilization is mandatory and any one of the other three is enough. Example:
        // utilization plus SCCM activates the task; SCCM alone does not.
        return activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_UTILIZATION)
            && (activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_UTILIZATION_SETTINGS)
                || activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_LICENSE_OPTIMIZATION)
                || activationKeyService.IsModuleActivated(ModuleId.FEATURE_AM_SCCM));
    }
}
