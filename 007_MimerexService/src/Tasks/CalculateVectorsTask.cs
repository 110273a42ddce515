/*
 * Periodically recalculates vectors through calculateVectorService, passing which of the
 * screen-time and web license-optimization modules are active. The task counts as activated when
 * either of those modules or the service-desk module is on, so a run can happen with both flags
 * false. The period is read from a property in minutes and converted to seconds. Failures are
 * logged and not rethrown.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

internal class CalculateVectorsTask(
    ILogger<CalculateVectorsTask> logger,
    IServiceScopeFactory serviceScopeFactory,
    IActivationKeyService activationKeyService,
    IPropertyService propertyService,
    ICalculateVectorService calculateVectorService)
    : PeriodicAfterPreviousTask(logger, serviceScopeFactory, activationKeyService)
{
    /// <summary>
    /// Re-read on each access, so a property change applies to the next period; for example, 15
    /// minutes gives 900 seconds.
    /// </summary>
    protected override int PeriodSeconds => propertyService.ServiceDesk_PeriodicActionIntervalMinutes * 60;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    protected override int CheckPeriodSeconds => 60;

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        return activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_LICENSE_OPTIMIZATION_SCREEN_TIME)
            || activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_LICENSE_OPTIMIZATION_WEB)
            || activationKeyService.IsModuleActivated(ModuleId.FEATURE_MSTE_SERVICEDESK);
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            // The flags are read again at run time rather than taken from IsActivatedCore; when
            // only the service-desk module is active, both are false.
            bool isScreenTimeActive = activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_LICENSE_OPTIMIZATION_SCREEN_TIME);
            bool isWebInsightsActive = activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_LICENSE_OPTIMIZATION_WEB);

            await calculateVectorService.CalculateAsync(isScreenTimeActive, isWebInsightsActive, cancellationToken);

        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during vector calculation.");
        }
    }
}
