/*
 * Creates the unknown software report through the API software library service every seven days,
 * counting from the end of the previous run and checking hourly. Reads and writes of the next run
 * time go to the property service. Activation requires the LM and SAM SW library modules, plus
 * unknown-software search being enabled.
 */
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using IApiSwLibService = Mimerex.API.AM.Service.Interfaces.ISwLibService;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodical task for creating weekly unknown SW report and sending it via email.
/// </summary>
internal class SwLibCreateUnknownRegTask : PeriodicAfterPreviousTask
{
    private readonly IPropertyService propertyService;
    private readonly ISwLibService swLibService;
    private readonly IApiSwLibService swLibServiceAPI;

    public SwLibCreateUnknownRegTask(ILogger<SwLibCreateUnknownRegTask> logger, IPropertyService propertyService, IActivationKeyService activationService, IApiSwLibService swLibServiceAPI,
                       IServiceScopeFactory serviceScopeFactory, ISwLibService swLibService)
                : base(logger, serviceScopeFactory, activationService)
    {
        this.propertyService = propertyService;
        this.swLibServiceAPI = swLibServiceAPI;
        this.swLibService = swLibService;
    }

    /// <summary>
    /// Both the getter and the setter go through SwLib_Autosend_NextTime, so any next-run value the
    /// base assigns is stored there and read back from there.
    /// </summary>
    public override DateTime NextRun { get => propertyService.SwLib_Autosend_NextTime; set => propertyService.SwLib_Autosend_NextTime = value; }
    /// <summary>
    /// 7 days = 604800 seconds.
    /// </summary>
    protected override int PeriodSeconds => (int)TimeSpan.FromDays(7).TotalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    /// <summary>
    /// 1 hour = 3600 seconds.
    /// </summary>
    protected override int CheckPeriodSeconds => (int)TimeSpan.FromHours(1).TotalSeconds;

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return activationKeyService.IsModuleActivated(Module_LM.ModuleId)
            && activationKeyService.IsModuleActivated(Module_SAM_SW_Library.ModuleId)
            && swLibService.IsSearchUnknownSwEnabled();
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        // The null is cast to AddUnknownSwRequest so the compiler picks the overload that takes
        // that type, and no request object is supplied.
        await swLibServiceAPI.CreateUnknownSwReq((AddUnknownSwRequest)null, cancellationToken);
    }
}
