/*
 * Loads detections from the database every 10 seconds, counting the interval from the end of the
 * previous run (PreviousEnded). The task runs only when the LM and SAM periodic scan modules are
 * both activated and the service settings exist with AutoLoadActive set.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodic task for load detection from db.
/// </summary>
internal class LoadDetectionsTask : PeriodicAfterPreviousTask
{
    private readonly IDetectionsService loadDetectionsService;

    protected override int PeriodSeconds => 10;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public LoadDetectionsTask(ILogger<LoadDetectionsTask> logger, IServiceScopeFactory serviceScopeFactory, IDetectionsService loadDetectionsService, IActivationKeyService activationService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.loadDetectionsService = loadDetectionsService;
    }

    public override Task Action(CancellationToken cancellationToken)
    {
        // LoadDetections is called synchronously, and the method then returns an already completed
        // task. There is no try/catch here, so an exception leaves Action.
        loadDetectionsService.LoadDetections(cancellationToken);
        return Task.CompletedTask;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        if (!activationKeyService.IsModuleActivated(Module_LM.ModuleId) || !activationKeyService.IsModuleActivated(Module_SAM_Periodic_Scan.ModuleId))
        {
            return false;
        }

        var serviceSettings = loadDetectionsService.GetMimerexServiceSettings();
        // Missing settings count as "not activated" rather than as an error.
        if (serviceSettings == null)
        {
            return false;
        }

        return serviceSettings.AutoLoadActive;
    }
}
