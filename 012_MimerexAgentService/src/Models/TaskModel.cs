/*
 * Pairs a scheduled task with its running Task and tracks a growing delay before the task is
 * restarted.
 */
using Mimerex.AgentService.Tasks;

namespace Mimerex.AgentService.Models;

public class TaskModel
{
    public TaskModel(TaskBase task, Task runningTask)
    {
        Task = task;
        RunningTask = runningTask;
    }

    public TaskBase Task { get; set; }

    public Task RunningTask { get; set; }

    public int RestartDelaySecons { get; private set; }

    private DateTime LastRestartDelayIncrease;

    public void IncreaseRestartDelay()
    {
        // The delay resets to 10 seconds on the first call or when the last increase was more than
        // a day ago. Otherwise it doubles: 10, 20, 40 … 2560, then 5120, which is capped to 3600.
        if (RestartDelaySecons < 1 || LastRestartDelayIncrease < DateTime.Now.AddDays(-1))
        {
            RestartDelaySecons = 10;
        }
        else
        {
            RestartDelaySecons *= 2;
        }

        if (RestartDelaySecons > 3600)
        {
            RestartDelaySecons = 3600;
        }

        LastRestartDelayIncrease = DateTime.Now;
    }
}
