/*
 * Holds one scheduled task, its running Task, and the DI scope that the context owns and disposes.
 * It also keeps a restart delay that grows on each IncreaseRestartDelay call.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks
{
    public class TaskContext : IDisposable
    {
        public TaskBase Task { get; set; }

        public Task RunningTask { get; set; }

        private readonly IServiceScope scope;

        private DateTime LastRestartDelayIncrease;

        public int RestartDelaySeconds { get; private set; }

        public void IncreaseRestartDelay()
        {
            // For example, the delay goes from 0 to 10, then 20, 40 and on to 2560, and then 5120
            // is capped at 3600. A gap of more than one day since the last increase resets it to
            // 10.
            if (RestartDelaySeconds < 1 || LastRestartDelayIncrease < DateTime.Now.AddDays(-1))
            {
                RestartDelaySeconds = 10;
            }
            else
            {
                RestartDelaySeconds *= 2;
            }

            if (RestartDelaySeconds > 3600) RestartDelaySeconds = 3600;

            LastRestartDelayIncrease = DateTime.Now;
        }

        public TaskContext(IServiceScope scope, TaskBase task)
        {
            this.scope = scope;
            Task = task;
            RestartDelaySeconds = 0;
        }

        public void Dispose()
        {
            scope.Dispose();
        }
    }
}
