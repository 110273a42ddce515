/*
 * TaskModel tracks a task, the Task running it and a restart delay in seconds that grows each time
 * IncreaseRestartDelay is called.
 */
using Mimerex.Snmp.Scanner.Tasks;

namespace Mimerex.Snmp.Scanner.Models
{
    public class TaskModel
    {
        public TaskBase Task { get; set; }
        public Task? RunningTask { get; set; }
        public int RestartDelaySecons { get; private set; }

        private DateTime LastRestartDelayIncrease = DateTime.MinValue;

        public TaskModel(TaskBase task, Task? runningTask)
        {
            Task = task;
            RunningTask = runningTask;
            RestartDelaySecons = 0;
        }

        /// <summary>
        /// Starts at 10 seconds, doubles on each call within a day of the previous one and caps at
        /// 3600; after more than a day without a call it returns to 10. For example 10, 20, 40 …
        /// 2560, then 5120 is capped to 3600.
        /// </summary>
        public void IncreaseRestartDelay()
        {
            if (RestartDelaySecons < 1 || LastRestartDelayIncrease < DateTime.Now.AddDays(-1)) // is first or more than 24 hours from last increase
            {
                RestartDelaySecons = 10;
            }
            else
            {
                RestartDelaySecons *= 2;
            }

            if (RestartDelaySecons > 3600)
                RestartDelaySecons = 3600;

            LastRestartDelayIncrease = DateTime.Now;
        }
    }
}
