/*
 * Runs endpoint autodiscovery and stores the time of the next attempt in a property. The delay is
 * random: 5 to 10 days after a success, or 3 to 7 days after a failure. NextRun is read from that
 * property and its setter ignores writes, so the stored attempt time decides when discovery is
 * due. Both the success path and the failure path update the property, so each finished Action
 * moves the next attempt days ahead.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

internal class EndpointsDiscoveryTask(
    ILogger<EndpointsDiscoveryTask> logger,
    IServiceScopeFactory serviceScopeFactory,
    IActivationKeyService activationKeyService,
    IPropertyService propertyService,
    IEndpointsDiscoveryService endpointsDiscoveryService)
    : PeriodicAfterPreviousTask(logger, serviceScopeFactory, activationKeyService)
{
    const int DelayAtLeastDays_Success = 5;
    const int DelayMaximumDays_Success = 10;
    const int DelayAtLeastDays_Error = 3;
    const int DelayMaximumDays_Error = 7;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    protected override int PeriodSeconds => 3600;
    protected override int CheckPeriodSeconds => 3600;

    public override DateTime NextRun
    {
        get => propertyService.EndpointsAutodiscovery_NextAttempt;
        // Writes are dropped so that no value assigned from outside can replace the attempt time
        // that Action stores.
        set
        {
            // Empty
        }
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            logger.LogTrace("Starting Mimerex services autodiscovery.");

            await endpointsDiscoveryService.RunAutodiscovery(cancellationToken);

            DateTime nextAttempt = GenerateNextAttemptTime(true);
            propertyService.EndpointsAutodiscovery_NextAttempt = nextAttempt;
            logger.LogInformation("Mimerex services autodiscovery finished. Next run at {nextAttempt}.", nextAttempt.ToString("g"));
        }
        catch (Exception ex)
        {
            // A failure still stores a delay, only a shorter one of 3 to 7 days.
            DateTime nextAttempt = GenerateNextAttemptTime(false);
            propertyService.EndpointsAutodiscovery_NextAttempt = nextAttempt;
            logger.LogWarning(ex, "Error during Mimerex services autodiscovery. Next attempt at {nextAttempt}.", nextAttempt.ToString("g"));
        }
    }

    /// <summary>
    /// Example for success: minSeconds is 432000 and maxSeconds is 864000. Random.Next excludes the
    /// upper bound, so the delay is at least 5 days and just under 10. The result is in local time
    /// because it uses DateTime.Now.
    /// </summary>
    private static DateTime GenerateNextAttemptTime(bool success)
    {
        int minSeconds = (int)TimeSpan.FromDays(success ? DelayAtLeastDays_Success : DelayAtLeastDays_Error).TotalSeconds;
        int maxSeconds = (int)TimeSpan.FromDays(success ? DelayMaximumDays_Success : DelayMaximumDays_Error).TotalSeconds;
        int nextRandomSeconds = Random.Shared.Next(minSeconds, maxSeconds);
        return DateTime.Now.AddSeconds(nextRandomSeconds);
    }
}
