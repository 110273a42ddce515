/*
 * Declares database maintenance and database repair, each with a synchronous entry point and a
 * Hangfire job variant that takes a cancellation token, plus purging of performance data.
 */
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IDbMaintenanceService
{

    /// <summary>
    /// 30 * 60 = 1800 seconds, the timeout passed to DisableConcurrentExecution on both job
    /// methods.
    /// </summary>
    private const int ConcurrentExecutionTimeoutSeconds = 30 * 60;

    bool RunMaintenance();
    /// <summary>
    /// With AutomaticRetry(Attempts = 1), Hangfire retries a failed run once.
    /// </summary>
    [Hangfire.AutomaticRetry(Attempts = 1)]
    [Hangfire.DisableConcurrentExecution(ConcurrentExecutionTimeoutSeconds)]
    Task RunMaintenanceAsyncJob(CancellationToken cancellationToken);
    bool DbRepair(bool forceRun = false);
    void RunDbRepair();
    [Hangfire.AutomaticRetry(Attempts = 1)]
    [Hangfire.DisableConcurrentExecution(ConcurrentExecutionTimeoutSeconds)]
    Task RunDbRepairAsyncJob(CancellationToken cancellationToken);
    Task PurgePerfDataAsync();
}
