using System.Collections.Concurrent;
using Hangfire;
using Hangfire.SqlServer;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NLog.Extensions.Logging;
using Mimerex.Context;
using Mimerex.Service.Infrastructure;
using Mimerex.Service.Tasks.Interfaces;

// The core library's cache is one per process and keyed without the tenant, so the tests, each on
// a database of its own, run one after another, and each starts on an empty cache as a service
// started on that database would.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Mimerex.Service.Tests;

/// <summary>
/// The service's provider built as Program builds it (its registrations, its configuration with the
/// given settings over appsettings.json, the core library set up on it), once for the test run.
/// A task is resolved from it in a scope of its own, on a flow set to one tenant database as the
/// planner sets it, and its action is called directly: past the planner's activation check, which
/// stays in force (no key is ever accepted).
/// </summary>
public static class ServiceHost
{
    private static readonly Lazy<IHost> host = new(Build, LazyThreadSafetyMode.ExecutionAndPublication);

    public static IServiceProvider Services => host.Value.Services;

    private static IHost Build()
    {
        var built = Host.CreateDefaultBuilder()
            .UseContentRoot(Paths.ServiceFolder)
            .ConfigureLogging(logging => logging.AddNLog())
            .ConfigureServices((_, services) =>
            {
                services.RegisterServices();
                services.RegisterProviders();
            })
            .Build();
        // The service's log (and the tenant diagnostics logger, which writes to NLog directly): warnings and errors kept in Log.
        var logging = new NLog.Config.LoggingConfiguration();
        logging.AddRule(NLog.LogLevel.Warn, NLog.LogLevel.Fatal,
            new NLog.Targets.MethodCallTarget("log", (e, _) => Log.Enqueue($"{e.Level} {e.LoggerName}: {e.FormattedMessage} {e.Exception}")));
        NLog.LogManager.Configuration = logging;
        APIConfig.ConfigureMimerexAPI(built.Services, built.Services.GetRequiredService<IConfiguration>());
        return built;
    }

    /// <summary>What the service logged (warnings and errors), newest last.</summary>
    public static ConcurrentQueue<string> Log { get; } = new();

    /// <summary>Runs the task's action once as the planner runs it for the tenant of that database.</summary>
    public static Task RunAsync<T>(string connectionString) where T : TaskBase => RunAsync(typeof(T).Name, connectionString);

    /// <summary>The same for a task named as the Tasks setting names it (the planner finds it among the assembly's TaskBase types).</summary>
    public static async Task RunAsync(string taskName, string connectionString)
    {
        var type = typeof(TaskBase).Assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(TaskBase)) && !t.IsAbstract && t.Name == taskName);
        var services = Services;
        Mimerex.API.Utils.CacheUtil.ClearCache();
        await Task.Run(async () =>
        {
            DatabaseConfig.SetConnectionString(connectionString);
            APIConfig.InitTenant(string.Empty);
            MimerexAppsConfig.InitTenant(connectionString);
            MimerexContext.DbContextProvider.StartNewContextAfterFork();
            using var scope = services.CreateScope();
            var task = (TaskBase)scope.ServiceProvider.GetRequiredService(type);
            await task.Action(CancellationToken.None);
        });
    }

    /// <summary>
    /// Runs the tenant's background jobs (those a task enqueued) on a Hangfire job server as the
    /// planner runs it, until the condition holds or the time is up; returns whether it held.
    /// </summary>
    public static bool RunJobsUntil(string connectionString, Func<bool> condition, TimeSpan timeout)
    {
        var services = Services;
        return Task.Run(() =>
        {
            DatabaseConfig.SetConnectionString(connectionString);
            APIConfig.InitTenant(string.Empty);
            MimerexAppsConfig.InitTenant(connectionString);
            MimerexContext.DbContextProvider.StartNewContextAfterFork();
            using var server = new BackgroundJobServer(new BackgroundJobServerOptions { WorkerCount = 2, SchedulePollingInterval = TimeSpan.FromSeconds(1) },
                new SqlServerStorage(() => new SqlConnection(DatabaseConfig.GetConnectionString()), new SqlServerStorageOptions
                {
                    CommandBatchMaxTimeout = TimeSpan.FromMinutes(5),
                    SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5),
                    QueuePollInterval = TimeSpan.FromSeconds(1),
                    UseRecommendedIsolationLevel = true,
                    DisableGlobalLocks = true
                }));
            for (var until = DateTime.UtcNow + timeout; DateTime.UtcNow < until; Thread.Sleep(300))
                if (condition())
                    return true;
            return condition();
        }).GetAwaiter().GetResult();
    }
}
