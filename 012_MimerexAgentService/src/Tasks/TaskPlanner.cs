using Mimerex.AgentService.Models;
using Mimerex.AgentService.Utils;
using System.Reflection;

namespace Mimerex.AgentService.Tasks
{
    /// <summary>
    /// Discovers task classes, starts the activated ones, restarts each after it ends, and
    /// periodically starts tasks that were not running.
    /// </summary>
    public class TaskPlanner : ITaskPlanner
    {
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger<TaskPlanner> logger;
        private const int InactiveCheckIntervalMinutes = 1;

        private readonly List<TaskModel> taskModels;
        private readonly CancellationTokenSource internalTokenSource;

        public TaskPlanner(IServiceProvider serviceProvider, ILogger<TaskPlanner> logger)
        {
            this.serviceProvider = serviceProvider;
            this.logger = logger;
            taskModels = [];
            internalTokenSource = new CancellationTokenSource();
        }

        // Start the task planner and all periodic tasks
        public Task StartAsync(CancellationToken externalCancellationToken)
        {
            // Cancelling either the host token or Stop() cancels every task and the inactive
            // check.
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(externalCancellationToken, internalTokenSource.Token);
            var cancellationToken = linkedTokenSource.Token;

            var tasks = GetTasks();

            foreach (var task in tasks)
            {
                Task? runningTask = null;


                if (task.IsActivated())
                {
                    logger.LogInformation("Starting task: {ClassName}.", task.GetType());
                    // RunAsync is not awaited; the returned Task object is stored and later used
                    // to find the model when it ends.
                    runningTask = task.RunAsync(cancellationToken);
                }
                else
                {
                    logger.LogInformation("Task {ClassName} is not activated.", task.GetType());
                }

                // Inactive tasks are stored too, with a null running task, so the periodic check
                // can start them once they become activated.
                lock (taskModels)
                {
                    taskModels.Add(new TaskModel(task, runningTask));
                }

                // We want to create new task, not to wait for it, the object reference is important;
                // the continuation is attached once the model is listed, so RestartLogic finds it.
                runningTask?.ContinueWith((t) => RestartLogic(t, cancellationToken), cancellationToken);

                // under windows debugging (non interactive), starting first task too fast, DI will locks (Cannot resolve 'System.Guid'...)
                // as workaround just wait for one sec
                if (!Environment.UserInteractive) Thread.Sleep(TimeSpan.FromSeconds(1));
            }

            // Start a task that periodically checks for inactive tasks
            var t = Task.Run(() => InactiveTaskCheck(cancellationToken), cancellationToken);
            return t;
        }

        // Cancel the internal cancellation token source
        public void Stop()
        {
            internalTokenSource?.Cancel();
        }

        // Handle task restarts after completion or failure
        private void RestartLogic(Task finishedTask, CancellationToken cancellationToken)
        {
            // No restart once the planner is shutting down or the task itself was cancelled.
            if (cancellationToken.IsCancellationRequested || finishedTask.IsCanceled)
            {
                return;
            }

            if (finishedTask?.IsFaulted == true)
            {
                logger.LogError(finishedTask?.Exception, "Error");
            }

            try
            {
                logger.LogInformation("Restarting task.");
                // The first attempt chains another continuation; the second attempt, used after a
                // failure, starts the task without one, so a task started that way is not
                // restarted again.
                RestartTask(finishedTask!, false, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error while restarting task. Trying again.");
                try
                {
                    // we need to try what happend with OutOfMemory exception :(
                    RestartTask(finishedTask!, true, cancellationToken);
                }
                catch (Exception)
                {
                    logger.LogError(ex, "Error while restarting task. Task will restart with the next service restart.");
                }
            }
        }

        /// <summary>
        /// Periodically checks for inactive tasks and restarts them if necessary.
        /// </summary>
        /// <param name="cancellationToken">Cancellation Token token</param>
        /// <exception cref="OperationCanceledException">Throw when planner is canceled</exception>
        private void InactiveTaskCheck(CancellationToken cancellationToken)
        {
            do
            {
                try
                {
                    TaskModel[] tasks;
                    lock (taskModels)
                    {
                        // Lock is only granted to produce a list of affected models.
                        tasks = [.. taskModels.Cast<TaskModel>().Where(t => t.RunningTask == null)];
                    }

                    // With nothing inactive at this point, the loop waits one interval or until
                    // cancellation, and then checks again.
                    if (tasks.Length == 0)
                    {
                        cancellationToken.WaitHandle.WaitOne(TimeSpan.FromMinutes(InactiveCheckIntervalMinutes));
                        continue;
                    }

                    foreach (var task in tasks)
                    {
                        if (cancellationToken.IsCancellationRequested) break;

                        // Rechecked outside the lock because the snapshot may be stale.
                        if (task.RunningTask == null && task.Task.IsActivated())
                        {
                            logger.LogInformation("Starting task: {ClassName}.", task.Task.GetType());
                            task.RunningTask = task.Task.RunAsync(cancellationToken);
                            // We want to create new task, not to wait for it, the object reference is important
                            task.RunningTask.ContinueWith((t) => RestartLogic(t, cancellationToken), cancellationToken);
                        }
                    }
                }
                catch (Exception ex) when (ex is not TaskCanceledException and not OperationCanceledException)
                {
                    logger.LogError(ex, "Errod during periodic task activation check.");
                }
                try
                {
                    // The wait is cancellable, so shutdown ends the loop without waiting a full
                    // minute.
                    Task.Delay(TimeSpan.FromMinutes(InactiveCheckIntervalMinutes), cancellationToken).Wait(cancellationToken);
                }
                catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
                {
                    logger.LogInformation("Planner has been canceled.");
                }
            } while (!cancellationToken.IsCancellationRequested);
        }

        // To handle the task restart logic we need to get information about the task we want to restart.
        // The object_reference could be changed so we need to get correct task by comparison of object_reference
        private void RestartTask(Task completedTask, bool supressContinuation, CancellationToken cancellationToken)
        {
            TaskModel taskModel;
            lock (taskModels)
            {
                // Matched by reference against the stored running task; First throws when no model
                // holds this task.
                taskModel = taskModels.First((tm) => tm.RunningTask == completedTask);
            }

            // Check again, maybe it was configured to turn it off or the system service was reorganized.
            if (!taskModel.Task.IsActivated())
            {
                // A null running task hands the task back to the periodic inactive check.
                taskModel.RunningTask = null;
                return;
            }

            // Blocks this continuation thread for the current delay; the delay is increased after
            // each restart so a repeatedly failing task restarts less often.
            Task.Delay(TimeSpan.FromSeconds(taskModel.RestartDelaySecons), cancellationToken).Wait(cancellationToken);
            taskModel.IncreaseRestartDelay();

            var restart = taskModel.Task.RunAsync(cancellationToken);
            // Replaced before the continuation is attached, so a restart that ends very quickly is
            // still findable by reference.
            taskModel.RunningTask = restart;
            if (!supressContinuation)
            {
                restart.ContinueWith((t) => RestartLogic(t, cancellationToken), cancellationToken);
            }
        }

        // Collect and instantiate tasks from the current assembly
        private IEnumerable<TaskBase> GetTasks()
        {
            logger.LogInformation("Loading tasks.");
            var tasksToStart = GetTasksToStart();

            List<TaskBase> result = [];

            var types = Assembly.GetAssembly(typeof(TaskBase))?.GetTypes()?.Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(TaskBase))
                                                                                       && (!tasksToStart.Any() || tasksToStart.Contains(t.Name)));
            if (types != null)
            {
                result.AddRange(types.Cast<Type>().Select(type => new { type, task = ActivatorUtilities.CreateInstance(serviceProvider, type) as TaskBase }).Select(b => b.task)!);
                logger.LogInformation("Loaded {TaskCount} tasks.", result.Count);
            }

            return result;
        }

        // Get predefined task names if running from console
        private static IEnumerable<string> GetTasksToStart()
        {
            // Only console runs can limit the tasks; the value is a comma-separated list of class
            // names matched exactly, with no trimming.
            int tasksOption = 0;
            IEnumerable<string> tasksToStart = [];
            if (CmdLine.RunningFromConsole())
            {
                Console.WriteLine("Running from console. Parsing command line parameters... 1");
                using var cmdLine = new CmdLine();

                cmdLine.AddParam("tasks", tasksOption);

                cmdLine.Parse(CmdLine.GetParams());

                string tasks = cmdLine.GetStringValue(tasksOption);
                if (!string.IsNullOrEmpty(tasks))
                {
                    tasksToStart = tasks.Split(",");
                }
            }

            return tasksToStart;
        }
    }
}
