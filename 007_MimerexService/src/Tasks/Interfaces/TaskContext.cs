/*
 * Holds one scheduled task together with the DI scope it was resolved from, the Task that runs it,
 * and a back-off delay for restarts. Disposing the context disposes the scope, so the task's
 * scoped services should not be used after Dispose.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.Service.Tasks.Interfaces;

public class TaskContext : IDisposable
{
    private readonly IServiceScope scope;
    public TaskBase Task { get; set; }
    public System.Threading.Tasks.Task RunningTask { get; set; }

    public int RestartDelaySeconds { get; private set; }

    private DateTime LastRestartDelayIncrease;

    public TaskContext(IServiceScope scope, TaskBase task)
    {
        this.scope = scope;
        Task = task;
        RestartDelaySeconds = 0;
    }

    public void IncreaseRestartDelay()
    {
        // The delay resets to 10 seconds on the first increase, or when the last increase was more
        // than a day ago by local DateTime.Now. Otherwise it doubles: 10, 20, 40, … 2560, and the
        // next step of 5120 is capped at 3600.
        if (RestartDelaySeconds < 1 || LastRestartDelayIncrease < DateTime.Now.AddDays(-1))
        {
            RestartDelaySeconds = 10;
        }
        else
        {
            RestartDelaySeconds *= 2;
        }
        if (RestartDelaySeconds > 3600)
        {
            RestartDelaySeconds = 3600;
        }
        LastRestartDelayIncrease = DateTime.Now;
    }

    public void Dispose()
    {
        scope.Dispose();
    }
}
