/*
 * Runs the tasks of one tenant. StartAsync applies tenant settings and checks the database
 * version. It then finds every concrete TaskBase subclass allowed by the command line and
 * configuration, creates each from its own DI scope, and starts the activated ones. Each started
 * task gets a continuation that restarts it when it ends. StartAsync returns a loop that hosts a
 * Hangfire job server and, every minute, starts listed tasks that are not running. StartAsync, the
 * continuations and the loop share taskModels and lock it for list access. A null RunningTask
 * marks a task as idle.
 */
using Mimerex.Context;
using Mimerex.Service.Infrastructure;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Utils;
using Hangfire;
using Hangfire.Server;
using Hangfire.SqlServer;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections;
using System.Reflection;

namespace Mimerex.Service.Tasks.Interfaces
{
	/// <summary>
	/// Holds a tenant's id, organization and connection string, together with its planner and a
	/// running task.
	/// </summary>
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

	public class TaskPlanner : ITaskPlanner
	{
		/// <summary>
		/// Minutes between passes of InactiveTaskCheck, and also the extra wait when nothing is
		/// idle.
		/// </summary>
		private const int InactiveCheckIntervalMinutes = 1;
		public string Organization { get; private set; }

		/// <summary>
		/// Stop cancels this token. StartAsync links it with the caller's token, so either one ends
		/// all tasks and the check loop.
		/// </summary>
		private readonly CancellationTokenSource internalTokenSource = new();
		private readonly IServiceProvider serviceProvider;
		private readonly ILogger<TaskPlanner> logger;
		private readonly IDbService dbService;
		private BackgroundJobServer? backgroundJobServer;
		private readonly IConfiguration configuration;
		private readonly string ConnectionString;
		/// <summary>
		/// One entry per discovered task, added in StartAsync and searched by RestartTask.
		/// </summary>
		private readonly List<TaskContext> taskModels = [];
		/// <summary>
		/// Divides the Hangfire worker count among the tenants that share the machine.
		/// </summary>
		private readonly int tenantCount;

		public TaskPlanner(IServiceProvider serviceProvider, ILogger<TaskPlanner> logger, IConfiguration configuration, IDbService dbService, string connectionString, string organization, int tenantCount)
		{
			this.serviceProvider = serviceProvider;
			this.logger = logger;
			this.dbService = dbService;
			ConnectionString = connectionString;
			Organization = organization;
			this.tenantCount = tenantCount;
			this.configuration = configuration;
		}

		/// <summary>
		/// StartAsync calls this before the version check and task creation.
		/// </summary>
		private void InitPlanner()
		{
			DatabaseConfig.SetConnectionString(ConnectionString);
			APIConfig.InitTenant(Organization);
			MimerexAppsConfig.InitTenant(ConnectionString);
		}

		public Task StartAsync(CancellationToken externalCancellationToken)
		{
			var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(externalCancellationToken, internalTokenSource.Token);
			var token = linkedTokenSource.Token;
			// Adds the Organization to entries logged while StartAsync runs.
			using var scope = logger.BeginScope(new Dictionary<string, object>
			{
				["Organization"] = Organization
			});

			InitPlanner();

			dbService.CheckVersion();

			IEnumerable<TaskContext> tasks = GetTasks();
			foreach (TaskContext tm in tasks)
			{
				// Stays null for an inactive task, so its model is listed without a RunningTask
				// and InactiveTaskCheck starts it later.
				Task taskToRun = null;
				if (tm.Task.IsActivated())
				{
					logger.LogInformation("Starting task: {ClassName}.", tm.Task.GetType());
					taskToRun = tm.Task.RunAsync(token);
					tm.RunningTask = taskToRun;
				}
				else
				{
					logger.LogInformation("Task {ClassName} is not activated.", tm.Task.GetType());
				}

				lock (taskModels)
					taskModels.Add(tm);

				// The continuation runs on completion, fault or normal exit alike, and
				// RestartLogic then starts the task again. It is registered once the model is
				// listed, because RestartLogic finds the model by its task.
				taskToRun?.ContinueWith(t => RestartLogic(t, token), token);

				// Sleep is crutial to make IDs sequential in order of task Type name, because alphabetical ordering works in task parameter scope, and not everywhere else
				if (!Environment.UserInteractive) Thread.Sleep(TimeSpan.FromSeconds(1));
			}

			// The returned task is the check loop, which runs until the token is cancelled. The
			// started tasks themselves are not awaited.
			return Task.Run(() => InactiveTaskCheck(token), token);
		}

		public void Stop()
		{
			internalTokenSource?.Cancel();
		}

		/// <summary>
		/// Does nothing on cancellation. Otherwise it logs a fault and restarts the task. If that
		/// restart throws, it tries once more with the continuation suppressed, so the run started
		/// by the retry is not restarted again when it ends.
		/// </summary>
		private void RestartLogic(Task finishedTask, CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested || finishedTask.IsCanceled) return;

			if (finishedTask != null && finishedTask.IsFaulted)
			{
				logger.LogError(finishedTask?.Exception, "Error");
			}

			try
			{
				logger.LogInformation("Restarting task.");
				RestartTask(finishedTask, false, cancellationToken);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Error while restarting task. Trying again.");
				try
				{
					RestartTask(finishedTask, true, cancellationToken);
				}
				catch (Exception)
				{
					logger.LogError(ex, "Error while restarting task. Task will restart with the next service restart.");
				}
			}
		}

		/// <summary>
		/// Background loop of the planner. It hosts the Hangfire server and starts idle tasks whose
		/// activation has appeared.
		/// </summary>
		private void InactiveTaskCheck(CancellationToken cancellationToken)
		{
			// Reset dbContext for each child process
			MimerexContext.DbContextProvider.StartNewContextAfterFork();

			// Five workers per processor shared among the tenants, kept between 2 and 20. With 8
			// processors and 3 tenants: 40/3=13, giving 13 workers. With 4 processors and 40
			// tenants: 20/40=0, raised to 2.
			int workerCount = Math.Max(Math.Min(Environment.ProcessorCount * 5 / tenantCount, 20), 2);
			// Job storage reads the connection string from DatabaseConfig each time it connects.
			// The server is disposed when the loop ends.
			backgroundJobServer = new BackgroundJobServer(new BackgroundJobServerOptions()
			{
				WorkerCount = workerCount
			}, new SqlServerStorage(() => new SqlConnection(DatabaseConfig.GetConnectionString()), new SqlServerStorageOptions
			{
				CommandBatchMaxTimeout = TimeSpan.FromMinutes(5),
				SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5),
				QueuePollInterval = TimeSpan.FromSeconds(5),
				UseRecommendedIsolationLevel = true,
				DisableGlobalLocks = true
			}));

			do
			{
				IEnumerable<TaskContext> tasksToStart;
				try
				{
					lock (taskModels)
						tasksToStart = taskModels.Cast<TaskContext>().Where(t => t.RunningTask == null).ToArray();

					// With nothing idle, a pass waits this interval plus the delay below, so it
					// takes about two minutes.
					if (!tasksToStart.Any())
					{
						cancellationToken.WaitHandle.WaitOne(TimeSpan.FromMinutes(InactiveCheckIntervalMinutes));

						if (cancellationToken.IsCancellationRequested) break;
					}

					foreach (var tm in tasksToStart)
					{
						if (cancellationToken.IsCancellationRequested) break;
						//exclude running tasks
						if (tm.RunningTask != null) continue;

						if (tm.Task.IsActivated())
						{
							logger.LogInformation("Starting task: {ClassName}.", tm.Task.GetType());
							tm.RunningTask = tm.Task.RunAsync(cancellationToken);
							// Same restart hook as in StartAsync.
							tm.RunningTask.ContinueWith(t => RestartLogic(t, cancellationToken), cancellationToken);
						}
					}
				}
				catch (Exception ex) when (ex is not TaskCanceledException && ex is not OperationCanceledException)
				{
					logger.LogError(ex, "Error during periodic task activation check.");
				}

				try
				{
					// Cancellation ends this wait, and the loop condition then stops the loop.
					Task.Delay(TimeSpan.FromMinutes(InactiveCheckIntervalMinutes), cancellationToken).Wait(cancellationToken);
				}
				catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
				{
					logger.LogInformation("Planner has been canceled.");
				}
			} while (!cancellationToken.IsCancellationRequested);

			backgroundJobServer.Dispose();
		}

		/// <summary>
		/// Finds the model whose RunningTask is the finished task; if none matches, First throws
		/// into RestartLogic. If the task is no longer activated, or the check fails, it clears
		/// RunningTask so InactiveTaskCheck can start it later. Otherwise it blocks for the model's
		/// restart delay, calls IncreaseRestartDelay, and starts a new run.
		/// </summary>
		private void RestartTask(Task completedTask, bool supressContinuation, CancellationToken cancellationToken)
		{
			TaskContext TaskModel;
			lock (taskModels)
				TaskModel = taskModels.First(tm => tm.RunningTask == completedTask);

			try
			{
				if (!TaskModel.Task.IsActivated())
				{
					TaskModel.RunningTask = null;
					return;
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Error during checking activation of task {TaskType}.", TaskModel.Task.GetType().FullName);
				TaskModel.RunningTask = null;
				return;
			}
			Task.Delay(TimeSpan.FromSeconds(TaskModel.RestartDelaySeconds), cancellationToken).Wait(cancellationToken);
			TaskModel.IncreaseRestartDelay();
			var nextTask = TaskModel.Task.RunAsync(cancellationToken);
			TaskModel.RunningTask = nextTask;
			if (!supressContinuation)
				nextTask.ContinueWith(t => RestartLogic(t, cancellationToken), cancellationToken);
		}

		/// <summary>
		/// An empty include list means every task. The skip list always wins. Names are compared
		/// case-insensitively with the class name. For example, tasks "A,B" with skipTasks "b"
		/// loads only A. Each type must be registered in DI, and each scope stays with its
		/// TaskContext.
		/// </summary>
		private IEnumerable<TaskContext> GetTasks()
		{
			logger.LogInformation("Loading tasks for tenant {Organization}.", Organization);
			var tasksToStart = GetTaskNames("tasks", "Tasks", "AS:Tasks");
			var tasksToDisable = GetTaskNames("skipTasks", "SkipTasks", "AS:SkipTasks");

			var taskClassTypes = Assembly.GetAssembly(typeof(TaskBase))
				?.GetTypes()
				.Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(TaskBase)))
				.Where(t => !tasksToDisable.Contains(t.Name) && (tasksToStart.Count == 0 || tasksToStart.Contains(t.Name)))
				.ToList() ?? [];

			var tasks = new List<TaskContext>();
			foreach (var type in taskClassTypes)
			{
				MimerexContext.DbContextProvider.StartNewContextAfterFork();
				var scope = serviceProvider.CreateScope();
				var task = (TaskBase)scope.ServiceProvider.GetRequiredService(type);
				tasks.Add(new TaskContext(scope, task));
			}

			logger.LogInformation("Loaded {TaskCount} tasks.", tasks.Count);
			return tasks;
		}

		/// <summary>
		/// Returns the union of the command-line names and the configured names. The fallback key
		/// is read only when the first key is empty. For example, " Foo, ,Bar" yields Foo and Bar.
		/// </summary>
		private HashSet<string> GetTaskNames(string cmdParamName, string configKey, string fallbackConfigKey = null)
		{
			var fromCmd = GetTasksFromCmdParams(cmdParamName);
			var result = new HashSet<string>(fromCmd, StringComparer.OrdinalIgnoreCase);

			var cfgValue = configuration?[configKey];
			if (string.IsNullOrEmpty(cfgValue) && !string.IsNullOrEmpty(fallbackConfigKey))
				cfgValue = configuration?[fallbackConfigKey];

			if (!string.IsNullOrEmpty(cfgValue))
				foreach (var name in cfgValue.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
					result.Add(name);
			return result;
		}

		/// <summary>
		/// The first argument is skipped before parsing. A parse error or a missing value gives an
		/// empty list. The parameter is registered and read back under id skRelationCountId.
		/// </summary>
		private static IEnumerable<string> GetTasksFromCmdParams(string paramName)
		{
			int skRelationCountId = 0;
			IEnumerable<string> taskNames = [];

			var cmdParams = Environment.GetCommandLineArgs();
			if (cmdParams.Length > 1)
			{
				try
				{
					using var cmdLine = new CmdLine();
					cmdLine.AddParam(paramName, skRelationCountId);
					cmdLine.Parse(cmdParams.Skip(1).ToArray());
					var value = cmdLine.GetStringValue(skRelationCountId);
					if (!string.IsNullOrEmpty(value))
						taskNames = value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				}
				catch (CmdLineException) { }
			}

			return taskNames;
		}
	}
}
