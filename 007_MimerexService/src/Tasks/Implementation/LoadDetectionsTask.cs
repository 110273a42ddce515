/*
 * Triggers detection loading every 10 seconds, counted from the end of the previous run. It runs
 * only while both detection modules are licensed and the stored service settings have automatic
 * loading switched on.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class LoadDetectionsTask : PeriodicAfterPreviousTask
{
    private readonly IDetectionsService loadDetectionsService;

    public LoadDetectionsTask(ILogger<LoadDetectionsTask> logger, IServiceScopeFactory serviceScopeFactory, IDetectionsService loadDetectionsService, IActivationKeyService activationService) : base(logger, serviceScopeFactory, activationService)
    {
        this.loadDetectionsService = loadDetectionsService;
    }

    protected override int PeriodSeconds => 10;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public override Task Action(CancellationToken cancellationToken)
    {
        // Action hands back an already completed task once LoadDetections returns, and no result
        // from the call is used.
        loadDetectionsService.LoadDetections(cancellationToken);
        return Task.CompletedTask;
    }

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        if (!activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.InventoryExtended) ||
            !activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.ScheduledDetection_DetectionRequests))
        {
            return false;
        }

        var settings = loadDetectionsService.GetMimerexServiceSettings();
        // Missing settings count as inactive instead of throwing on the AutoLoadActive read below.
        if (settings == null)
        {
            return false;
        }

        return settings.AutoLoadActive;
    }
}
