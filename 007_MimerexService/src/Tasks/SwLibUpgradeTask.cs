/*
 * Downloads and applies library updates through the SwLib service every 600 seconds, counted from
 * when the previous run ended, with CheckPeriodSeconds set to 60. Action has no catch, so any
 * failure propagates to the base class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

public class SwLibUpgradeTask : PeriodicAfterPreviousTask
{
    private readonly ISwLibService swLibService;
    private readonly IPropertyService propertyService;

    protected override int PeriodSeconds => 600;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    protected override int CheckPeriodSeconds => 60;

    public SwLibUpgradeTask(ILogger<SwLibUpgradeTask> logger, IServiceScopeFactory serviceScopeFactory, ISwLibService swLibService,
        IPropertyService propertyService, IActivationKeyService activationService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.swLibService = swLibService;
        this.propertyService = propertyService;
    }

    public override async Task Action(CancellationToken cancellationToken) 
        => await swLibService.DownloadAndUpdateLibraryAsync(cancellationToken);

    /// <summary>
    /// Checks run in a fixed order. If automatic update is off, the task is inactive even on a
    /// sample database. Otherwise a sample database counts as active without a module check, and
    /// CMDatabase activation decides every other case.
    /// </summary>
    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        if (!swLibService.IsAutomaticUpdateEnabled())
        {
            return false;
        }

        if (propertyService.Db_Sample)
        {
            return true;
        }

        return activationKeyService.IsModuleActivated(ModuleId.CMDatabase);
    }
}
