/*
 * Groups a planner and its running Task with a tenant id, organization and connection string,
 * which default to 0 and empty strings until set.
 */
using Mimerex.Service.Tasks;

namespace Mimerex.Service.Models;

public class TaskPlannerModel(ITaskPlanner taskPlanner, System.Threading.Tasks.Task runningTask)
{
	public int TenantId { get; set; }
	public string Organization { get; set; } = string.Empty;
	public string ConnectionString { get; set; } = string.Empty;
	public ITaskPlanner TaskPlanner { get; set; } = taskPlanner;
	public System.Threading.Tasks.Task RunningTask { get; set; } = runningTask;
}
