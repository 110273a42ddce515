/*
 * Pairs a task planner with the Task that runs it.
 */
using Mimerex.AgentService.Tasks;

namespace Mimerex.AgentService.Models;

public class TaskPlannerModel
{
    public TaskPlannerModel(ITaskPlanner taskPlanner, Task runningTask)
    {
        TaskPlanner = taskPlanner;
        RunningTask = runningTask;
    }

    public ITaskPlanner TaskPlanner { get; set; }

    public Task RunningTask { get; set; }
}
