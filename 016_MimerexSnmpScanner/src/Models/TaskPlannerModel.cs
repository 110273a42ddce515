/*
 * Pairs a task planner with the Task currently running it; RunningTask is nullable and can be
 * replaced after construction.
 */
using Mimerex.Snmp.Scanner.Tasks;

namespace Mimerex.Snmp.Scanner.Models
{
    public class TaskPlannerModel
    {
        public ITaskPlanner TaskPlanner { get; set; }
        public Task? RunningTask { get; set; }

        public TaskPlannerModel(ITaskPlanner taskPlanner, Task? runningTask)
        {
            TaskPlanner = taskPlanner;
            RunningTask = runningTask;
        }
    }
}
