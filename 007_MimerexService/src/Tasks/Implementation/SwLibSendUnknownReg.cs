/*
 * Calls the software library service's SendSwLibUnknownReg every hour, while the CMDB and AM
 * modules are both activated. Unlike SwLibCreateUnknownReg, it stores no next-run setting and does
 * not check the unknown-software search setting.
 */
namespace Mimerex.Service.Tasks.Implementation;

internal class SwLibSendUnknownReg : PeriodicAfterPreviousTask
{
    private readonly ISwLibService swLibService;

    public SwLibSendUnknownReg(ILogger<SwLibSendUnknownReg> logger, IActivationKeyService activationService, ISwLibService swLibService, IServiceScopeFactory serviceScopeFactory)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.swLibService = swLibService;
    }

    /// <summary>
    /// 3600 seconds between runs, with a 600-second check period.
    /// </summary>
    protected override int PeriodSeconds => (int)TimeSpan.FromHours(1).TotalSeconds;
    protected override int CheckPeriodSeconds => (int)TimeSpan.FromMinutes(10).TotalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        return activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.CMDB) && activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.AM);
    }

    public override Task Action(CancellationToken cancellationToken)
    {
        // The service's task is returned without being awaited, so its failure surfaces wherever
        // the caller awaits it.
        return swLibService.SendSwLibUnknownReg(cancellationToken);
    }
}
