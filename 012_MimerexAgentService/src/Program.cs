/*
 * Builds the agent's host, then either runs one command-line job or runs as a long-lived Windows
 * service. Configuration read while the host is built also sets up NLog, so logging works in both
 * modes. In console mode the host is never started: the needed services are taken from its
 * container, called once, and the process returns an exit code. Otherwise RunAsync runs
 * MimerexAgentService until the host stops.
 */
using Mimerex.AgentService.Exceptions;
using Mimerex.AgentService.Infrastructure;
using Mimerex.AgentService.Models.Options;
using Mimerex.AgentService.Services;
using Mimerex.AgentService.Tasks;
using Mimerex.AgentService.Utils;
using NLog;
using NLog.Extensions.Logging;

namespace Mimerex.AgentService;

public class Program
{
    static async Task<int> Main(string[] args)
    {
        var logger = LogManager.GetCurrentClassLogger();

        // The arguments are the agent's own switches (CmdLine), not configuration keys, so they are
        // not handed to the host. appsettings.json is read and rewritten beside the program.
        var host = Host.CreateDefaultBuilder()
                .UseContentRoot(AppContext.BaseDirectory)
                .ConfigureAppConfiguration(builder =>
                {
                    // Both files are optional and reloaded when they change; because they are
                    // added after the default sources, their keys win.
                    builder.AddJsonFile("appsettings.local.json", true, true);
                    builder.AddJsonFile("NLog.json", true, true);
                    // An interim build lets NLog and its ${configsetting} renderer use the
                    // configuration before the host exists.
                    var configurationRoot = builder.Build();
                    ConfigSettingLayoutRenderer.DefaultConfiguration = configurationRoot;
                    LogManager.Configuration = new NLogLoggingConfiguration(configurationRoot.GetSection("NLog"));
                })
                .ConfigureServices((builder, services) =>
                {
                    var configuration = builder.Configuration;

                    services.AddHostedService<MimerexAgentService>();
                    services.RegisterServices();

                    services.RegisterProviders();

                    services.Configure<RestApiOptions>(configuration.GetSection(RestApiOptions.RestApi))
                            .Configure<ProxySettings>(configuration.GetSection(ProxySettings.Settings));
                })
                .ConfigureLogging(logging =>
                {
                    // Only NLog remains as a provider, at Trace, so NLog's own rules decide what
                    // is written.
                    logging.ClearProviders();
                    logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);
                    logging.AddNLog();
                })
                .UseWindowsService(options =>
                {
                    // This takes effect only when the process runs as a Windows service.
                    options.ServiceName = "MIMEREX Asset Agent";
                })
                .Build();

        if (CmdLine.RunningFromConsole())
        {
            // Console mode: /h, /s and /l first, then /u updates the agent's data, else one manual
            // scan (/dd, /dsw, /dssw) into the output folder (/f).
            try
            {
                LogHelper.RunCmdCommands();

                using var cmdLine = new CmdLine();
                cmdLine.Parse(CmdLine.GetParams());

                // /u takes precedence: when it is given, no scan runs, whatever scan switches are
                // also given.
                if (cmdLine[CmdParam.Update].IsPresent)
                {
                    host.Services.GetRequiredService<IAgentDataService>().UpdateDataFromCmdLineParameters(cmdLine);
                }
                else
                {
                    // The scan can't be canceled.
                    await host.Services.GetRequiredService<IScanTask>().Action(CancellationToken.None);
                }
            }
            catch (CmdLineException ex)
            {
                LogHelper.WriteRedLine(ex.Message);
                Console.WriteLine("Use /h to list the parameters.");
                Environment.ExitCode = 1;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "MIMEREX Asset Agent stopped because of exception.");
                LogHelper.WriteRedLine("Error: " + ex.Message);
                Environment.ExitCode = 1;
            }
            finally
            {
                // Flushes and closes the NLog targets before the process ends.
                LogManager.Shutdown();
            }
            // The exit code is 0 unless one of the catches above set it to 1.
            return Environment.ExitCode;
        }

        logger.Info("MIMEREX Asset Agent is starting.");
        try
        {
            await host.RunAsync();
        }
        catch (Exception exception)
        {
            logger.Error(exception, "MIMEREX Asset Agent stopped because of exception.");
            // Rethrown after logging, so the process ends with the failure rather than with exit
            // code 0.
            throw;
        }
        finally
        {
            logger.Info("MIMEREX Asset Agent is stopping.");
            LogManager.Shutdown();
        }
        return 0;
    }
}
