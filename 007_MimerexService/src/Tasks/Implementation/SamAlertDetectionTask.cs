/*
 * Runs an hourly SAM assistant pass, measured from the end of the previous one. It first plans
 * extra detections for SAM alerts, then checks which missing licenses are resolved, logging each
 * count. It needs the SAM assistant module and the service's own activation flag.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class SamAlertDetectionTask : PeriodicAfterPreviousTask
{
    private readonly ISamAlertService samAlertService;

    public SamAlertDetectionTask(ILogger<SamAlertDetectionTask> logger, ISamAlertService samAlertService,
        IActivationKeyService activationService, IServiceScopeFactory serviceScopeFactory) : base(logger,
        serviceScopeFactory, activationService)
    {
        this.samAlertService = samAlertService;
    }

    protected override int PeriodSeconds => (int)TimeSpan.FromHours(1).TotalSeconds;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public override async Task Action(CancellationToken cancellationToken)
    {
        // There is no try/catch here, so an exception from planning leaves Action before the
        // resolved-license check runs.
        var plannedCount = await samAlertService.PlanExtraDetectionsForSamAlerts(cancellationToken);
        logger.LogInformation("SAM Assistant - Planed extra detections: {plannedCount}.", plannedCount);
        var resolvedCount = await samAlertService.CheckResolvedMissingLicenses();
        logger.LogInformation("SAM Assistant - Resolved missing licenses: {resolvedCount}.", resolvedCount);
    }

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        // The service's IsActivated is consulted only when the module is licensed.
        return activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SamAssistant) &&
               samAlertService.IsActivated();
    }
}
