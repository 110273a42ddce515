/*
 * Runs the background tasks of one tenant. StartAsync sets the tenant's static configuration,
 * checks the database version and builds a TaskContext for each TaskBase subclass that the
 * command-line filters allow. It starts the activated ones and chains RestartLogic onto each run.
 * It returns a loop that hosts a Hangfire server and, every minute, starts contexts that have no
 * running task. The shared taskModels list is locked on every access. RestartTask finds a context
 * by comparing its RunningTask with the finished task, so RunningTask must always be the latest
 * run. Stop cancels the internal token, which ends the loop and stops further restarts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.Apps;
using Mimerex.Context;
using Mimerex.Service.Infrastructure;
using Mimerex.Service.Services;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    public class TaskPlanner : ITaskPlanner
    {
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger<TaskPlanner> logger;
        /// <summary>
        /// Every loaded context, activated or not; it is read and written from continuations and
        /// the check loop, hence the lock.
        /// </summary>
        private readonly List<TaskContext> taskModels = new();
        private readonly IDbService dbService;
        private Hangfire.Server.IBackgroundProcessingServer backgroundJobServer;
        /// <summary>
        /// Linked with the caller's token in StartAsync, so either Stop or the external token
        /// cancels everything.
        /// </summary>
        private readonly CancellationTokenSource internalTokenSource = new CancellationTokenSource();
        private const int InactiveCheckIntervalMinutes = 1;
        private readonly string ConnectionString;
        public string Organization { get; private set; }
        /// <summary>
        /// Used as a divisor when sizing the Hangfire worker pool.
        /// </summary>
        private readonly int tenantCount;

        public TaskPlanner(IServiceProvider serviceProvider, ILogger<TaskPlanner> logger, IDbService dbService, string connectionString, string organization, int tenantCount)
        {
            this.serviceProvider = serviceProvider;
            this.logger = logger;
            this.dbService = dbService;
            this.ConnectionString = connectionString;
            this.Organization = organization;
            this.tenantCount = tenantCount;
        }

        /// <summary>
        /// Must run before CheckVersion and GetTasks, which rely on the static connection string
        /// and tenant settings set here.
        /// </summary>
        private void InitPlanner()
        {
            DatabaseConfig.SetConnectionString(ConnectionString);
            APIConfig.InitTenant(this.Organization);
            MimerexAppsConfig.InitTenant(ConnectionString);
        }

        public Task StartAsync(CancellationToken externalCancellationToken)
        {
            var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(externalCancellationToken, internalTokenSource.Token);
            var cancellationToken = combinedTokenSource.Token;

            using (logger.BeginScope(new Dictionary<string, object> { ["Organization"] = Organization }))
            {
                InitPlanner();
                dbService.CheckVersion();
                var taskModelsToStart = GetTasks();

                foreach (var tm in taskModelsToStart)
                {
                    // An inactive task keeps RunningTask null, which is what lets the periodic
                    // check start it once it becomes activated.
                    Task taskToStart = null;
                    if (tm.Task.IsActivated())
                    {
                        logger.LogInformation("Starting task: {ClassName}.", tm.Task.GetType());
                        taskToStart = tm.Task.RunAsync(cancellationToken);
                        tm.RunningTask = taskToStart;
                    }
                    else
                    {
                        logger.LogInformation("Task {ClassName} is not activated.", tm.Task.GetType());
                    }
                    lock (taskModels)
                    {
                        taskModels.Add(tm);
                    }
                    // Each run gets a restart continuation once its context is listed; it is
                    // cancelled with the token, so after shutdown no restart is scheduled.
                    taskToStart?.ContinueWith(t => { RestartLogic(t, cancellationToken); }, cancellationToken);
                    // Outside interactive sessions, starts are spaced one second apart.
                    if (!Environment.UserInteractive)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                }

                // The returned task is the check loop, not the individual task runs.
                return Task.Run(() => { InactiveTaskCheck(cancellationToken); }, cancellationToken);
            }
        }

        public void Stop()
        {
            internalTokenSource?.Cancel();
        }

        /// <summary>
        /// Cancelled runs or a cancelled planner end the chain. A faulted run is logged and then
        /// restarted like a normally finished one. If the restart throws, one retry follows with
        /// continuations suppressed, so that retried run gets no further automatic restart.
        /// </summary>
        private void RestartLogic(Task finishedTask, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested || finishedTask.IsCanceled)
                return;

            // The property pattern also guards against a null task.
            if (finishedTask is { IsFaulted: true })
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

        private void InactiveTaskCheck(CancellationToken cancellationToken)
        {
            MimerexContext.DbContextProvider.StartNewContextAfterFork();

            // Example: 8 processors and 4 tenants give 8*5/4 = 10 workers. 4 processors and 16
            // tenants give 20/16 = 1, raised to the minimum of 2. The result is capped at 20.
            var workerCount = Math.Max(Math.Min(Environment.ProcessorCount * 5 / tenantCount, 20), 2);

            // The server lives for the whole loop and is disposed once cancellation ends it.
            backgroundJobServer = new Hangfire.BackgroundJobServer(
                new Hangfire.BackgroundJobServerOptions() { WorkerCount = workerCount }, 
                new Hangfire.SqlServer.SqlServerStorage(
                    () => new SqlConnection(DatabaseConfig.GetConnectionString()), 
                    new Hangfire.SqlServer.SqlServerStorageOptions()
                    {
                        CommandBatchMaxTimeout = TimeSpan.FromMinutes(5),
                        SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5),
                        QueuePollInterval = TimeSpan.FromSeconds(5),
                        UseRecommendedIsolationLevel = true,
                        DisableGlobalLocks = true
                    })
                );

            do
            {
                try
                {
                    TaskContext[] takenTaskModelsWithNoRunningTask;

                    // The snapshot is taken under the lock and then iterated without it, so
                    // continuations are not blocked while tasks start.
                    lock (taskModels) 
                    {
                        takenTaskModelsWithNoRunningTask = 
                            taskModels.Cast<TaskContext>().Where(t => t.RunningTask == null).ToArray();
                    }

                    if (!takenTaskModelsWithNoRunningTask.Any())
                    {
                        // With nothing waiting to start, this round only waits for the next check.
                        logger.LogDebug("No inactive tasks to check.");
                    }

                    foreach (var taskModel in takenTaskModelsWithNoRunningTask)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        // Checked again because a restart may have set RunningTask after the
                        // snapshot was taken.
                        if (taskModel.RunningTask == null)
                        {
                            if (taskModel.Task.IsActivated())
                            {
                                logger.LogInformation("Starting task: {ClassName}.", taskModel.Task.GetType());
                                taskModel.RunningTask = taskModel.Task.RunAsync(cancellationToken);
                                taskModel.RunningTask.ContinueWith(t => { RestartLogic(t, cancellationToken); }, cancellationToken);
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is not TaskCanceledException && ex is not OperationCanceledException)
                {
                    logger.LogError(ex, "Error during periodic task activation check.");
                }

                try
                {
                    // Waiting on the token makes cancellation throw at once instead of after the
                    // full minute; the catch below absorbs it and the loop condition then exits.
                    Task.Delay(TimeSpan.FromMinutes(InactiveCheckIntervalMinutes), cancellationToken).Wait(cancellationToken);
                }
                catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
                {
                    logger.LogInformation("Planner has been canceled.");
                }
            }
            while (!cancellationToken.IsCancellationRequested);
            backgroundJobServer.Dispose();
        }

        /// <summary>
        /// First throws if no context holds the completed task; RestartLogic catches that. A task
        /// that is no longer activated gets RunningTask cleared so the periodic check can start it
        /// later. Otherwise the current delay is waited out, then IncreaseRestartDelay is called
        /// before the new run starts. An unsuppressed new run gets its own restart continuation.
        /// </summary>
        private void RestartTask(Task completedTask, bool supressContinuation, CancellationToken cancellationToken)
        {
            TaskContext taskModel;
            lock (taskModels)
            {
                taskModel = taskModels.First(tm => tm.RunningTask == completedTask);
            }
            if (!taskModel.Task.IsActivated())
            {
                taskModel.RunningTask = null;
                return;
            }

            Task.Delay(TimeSpan.FromSeconds(taskModel.RestartDelaySeconds), cancellationToken).Wait(cancellationToken);
            taskModel.IncreaseRestartDelay();

            var newRunningTask = taskModel.Task.RunAsync(cancellationToken);
            taskModel.RunningTask = newRunningTask;

            if (!supressContinuation)
            {
                newRunningTask.ContinueWith(t => { RestartLogic(t, cancellationToken); }, cancellationToken);
            }
        }

        /// <summary>
        /// Types are filtered by class name. Example: with tasks listing A and B and skipTasks
        /// listing B, only A loads. With no tasks list, every type not skipped loads. Each task is
        /// resolved from its own DI scope, which is kept in its TaskContext.
        /// </summary>
        private IEnumerable<TaskContext> GetTasks()
        {
            logger.LogInformation("Loading tasks for tenant {Organization}.", Organization);
            var tasksToStart = GetTasksFromCmdParams("tasks");
            var tasksToDisable = GetTasksFromCmdParams("skipTasks");

            // A null assembly yields an empty list instead of an exception.
            var types = Assembly.GetAssembly(typeof(TaskBase))
               ?.GetTypes()
               .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(TaskBase)))
               .Where(t => !tasksToDisable.Contains(t.Name) &&
                           (!tasksToStart.Any() || tasksToStart.Contains(t.Name)))
               .ToList() ?? new List<Type>();
            
            var taskModels = new List<TaskContext>();
            foreach (var type in types)
            {
                MimerexContext.DbContextProvider.StartNewContextAfterFork();

                var scope = serviceProvider.CreateScope();
                var implementedInterfaceInstance = (TaskBase)scope.ServiceProvider.GetRequiredService(type);
                taskModels.Add(new TaskContext(scope, implementedInterfaceInstance));
            }

            logger.LogInformation("Loaded {TaskCount} tasks.", taskModels.Count);

            return taskModels;
        }

        /// <summary>
        /// Returns an empty list when there are no arguments, when the parameter has no value, or
        /// when parsing throws CmdLineException. Otherwise the value is split on commas as given,
        /// with no trimming.
        /// </summary>
        private static IEnumerable<string> GetTasksFromCmdParams(string paramName)
        {
            const int optionNumber = 0;

            IEnumerable<string> skipTasks = new List<string>();

            var args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                try
                {
                    using (var cmd = new Mimerex.Service.Utils.CmdLine())
                    {
                        cmd.AddParam(paramName, optionNumber);

                        string[] argsToProcess = args.Skip(1).ToArray(); // override get CmdLine args
                        cmd.Parse(argsToProcess);

                        var sSkipTasks = cmd.GetStringValue(optionNumber);

                        if (!string.IsNullOrEmpty(sSkipTasks))
                        {
                            skipTasks = sSkipTasks.Split(',');
                        }
                    }
                }
                catch (Mimerex.Service.Utils.CmdLineException)
                {
                }
            }

            return skipTasks;
        }
    }
}
