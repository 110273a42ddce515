/*
 * Sends unknown software registrations from the software library every hour after the previous
 * send ends, with a 10-minute check period, as long as both inventory modules are licensed. Action
 * returns the service task unawaited, so any exception travels with that task to the caller.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class SwLibSendUnknownRegTask : PeriodicAfterPreviousTask
{
    private readonly ISwLibService swLibService;

    public SwLibSendUnknownRegTask(ILogger<SwLibSendUnknownRegTask> logger, IActivationKeyService activationService,
        ISwLibService swLibService, IServiceScopeFactory serviceScopeFactory) :
        base(logger, serviceScopeFactory, activationService)
    {
        this.swLibService = swLibService;
    }

    /// <summary>
    /// 3600 seconds between runs, against a 600-second check period.
    /// </summary>
    protected override int PeriodSeconds => (int)TimeSpan.FromHours(1).TotalSeconds;
    protected override int CheckPeriodSeconds => (int)TimeSpan.FromMinutes(10).TotalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;


    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        return activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.InventoryExtended) &&
               activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Inventory);
    }

    public override Task Action(CancellationToken cancellationToken)
    {
        return swLibService.SendSwLibUnknownRegAsync(cancellationToken);
    }
}
