/*
 * Loads SCCM data through the SCCM service every 10 seconds, counted from when the previous load
 * ended. The task counts as activated only when both the SE and SMS modules are activated and
 * Mimerex service settings can be obtained.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class LoadSccmScansTask : PeriodicAfterPreviousTask
{
    private readonly ISccmService sccmService;
    private readonly IDetectionsService detectionsService;

    protected override int PeriodSeconds => 10;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public LoadSccmScansTask(
         ILogger<LoadSccmScansTask> logger,
         IServiceScopeFactory serviceScopeFactory,
         ISccmService sccmService,
         IActivationKeyService activationService,
         IDetectionsService detectionsService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.sccmService = sccmService;
        this.detectionsService = detectionsService;
    }

    public async override Task Action(CancellationToken cancellationToken)
    {
        await sccmService.LoadAsync(cancellationToken);
    }

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");

        // The && stops at the first false, so SMS is not checked when SE is not activated.
        var activated =
        activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SE) &&
        activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SMS);

        if (!activated)
        {
            return false;
        }

        // check configuration
        var settings = CacheUtil.GetOrCreateCachedItem<MimerexServiceSettings>(
            "MimerexServiceSettings",
            () => detectionsService.GetMimerexServiceSettings(),
            TimeSpan.FromHours(1),
            CacheUtil.SpecialCacheFlags.None);
        // Only the presence of the settings matters here; when they are missing, the task stays
        // inactive, and none of their values are read.
        if (settings == null)
        {
            return false;
        }

        return true;
    }
}
