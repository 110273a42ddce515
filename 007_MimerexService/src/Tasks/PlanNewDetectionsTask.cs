/*
 * Plans new scans through the detections service once an hour, counting the hour from the end of
 * the previous run. The task is activated only when both the LM and SAM periodic scan modules are
 * active. Errors from planning are logged rather than propagated.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodic task for planning new scans.
/// </summary>
internal class PlanNewDetectionsTask : PeriodicAfterPreviousTask
{
    private readonly IDetectionsService detectionsService;

    /// <summary>
    /// 60 * 60 * 1 = 3600 seconds, which is one hour between runs.
    /// </summary>
    protected override int PeriodSeconds => 60 * 60 * 1;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public PlanNewDetectionsTask(ILogger<PlanNewDetectionsTask> logger, IServiceScopeFactory serviceScopeFactory, IDetectionsService detectionsService, IActivationKeyService activationService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.detectionsService = detectionsService;
    }

    public override async Task<Task> Action(CancellationToken cancellationToken)
    {
        try
        {
            // An exception here, including one caused by cancellation, is logged, and Action still
            // returns a completed task.
            await detectionsService.PlanNewDetectionsAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during planning new scans.");
        }

        return Task.CompletedTask;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return activationKeyService.IsModuleActivated(Module_LM.ModuleId) && activationKeyService.IsModuleActivated(Module_SAM_Periodic_Scan.ModuleId);
    }
}
