/*
 * Runs the SNMP scanner as a hosted service that can also run as a Windows service. A token
 * acquirer for the "MimerexRestApi" downstream API is built first. A generic host then adds extra
 * JSON settings, registers the scanner, services, providers and bound option sections, and sends
 * logs to Azure App Service diagnostics and NLog. Main logs start and stop around the host run,
 * logs and rethrows any fatal exception, and shuts down NLog in the finally block.
 */
using Mimerex.Snmp.Scanner.Infrastructure;
using Mimerex.Snmp.Scanner.Models.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.AzureAppServices;
using Microsoft.Identity.Web;
using NLog;
using NLog.Extensions.Logging;

namespace Mimerex.Snmp.Scanner;

public class Program
{
    static async Task Main(string[] args)
    {
        var logger = LogManager.GetCurrentClassLogger();

        var tokenAquirerFactory = TokenAcquirerFactory.GetDefaultInstance("AzureAd");
        tokenAquirerFactory.Services.AddDownstreamApi("MimerexRestApi", tokenAquirerFactory.Configuration.GetSection("RestAPI"));
        // The factory keeps its own service collection, so this API registration lives there and
        // not in the host's container built below.
        tokenAquirerFactory.Build();

        var host = Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration(builder =>
                {
                    builder.AddJsonFile("appsettings.local.json", true, true);
                    builder.AddJsonFile("NLog.json", true, true);
                    // Builds an intermediate configuration so the NLog section and configsetting
                    // lookups can be read before the host finishes building.
                    var configurationRoot = builder.Build();
                    ConfigSettingLayoutRenderer.DefaultConfiguration = configurationRoot;
                    LogManager.Configuration = new NLogLoggingConfiguration(configurationRoot.GetSection("NLog"));
                })
                .ConfigureServices((builder, services) =>
                {
                    var configuration = builder.Configuration;

                    services.AddHostedService<MimerexSnmpScanner>();
                    services.RegisterServices();

                    services.RegisterProviders();

                    // These options are read by the Azure file and blob log providers added by
                    // AddAzureWebAppDiagnostics.
                    services.Configure<AzureFileLoggerOptions>((options) =>
                    {
                        options.FileName = "mimerex-snmp-scanner-";
                        options.RetainedFileCountLimit = 5;
                    })
                    .Configure<AzureBlobLoggerOptions>((options) =>
                    {
                        options.BlobName = "mimerex-snmp-scanner.log";
                    })
                    .Configure<RestApiOptions>(configuration.GetSection("RestAPI"))
                    .Configure<ScanRangeOptions>(configuration.GetSection("ScanRanges"))
                    .Configure<SnmpOptions>(configuration.GetSection("Snmp"));
                })
                .ConfigureLogging(logging =>
                {
                    // Only Azure diagnostics and NLog remain, and the Trace minimum leaves level
                    // filtering to them.
                    logging.ClearProviders();
                    logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);

                    logging.AddAzureWebAppDiagnostics();

                    logging.AddNLog();
                })
                .UseWindowsService(options =>
                {
                    options.ServiceName = "MIMEREX SNMP Scanner";
                })
                .Build();

        logger.Info("MIMEREX SNMP Scanner is starting.");
        try
        {
            await host.RunAsync();
        }
        catch (Exception exception)
        {
            logger.Error(exception, "MIMEREX SNMP Scanner stopped because of exception.");
            throw;
        }
        finally
        {
            logger.Info("MIMEREX SNMP Scanner is stopping.");
            // Flushes buffered NLog targets before the process exits.
            LogManager.Shutdown();
        }
    }
}
