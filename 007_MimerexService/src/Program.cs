/*
 * Builds and runs the generic host: NLog is configured from optional JSON sources while
 * configuration is set up, the hosted service, services and providers are registered, logs go to
 * Azure App Service diagnostics and NLog, and the process can run as a Windows service. NLog is
 * shut down however the run ends.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.AzureAppServices;
using NLog;
using NLog.Extensions.Logging;

namespace Mimerex.Service;

public class Program
{
    static async Task Main(string[] args)
    {
        var logger = LogManager.GetCurrentClassLogger();

        var host = Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration(builder =>
                {
                    builder.AddJsonFile("appsettings.local.json", true, true);
                    builder.AddJsonFile("NLog.json", true, true);
                    // Builds a separate configuration from the sources added so far, because NLog
                    // and its config layout renderer need it before the host's own configuration
                    // exists.
                    var configurationRoot = builder.Build();
                    ConfigSettingLayoutRenderer.DefaultConfiguration = configurationRoot;
                    LogManager.Configuration = new NLogLoggingConfiguration(configurationRoot.GetSection("NLog"));
                })
                .ConfigureServices((builder, services) =>
                {
                    services.AddHostedService<MimerexService>();
                    services.RegisterServices();
                    services.RegisterProviders();

                    services.Configure<AzureFileLoggerOptions>((options) =>
                    {
                        options.FileName = "mimerex-service-";
                        options.RetainedFileCountLimit = 5;
                    })
                    .Configure<AzureBlobLoggerOptions>((options) =>
                    {
                        options.BlobName = "mimerex-service.log";
                    });
                })
                .ConfigureLogging(logging =>
                {
                    logging.ClearProviders();
                    // Trace lets every level through to the providers, leaving what is kept to
                    // each provider's own settings.
                    logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);
                    logging.AddAzureWebAppDiagnostics();
                    logging.AddNLog();
                })
                .UseWindowsService(options =>
                {
                    options.ServiceName = "MIMEREX Service";
                })
                .Build();

        // Needs the built host's services, and runs before RunAsync so it is done when the hosted
        // service starts.
        APIConfig.ConfigureMimerexAPI(host.Services, host.Services.GetRequiredService<IConfiguration>());

        logger.Info("MIMEREX Service is starting.");
        try
        {
            await host.RunAsync();
        }
        catch (Exception exception)
        {
            logger.Error(exception, "MIMEREX Service stopped because of exception.");
            // Rethrown after logging so the failure still ends Main with an exception.
            throw;
        }
        finally
        {
            logger.Info("MIMEREX Service is stopping.");
            // Flushes and closes the NLog targets so the last messages are written.
            LogManager.Shutdown();
        }
    }
}
