/*
 * Creates unknown-software requests in the software library weekly, with the next run time stored
 * in a property instead of in the task. Activation needs both inventory modules plus the
 * unknown-software search setting of the local ISwLibService. The creation call itself goes
 * through the API service imported under the alias ISwLibServiceAPI.
 */
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;
using ISwLibServiceAPI = Mimerex.API.AM.Service.ISwLibService;

namespace Mimerex.Service.Tasks.Implementation;

internal class SwLibCreateUnknownRegTask : PeriodicAfterPreviousTask
{
    private readonly IPropertyService propertyService;
    private readonly ISwLibService swLibService;
    private readonly ISwLibServiceAPI swLibServiceAPI;

    public SwLibCreateUnknownRegTask(ILogger<SwLibCreateUnknownRegTask> logger, IPropertyService propertyService,
        IActivationKeyService activationService, ISwLibServiceAPI swLibServiceAPI,
        IServiceScopeFactory serviceScopeFactory, ISwLibService swLibService) :
        base(logger, serviceScopeFactory, activationService)
    {
        this.propertyService = propertyService;
        this.swLibServiceAPI = swLibServiceAPI;
        this.swLibService = swLibService;
    }

    /// <summary>
    /// The getter and setter go straight to SwLib_Autosend_NextTime, so anything that reads or
    /// updates NextRun works on the stored property value.
    /// </summary>
    public override DateTime NextRun
    {
        get => propertyService.SwLib_Autosend_NextTime;
        set => propertyService.SwLib_Autosend_NextTime = value;
    }

    /// <summary>
    /// Runs are 7 days (604800 seconds) apart, while the check repeats every 3600 seconds.
    /// </summary>
    protected override int PeriodSeconds => (int)TimeSpan.FromDays(7).TotalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    protected override int CheckPeriodSeconds => (int)TimeSpan.FromHours(1).TotalSeconds;

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        return activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.InventoryExtended) &&
               activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Inventory) &&
               swLibService.IsSearchUnknownSwEnabled();
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        // The cast gives the null argument the static type AddUnknownSwRequest.
        await swLibServiceAPI.CreateUnknownSwReq((AddUnknownSwRequest)null, cancellationToken);
    }
}
