using Mimerex.Snmp.Scanner.Models;
using Mimerex.Snmp.Scanner.Utils;
using System.Linq;
using System.Runtime;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace Mimerex.Snmp.Scanner.Tasks.Implementation
{
    #nullable enable

    /// <summary>
    /// A class for TaskBased tasks to start and manage them.
    /// </summary>
    public class TaskPlanner : ITaskPlanner
    {
        /// <summary>
        /// Minutes between passes of the inactive-task loop, so a task that becomes activated is
        /// started within about one minute.
        /// </summary>
        private const int InactiveCheckIntervalMinutes = 1;

        /// <summary>
        /// A list of tasks which has to be started.
        /// </summary>
        private readonly List<TaskModel> taskModels = new List<TaskModel>();

        /// <summary>
        /// Internal token source.
        /// </summary>
        private readonly CancellationTokenSource internalTokenSource = new CancellationTokenSource();

        /// <summary>
        /// A logger instance for debugging.
        /// </summary>
        private readonly ILogger<TaskPlanner> logger;

        /// <summary>
        /// Service provider to create instances of tasks.
        /// </summary>
        private readonly IServiceProvider serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskPlanner"/> class.
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="logger"></param>
        public TaskPlanner(IServiceProvider serviceProvider, ILogger<TaskPlanner> logger)
        {
            this.serviceProvider = serviceProvider;
            this.logger = logger;
        }

        /// <summary>
        /// Starts all tasks and periodic task availability checking.
        /// </summary>
        /// <param name="externalCancellationToken">Cancellation token.</param>
        /// <returns>An instance of <see cref="Task"/>.</returns>
        public Task StartAsync(CancellationToken externalCancellationToken)
        {
            // Either the host's token or Stop() cancels this linked token, which stops every
            // running task and the inactive-task loop together.
            var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                                                externalCancellationToken,
                                                internalTokenSource.Token);
            var cancellationToken = cancellationTokenSource.Token;

            var tasks = GetTasks();

            foreach (var task in tasks)
            {
                Task? runningTask = null;
                // Run the task if it's activated.
                if (task.IsActivated())
                {
                    logger.LogInformation("Starting task: {ClassName}.", task.GetType());
                    runningTask = task.RunAsync(cancellationToken);
                }
                else
                {
                    logger.LogInformation("Task {ClassName} is not activated.", task.GetType());
                }

                // TaskModel has to be created anyway to keep tracking the task even if it's not running now. Task can be started later manually.
                lock (taskModels)
                {
                    // A task that is not activated is stored with a null RunningTask, and
                    // InactiveTaskCheck picks up only such models.
                    taskModels.Add(new TaskModel(task, runningTask));
                }

                // The continuation runs on success, fault or cancellation of the task. Because
                // it is registered with the token, it is skipped once shutdown has begun, so
                // nothing restarts then.
                runningTask?.ContinueWith(t => RestartLogic(t, cancellationToken), cancellationToken);

                // Wait a bit before running next task.
                if (!Environment.UserInteractive)
                {
                    // This blocks the caller for about one second per task, so five tasks delay
                    // the return of StartAsync by about five seconds.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }

            // The returned task is the inactive-task loop, which only ends after cancellation.
            return Task.Run(() =>
            {
                InactiveTaskCheck(cancellationToken);
            }, cancellationToken);
        }

        /// <summary>
        /// Stops all tasks and periodic task availability checking.
        /// </summary>
        public void Stop()
        {
            // The internal source feeds the linked token, so cancelling it reaches all tasks
            // started by StartAsync.
            internalTokenSource?.Cancel();
        }

        /// <summary>
        /// Retrieve all tasks, optionally filtered by command line arguments.
        /// </summary>
        /// <returns>Returns <see cref="TaskBase"/> enumeration.</returns>
        private IEnumerable<TaskBase> GetTasks()
        {
            logger.LogInformation("Loading tasks.");
            // An empty list means no filter, and every task type is loaded.
            var tasksToStart = GetTasksToStart();
            var resultTasks = new List<TaskBase>();

            var assembly = Assembly.GetAssembly(typeof(TaskBase))!;
            // Only concrete subclasses of TaskBase from TaskBase's own assembly are included.
            // Names are compared case-sensitively against the short class name.
            var types = assembly?
                            .GetTypes()?
                            .Where(
                                t => t.IsClass &&
                                !t.IsAbstract &&
                                t.IsSubclassOf(typeof(TaskBase)) &&
                                (!tasksToStart.Any() || tasksToStart.Contains(t.Name))
                            );

            if (types != null)
            {
                resultTasks.AddRange(
                    types
                        .Cast<Type>()
                        .Select(type =>
                        {
                            // ActivatorUtilities resolves constructor arguments from the service
                            // provider, so task constructors may take any registered service.
                            return new
                            {
                                task = ActivatorUtilities.CreateInstance(serviceProvider, type) as TaskBase,
                                type = type
                            };
                        })
                        .Select(i => i.task)!
                );
                logger.LogInformation("Loaded {TaskCount} tasks.", resultTasks.Count);
            }

            return resultTasks;
        }

        /// <summary>
        /// Returns a list of task which have to be started. Taken from comman line.
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<string> GetTasksToStart()
        {
            // Index under which CmdLine stores the "tasks" value, used again to read it back.
            int tasksParam = 0;
            var tasks = new List<string>();
            var args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so filtering applies only when real arguments are
            // given.
            if (args.Length > 1)
            {
                using var cmdLine = new CmdLine();
                cmdLine.AddParam("tasks", tasksParam);
                cmdLine.Parse(args.Skip(1).ToArray());
                var tasksToStart = cmdLine.GetStringValue(tasksParam);
                if (!string.IsNullOrEmpty(tasksToStart))
                {
                    // Split keeps empty entries and surrounding spaces, so "A,B" gives "A" and "B"
                    // and "A, B" gives "A" and " B".
                    tasks = tasksToStart.Split(",", StringSplitOptions.None).ToList();
                }
            }
            return tasks;
        }

        /// <summary>
        /// Restarts the task. Upon failure wait for a while and then tries to restart task again. If this fails one more time. Task will not be restarted until the next service restart.
        /// </summary>
        /// <param name="finishedTask"><see cref="Task"/> which have to be restarted.</param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
        private void RestartLogic(Task? finishedTask, CancellationToken cancellationToken)
        {
            // A cancelled task or token ends the restart chain during shutdown.
            if (cancellationToken.IsCancellationRequested || finishedTask.IsCanceled)
            {
                return;
            }

            // A fault is only logged. Both faulted and normally completed tasks are restarted.
            if (finishedTask != null && finishedTask.IsFaulted)
            {
                logger.LogError(finishedTask?.Exception, "Error");
            }
            try
            {
                logger.LogInformation("Restarting task.");
                // The first attempt keeps the continuation, so the restarted task is watched and
                // restarted again when it ends.
                RestartTask(finishedTask!, false, cancellationToken);
            }
            catch (Exception runEx)
            {
                logger.LogError(runEx, "Error while restarting task. Trying again.");
                try
                {
                    // The second attempt suppresses the continuation, so the task started here is
                    // not restarted after it ends.
                    RestartTask(finishedTask!, true, cancellationToken);
                }
                catch (Exception)
                {
                    logger.LogError(runEx, "Error while restarting task. Task will restart with the next service restart.");
                }
            }
        }

        /// <summary>
        /// Checks for inactive tasks and attempts to activate them every minute.
        /// </summary>
        private void InactiveTaskCheck(CancellationToken cancellationToken)
        {
            do
            {
                try
                {
                    // The snapshot is taken under the lock because StartAsync may still be adding
                    // models.
                    TaskModel[]? tasksModelToCheck = null;
                    lock (taskModels)
                    {
                        // Take a tasks which are not running.
                        tasksModelToCheck = taskModels
                                            .Cast<TaskModel>()
                                            .Where(t => t.RunningTask == null)
                                            .ToArray();
                    }

                    if (!tasksModelToCheck.Any())
                    {
                        // With no idle model, the loop waits one interval or until cancellation,
                        // and then checks again.
                        cancellationToken.WaitHandle.WaitOne(TimeSpan.FromMinutes(InactiveCheckIntervalMinutes));
                        continue;
                    }

                    // Try to restart task.
                    foreach (var taskModel in tasksModelToCheck!)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // IsActivated is checked on every pass, so a task enabled after startup
                        // begins on the next pass.
                        if (taskModel.RunningTask == null && taskModel.Task.IsActivated())
                        {
                            logger.LogInformation("Starting task: {ClassName}.", taskModel.Task.GetType());
                            taskModel.RunningTask = taskModel.Task.RunAsync(cancellationToken);
                            taskModel.RunningTask.ContinueWith(t => RestartLogic(t, cancellationToken), cancellationToken);
                        }
                    }
                }
                catch (Exception e) when (e is not TaskCanceledException && e is not OperationCanceledException)
                {
                    logger.LogError(e, "Errod during periodic task activation check.");
                }

                try
                {
                    // Cancellation ends the wait with an exception, which is logged. The loop
                    // condition then ends the loop.
                    Task.Delay(TimeSpan.FromMinutes(InactiveCheckIntervalMinutes), cancellationToken).Wait(cancellationToken);
                }
                catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
                {
                    logger.LogInformation("Planner has been canceled.");
                }

            } while (!cancellationToken.IsCancellationRequested);
        }

        /// <summary>
        /// Restarts the task. Upon failure wait for a while and then tries to restart task again. If this fails one more time. Task will not restart until the next service restart.
        /// </summary>
        /// <param name="completedTask"><see cref="Task"/> which have to be restarted.</param>
        /// <param name="supressContinuation">If True no continuation logic will be applied to restarted task.</param>
        /// <param name="cancellationToken"></param>
        private void RestartTask(Task completedTask, bool supressContinuation, CancellationToken cancellationToken)
        {
            TaskModel taskModel;
            lock (taskModels)
            {
                // First throws when no model holds this task. RestartLogic catches that as a
                // failed restart.
                taskModel = taskModels.First(tm => tm.RunningTask == completedTask);
            }

            if (!taskModel.Task.IsActivated())
            {
                // Clearing RunningTask hands the model back to InactiveTaskCheck for a later start
                // once it is activated again.
                taskModel.RunningTask = null;
                return;
            }

            // This blocks the continuation thread for the current delay. If cancelled, it throws
            // and counts as a failed attempt. The delay grows after each restart.
            Task.Delay(TimeSpan.FromSeconds(taskModel.RestartDelaySecons), cancellationToken).Wait(cancellationToken);
            taskModel.IncreaseRestartDelay();

            var newTask = taskModel.Task.RunAsync(cancellationToken);
            // The model must point at the new task, because the next RestartLogic finds its model
            // by task reference.
            taskModel.RunningTask = newTask;
            if (!supressContinuation)
            {
                newTask.ContinueWith(t => RestartLogic(t, cancellationToken), cancellationToken);
            }
        }
    }
    #nullable restore
}
