using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Mimerex.Snmp.Scanner.Infrastructure;
using Mimerex.Snmp.Scanner.Models.Options;
using Mimerex.Snmp.Scanner.Tasks.Implementation;

namespace Mimerex.Snmp.Tests;

/// <summary>
/// The scanner's services wired as Program wires them, with settings pointing at the test snmpd
/// and the given REST API address and app account; logs are kept in Logs.
/// </summary>
public sealed class ScannerHost : IDisposable
{
    private readonly ServiceProvider provider;

    public ConcurrentQueue<string> Logs { get; } = new();

    public ScannerHost(string restApiUrl, string? userName = null, string? password = null)
    {
        // A null user name or password is stored as a null setting.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["RestAPI:Url"] = restApiUrl,
            ["RestAPI:UserName"] = userName,
            ["RestAPI:Password"] = password,
            ["ScanRanges:0:FromIpAddress"] = "127.0.0.1",
            ["ScanRanges:0:ToIpAddress"] = "127.0.0.1",
            ["ScanRanges:0:Cron"] = "0 * * * *",
            ["Snmp:Port"] = SnmpdFixture.Port.ToString(),
            ["Snmp:Credentials:0:CommunityName"] = "public",
            ["Snmp:Credentials:0:VersionCode"] = "V2",
        }).Build();

        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        // At the Information minimum level, Debug and Trace messages never reach Logs.
        services.AddLogging(logging => logging.SetMinimumLevel(LogLevel.Information).AddProvider(new QueueLoggerProvider(Logs)));
        services.RegisterServices();
        services.RegisterProviders();
        // Binds each option class to its section. ScanRanges:0 makes the range list one entry
        // long, which Range's Single needs.
        services.Configure<RestApiOptions>(configuration.GetSection("RestAPI"))
            .Configure<ScanRangeOptions>(configuration.GetSection("ScanRanges"))
            .Configure<SnmpOptions>(configuration.GetSection("Snmp"));
        provider = services.BuildServiceProvider();
    }

    /// <summary>
    /// Single throws unless exactly one range is bound.
    /// </summary>
    public IpRangeOptions Range => provider.GetRequiredService<IOptions<ScanRangeOptions>>().Value.Single();

    /// <summary>One pass of the scan task, created as the task planner creates it.</summary>
    public Task RunScanTask() => ActivatorUtilities.CreateInstance<ScanTask>(provider).Action(CancellationToken.None);

    /// <summary>
    /// Disposing the provider also disposes the singletons it created.
    /// </summary>
    public void Dispose() => provider.Dispose();

    /// <summary>
    /// Every category gets a logger writing to the same queue, so all messages keep one order.
    /// </summary>
    private sealed class QueueLoggerProvider(ConcurrentQueue<string> logs) : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new QueueLogger(logs);

        public void Dispose()
        {
        }
    }

    private sealed class QueueLogger(ConcurrentQueue<string> logs) : ILogger
    {
        /// <summary>
        /// Scopes are not supported; no scope state is kept.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Filtering is left to the minimum level set in the constructor.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;

        /// <summary>
        /// The formatter builds the message text, and no exception text is appended. The level name
        /// comes first, so tests can pick out errors with StartsWith("Error").
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            logs.Enqueue($"{logLevel}: {formatter(state, exception)}");
    }
}
