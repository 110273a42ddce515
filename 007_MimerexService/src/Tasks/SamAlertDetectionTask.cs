/*
 * Once an hour, counted from the end of the previous run, plans extra detections for SAM alerts
 * and then checks which missing licenses have been resolved, logging both counts. Activation
 * requires the SAM SD integration module and a SAM alert service that reports itself as activated.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodical task for searching data for SAM Alert detections
/// </summary>
internal class SamAlertDetectionTask : PeriodicAfterPreviousTask
{
    private readonly ISamAlertService samAlertService;

    public SamAlertDetectionTask(ILogger<SamAlertDetectionTask> logger, ISamAlertService samAlertService, IActivationKeyService activationService, IServiceScopeFactory serviceScopeFactory)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.samAlertService = samAlertService;
    }

    protected override int PeriodSeconds => 60 * 60 * 1;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public override async Task Action(CancellationToken cancellationToken)
    {
        // There is no try/catch, so if planning throws, the resolved-license check below is not
        // reached in that run.
        int plannedCount = await samAlertService.PlanExtraDetectionsForSamAlerts(cancellationToken);
        logger.LogInformation("SAM Assistant - Planed extra detections: {plannedCount}.", plannedCount);

        // This call takes no cancellation token, so within this method only the planning step
        // above observes cancellation.
        int resolvedCount = await samAlertService.CheckResolvedMissingLicenses();
        logger.LogInformation("SAM Assistant - Resolved missing licenses: {resolvedCount}.", resolvedCount);
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return activationKeyService.IsModuleActivated(Module_SAM_Add_SD_Integration.ModuleId) && samAlertService.IsActivated();
    }
}
