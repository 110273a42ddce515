/*
 * Logs the host's start and both stopping stages, and releases the Mimerex API when the host shuts
 * down. StartAsync only subscribes the three logging callbacks to the application lifetime tokens,
 * and the host fires them later. On shutdown the generic host signals ApplicationStopping, then
 * calls StopAsync on hosted services, then signals ApplicationStopped, so the release happens
 * between the two stop log lines.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Mimerex.RestApi.Infrastructure;

internal class LifetimeEventsHostedService : IHostedService
{
    private readonly ILogger _logger;
    private readonly IHostApplicationLifetime _appLifetime;

    public LifetimeEventsHostedService(
        ILogger<LifetimeEventsHostedService> logger, IHostApplicationLifetime appLifetime)
    {
        _logger = logger;
        _appLifetime = appLifetime;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _appLifetime.ApplicationStarted.Register(OnStarted);
        _appLifetime.ApplicationStopping.Register(OnStopping);
        _appLifetime.ApplicationStopped.Register(OnStopped);

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        MimerexApi.ReleaseApi();
        return Task.CompletedTask;
    }

    private void OnStarted()
    {
        _logger.LogInformation("OnStarted has been called.");
    }

    private void OnStopping()
    {
        _logger.LogInformation("OnStopping has been called.");
    }

    private void OnStopped()
    {
        _logger.LogInformation("OnStopped has been called.");
    }
}
