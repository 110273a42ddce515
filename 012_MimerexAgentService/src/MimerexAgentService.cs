/*
 * Keeps a task planner running for the host's lifetime. Each pass of the loop builds a
 * TaskPlanner, starts it with the host's stopping token and awaits it. The planner and its task
 * are kept together in plannerModel, so RestartPlanner can start that same planner again. A
 * planner that returns normally ends the loop and ExecuteAsync. An exception from building,
 * starting or awaiting it is logged, then followed by a ten-minute pause before the next pass.
 */
using Mimerex.AgentService.Models;
using Mimerex.AgentService.Tasks;

namespace Mimerex.AgentService
{
    /// <summary>
    /// Hosted service that keeps one TaskPlanner running until the host stops, and stops the
    /// service when the planner ends without a fault.
    /// </summary>
    public class MimerexAgentService : BackgroundService
    {
        private readonly ILogger<MimerexAgentService> logger;
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger<TaskPlanner> taskPlannerLogger;
        private TaskPlannerModel plannerModel;

        public MimerexAgentService(ILogger<MimerexAgentService> logger, ILoggerFactory loggerFactory, IServiceProvider serviceProvider)
        {
            this.logger = logger;
            this.serviceProvider = serviceProvider;
            // One planner logger is created up front and reused by every planner the loop builds.
            taskPlannerLogger = loggerFactory.CreateLogger<TaskPlanner>();
        }

        protected async override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("MimerexAgentService has started.");

            // This only logs; stopping itself works through the token passed to the planner.
            cancellationToken.Register(() =>
            {
                logger.LogInformation("MimerexAgentService is stopping.");
            });

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var planner = new TaskPlanner(serviceProvider, taskPlannerLogger);
                    var runningTask = planner.StartAsync(cancellationToken);
                    plannerModel = new TaskPlannerModel(planner, runningTask);
                    // Awaiting a faulted or canceled planner task rethrows its exception, which
                    // lands in the catch below.
                    await plannerModel.RunningTask;

                    if (!cancellationToken.IsCancellationRequested && plannerModel.RunningTask.IsFaulted)
                    {
                        logger.LogError("Error: {Exception}", plannerModel.RunningTask?.Exception?.ToString());

                        try
                        {
                            logger.LogInformation("Restarting planner.");
                            RestartPlanner(cancellationToken);
                        }
                        catch (Exception rex)
                        {
                            logger.LogError(rex, "Error while restarting planner. Trying again.");

                            try
                            {
                                RestartPlanner(cancellationToken);
                            }
                            catch (Exception)
                            {
                                logger.LogError(rex, "Error while restarting planner. Planner will restart with the next service restart.");
                            }
                        }
                        // Goes back to the top of the loop, which builds a fresh planner unless
                        // stopping was requested.
                        continue;
                    }

                    if (!cancellationToken.IsCancellationRequested && plannerModel.RunningTask.IsCompleted)
                    {
                        logger.LogWarning("Planner ran to completion. There are probably no tasks activated.");
                        // Reached when the planner returned without an exception and no stop was
                        // requested.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error while starting or managing Agent Service. Waiting 10 minutes.");
                    // Blocks this thread for ten minutes, or until the token is canceled, before
                    // the loop tries again.
                    Task.Delay(TimeSpan.FromMinutes(10), cancellationToken).Wait(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Starts the same planner instance again. Does nothing if no planner has been created yet.
        /// </summary>
        private void RestartPlanner(CancellationToken cancellationToken)
        {
            // plannerModel holds the planner from the latest pass of the loop.
            if (plannerModel != null)
            {
                var runningTask = plannerModel.TaskPlanner.StartAsync(cancellationToken);
                plannerModel.RunningTask = runningTask;
            }
        }
    }
}
