/*
 * Runs as a hosted background service that keeps a TaskPlanner running until the host stops it.
 * Each loop pass builds a fresh planner from the injected service provider and a logger made once
 * in the constructor. It starts the planner, stores planner and task in plannerModel, and awaits
 * the task. An exception escaping that await is logged, and the next pass, which builds a new
 * planner, waits ten minutes. A planner task that ends normally while no stop was requested ends
 * the loop, and so the service.
 */
using Mimerex.Snmp.Scanner.Models;
using Mimerex.Snmp.Scanner.Tasks.Implementation;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Mimerex.Snmp.Scanner
{
    public class MimerexSnmpScanner : BackgroundService
    {
        private readonly ILogger<MimerexSnmpScanner> logger;
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger<TaskPlanner> taskPlannerLogger;
        /// <summary>
        /// Latest planner and its running task; RestartPlanner reads it to start the same planner
        /// again.
        /// </summary>
        private TaskPlannerModel plannerModel;
        public static readonly string ServiceLockName = "$Mimerex.Snmp.Scanner$";

        public MimerexSnmpScanner(ILogger<MimerexSnmpScanner> logger, ILoggerFactory loggerFactory, IServiceProvider serviceProvider)
        {
            this.logger = logger;
            this.serviceProvider = serviceProvider;
            taskPlannerLogger = loggerFactory.CreateLogger<TaskPlanner>();
        }
        protected async override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("MimerexSnmpScanner has started.");

            // The callback only logs; the loop itself notices the stop through
            // IsCancellationRequested.
            cancellationToken.Register(() =>
            {
                logger.LogInformation("MimerexSnmpScanner is stopping.");
            });

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var planner = new TaskPlanner(serviceProvider, taskPlannerLogger);
                    var runningTask = planner.StartAsync(cancellationToken);
                    plannerModel = new TaskPlannerModel(planner, runningTask);
                    await plannerModel.RunningTask;

                    // A restart is tried at most twice. If both attempts throw, the fault is only
                    // logged. Either way, continue returns to the top of the loop, which builds a
                    // new planner when no stop was requested.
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
                        continue;
                    }

                    // Reached only when the task finished without a stop being requested; break
                    // leaves ExecuteAsync, so the scanner does not run again until the service is
                    // restarted.
                    if (!cancellationToken.IsCancellationRequested && plannerModel.RunningTask.IsCompleted)
                    {
                        logger.LogWarning("Planner ran to completion. There are probably no tasks activated. Check database version and the activation key.");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error while starting or managing SNMP Scanner. Waiting 10 minutes.");
                    // Blocks this thread for the pause; a stop request cuts the wait short by
                    // throwing instead of waiting the full ten minutes.
                    Task.Delay(TimeSpan.FromMinutes(10), cancellationToken).Wait(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Does nothing when no planner has been stored yet; otherwise starts the stored planner
        /// again and replaces the task kept in plannerModel without awaiting it.
        /// </summary>
        private void RestartPlanner(CancellationToken cancellationToken)
        {
            if (plannerModel != null)
            {
                var runningTask = plannerModel.TaskPlanner.StartAsync(cancellationToken);
                plannerModel.RunningTask = runningTask;
            }
        }
    }
}
