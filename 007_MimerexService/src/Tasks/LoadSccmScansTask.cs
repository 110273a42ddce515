/*
 * Loads SCCM scans through sccmService with a 10-second period timed from when the previous run
 * ended. The task is active while software utilization and the SCCM feature are on and the service
 * settings are not null. The settings lookup goes through CacheUtil under the key
 * "MimerexServiceSettings" with a one-hour span. Exceptions from LoadAsync are not caught here.
 */
using Mimerex.API.Utils;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

internal class LoadSccmScansTask : PeriodicAfterPreviousTask
{
    private readonly ISccmService sccmService;
    private readonly IDetectionsService detectionsService;

    protected override int PeriodSeconds => 10;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public LoadSccmScansTask(ILogger<LoadSccmScansTask> logger, IServiceScopeFactory serviceScopeFactory, ISccmService sccmService, API.Common.Service.Interfaces.IActivationKeyService activationService, IDetectionsService detectionsService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.sccmService = sccmService;
        this.detectionsService = detectionsService;
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        await sccmService.LoadAsync(cancellationToken);
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        // If either module is missing, the method returns false before the settings are fetched.
        if (!activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_UTILIZATION) || !activationKeyService.IsModuleActivated(ModuleId.FEATURE_AM_SCCM))
        {
            return false;
        }

        // Null settings make the task inactive even when both modules are on.
        var settings = CacheUtil.GetOrCreateCachedItem("MimerexServiceSettings", () => detectionsService.GetMimerexServiceSettings(), TimeSpan.FromHours(1));
        return settings != null;
    }
}
