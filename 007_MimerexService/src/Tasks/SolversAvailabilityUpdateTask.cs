/*
 * Synchronizes solver availability every 600 seconds with PreviousEnded timing, but only when
 * IsSDActivated reports true. Each run first processes auto-replies and then calendar shifts
 * through the same service.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;

namespace Mimerex.Service.Tasks;

internal class SolversAvailabilityUpdateTask : PeriodicAfterPreviousTask
{
    private readonly ISolversAvailabilityService solversAvailabilityService;

    public SolversAvailabilityUpdateTask(ILogger<SolversAvailabilityUpdateTask> _logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, ISolversAvailabilityService solversAvailabilityService)
        : base(_logger, serviceScopeFactory, activationKeyService)
    {
        this.solversAvailabilityService = solversAvailabilityService;
    }

    /// <summary>
    /// 600 seconds is ten minutes.
    /// </summary>
    protected override int PeriodSeconds => 600;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        return IsSDActivated();
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        // Both calls share one try, so if the auto-reply step throws, the calendar-shift step is
        // skipped for this run. The error is logged and not rethrown.
        try
        {
            await solversAvailabilityService.RunAutoRepliesAsync(cancellationToken);
            await solversAvailabilityService.RunCalendarsShiftsAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during solvers availability synchronization.");
        }
    }
}
