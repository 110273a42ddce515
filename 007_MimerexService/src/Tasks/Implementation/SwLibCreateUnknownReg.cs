/*
 * Asks the software library service to create requests for unknown software every seven days. The
 * task is active only when the CMDB and AM modules are both activated and unknown-software search
 * is enabled. Its next run time is read from and written to propertyService's
 * SwLib_Autosend_NextTime setting rather than a field.
 */
namespace Mimerex.Service.Tasks.Implementation;

internal class SwLibCreateUnknownReg : PeriodicAfterPreviousTask
{
    private readonly IPropertyService propertyService;
    private readonly ISwLibRepository swLibRepository;
    private readonly API.AM.Service.ISwLibService swLibService;

    public SwLibCreateUnknownReg(
        ILogger<SwLibCreateUnknownReg> logger,
        IPropertyService propertyService,
        IActivationKeyService activationService,
        ISwLibRepository swLibRepository,
        API.AM.Service.ISwLibService swLibService,
        IServiceScopeFactory serviceScopeFactory
        )
        : base(logger, serviceScopeFactory, activationService)
    {
        this.propertyService = propertyService;
        this.swLibRepository = swLibRepository;
        this.swLibService = swLibService;
    }

    public override DateTime NextRun 
    { 
        get => propertyService.SwLib_Autosend_NextTime;
        set => propertyService.SwLib_Autosend_NextTime = value;
    }

    /// <summary>
    /// 7 days gives 604800 seconds between runs; the check period is 3600 seconds.
    /// </summary>
    protected override int PeriodSeconds => (int)TimeSpan.FromDays(7).TotalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    protected override int CheckPeriodSeconds => (int)TimeSpan.FromHours(1).TotalSeconds;

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        // The module checks come first, so the repository is queried only when both modules are
        // active.
        return activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.CMDB) 
            && activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.AM)
            && swLibRepository.IsSearchUnknownSwEnabled();
    }

    public async override Task Action(CancellationToken cancellationToken)
    {
        await swLibService.CreateUnknownSwReq(null, cancellationToken);
    }
}
