/*
 * Removes unused file registry entries through detectionsService on a time-based schedule. It runs
 * only when both software-utilization modules are activated. Exceptions from the removal are
 * logged and kept inside Action.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

internal class DetectRemoveUnusedFilesRegsTask : PeriodicAtTimeTask
{
    private readonly IDetectionsService detectionsService;

    public DetectRemoveUnusedFilesRegsTask(
        ILogger<DetectRemoveUnusedFilesRegsTask> logger,
        IServiceScopeFactory serviceScopeFactory,
        IDetectionsService detectionsService,
        IActivationKeyService activationService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.detectionsService = detectionsService;
    }

    /// <summary>
    /// Built by CronUtils from "23" and CRON_EVERY on each read of the property.
    /// </summary>
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("23", CronUtils.CRON_EVERY);

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            await detectionsService.RemoveUnusedFilesRegsAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during remove unused files registry.");
        }
    }

    /// <summary>
    /// Both modules are required; either one alone leaves the task inactive.
    /// </summary>
    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        return activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_UTILIZATION)
            && activationKeyService.IsModuleActivated(ModuleId.REPORT_SOFTWARE_UTILIZATION_SETTINGS);
    }
}
