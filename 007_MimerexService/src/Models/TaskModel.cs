/*
 * Pairs a task with its dependency-injection scope and running Task, and tracks a backoff restart
 * delay; disposing the model disposes the scope.
 */
using Mimerex.Service.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.Service.Models;

public class TaskModel(IServiceScope scope, TaskBase task) : IDisposable
{
	private DateTime LastRestartDelayIncrease;

	public TaskBase Task { get; set; } = task;
	public System.Threading.Tasks.Task? RunningTask { get; set; }
	public int RestartDelaySecons { get; private set; } = 0;

	public void IncreaseRestartDelay()
	{
		// Starts at 10 seconds on the first call or after a day without increases, otherwise
		// doubles: 10, 20, 40 up to 2560, then 3600 from the ninth increase on.
		if (this.RestartDelaySecons < 1 || this.LastRestartDelayIncrease < DateTime.Now.AddDays(-1))
		{
			this.RestartDelaySecons = 10;
		}
		else
		{
			this.RestartDelaySecons *= 2;
		}

		// 1 Hour limit
		if(this.RestartDelaySecons > 3600)
		{
			this.RestartDelaySecons = 3600;
		}
		
		this.LastRestartDelayIncrease = DateTime.Now;
	}

	public void Dispose()
	{
		scope.Dispose();
	}
}
