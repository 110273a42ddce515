/*
 * Updates the discontinued state of products through the detections service every 3600 seconds,
 * counted from the end of the previous run. The task is active only when both the SAM SD
 * integration and SAMA modules are activated. Any error from the update is logged instead of
 * propagated.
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

internal class SetDiscontinuedProductStateTask : PeriodicAfterPreviousTask
{
    private readonly IDetectionsService detectionsService;

    protected override int PeriodSeconds => 3600;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public SetDiscontinuedProductStateTask(ILogger<SetDiscontinuedProductStateTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, IDetectionsService detectionsService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.detectionsService = detectionsService;
    }

    public override async Task<Task> Action(CancellationToken cancellationToken)
    {
        try
        {
            // A cancellation through the token also lands in the catch and is logged as an error.
            await detectionsService.SetDiscontinuedProductStateAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during setting discontinued product state.");
        }

        return Task.CompletedTask;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        // Both modules must be active, and SAMA is not queried when the integration module is off.
        return activationKeyService.IsModuleActivated(Module_SAM_Add_SD_Integration.ModuleId) && activationKeyService.IsModuleActivated(Module_SAMA.ModuleId);
    }
}
