/*
 * Every 3600 seconds, counted from when the previous run ended, asks the detections service to set
 * the discontinued product state. Failures are logged rather than thrown, and the task runs only
 * when both the APP and SE modules are activated.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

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

    /// <summary>
    /// The result is Task.CompletedTask whether or not the service call threw, because any
    /// exception is caught and logged before the return.
    /// </summary>
    public override async Task<Task> Action(CancellationToken cancellationToken)
    {
        try
        {
            await detectionsService.SetDiscontinuedProductStateAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during setting discontinued product state.");
        }

        return Task.CompletedTask;
    }

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");

        // Both modules must be activated; the && skips the SE check when APP is not activated.
        return 
            activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.APP) && 
            activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SE);
    }
}
