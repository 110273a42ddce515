/*
 * Pairs a task planner with its running Task for one tenant, along with the tenant id,
 * organization and connection string, where the last two default to empty rather than null.
 */
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks
{
    public class TaskPlannerContext
    {
        public int TenantId { get; set; }

        public string Organization { get; set; } = string.Empty;

        public string ConnectionString { get; set; } = string.Empty;

        public ITaskPlanner TaskPlanner { get; set; }

        public Task RunningTask { get; set; }

        public TaskPlannerContext(ITaskPlanner taskPlanner, Task runningTask)
        {
            TaskPlanner = taskPlanner;
            RunningTask = runningTask;
        }
    }
}
