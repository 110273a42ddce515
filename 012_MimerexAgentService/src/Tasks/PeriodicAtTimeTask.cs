/*
 * Runs a derived task's Action at times given by a cron expression parsed with NCrontab, polling
 * every CheckPeriodSeconds. After each due check, including skipped or forced ones, the next run
 * becomes the first occurrence more than 55 minutes ahead. Derived classes can veto a due run
 * through ShouldRun and force one through RunForced. A forced run keeps the existing schedule,
 * while a normal run re-parses Schedule.
 */
using Microsoft.Extensions.Logging;
using NCrontab;
using System;
using System.Threading;
using System.Threading.Tasks;
using TimeSpan = System.TimeSpan;

namespace Mimerex.AgentService.Tasks
{
    public abstract class PeriodicAtTimeTask : TaskBase
    {
        private CrontabSchedule? cronSchedule;
        private DateTime nextRun;

        protected abstract string Schedule { get; }
        public PeriodicAtTimeTask(ILogger<PeriodicAtTimeTask> logger) : base(logger)
        {
            SetNewSchedule();
            // When running interactively, nextRun keeps its default of DateTime.MinValue, so the
            // first poll runs the action immediately.
            if (!Environment.UserInteractive && cronSchedule != null) // Running as a service
            {
                nextRun = cronSchedule.GetNextOccurrence(DateTime.Now);
            }
        }

        public sealed override async Task RunAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Task has started.");
            do
            {
                var runForced = RunForced();
                // The earlier local and the non-short-circuit | mean RunForced is called on every
                // poll, not only when the time has not yet passed.
                if (DateTime.Now > nextRun | runForced)
                {
                    if (ShouldRun())
                    {
                        if (!IsActivated())
                        {
                            logger.LogInformation("Stopping task: {ClassName}. Task is not activated.", GetType());
                            return;
                        }

                        logger.LogInformation("Running action.");

                        await Action(cancellationToken);

                        // Re-parsing picks up a changed Schedule value; forced runs keep the
                        // current schedule.
                        if (!runForced)
                        {
                            SetNewSchedule();
                        }
                    }
                    else
                    {
                        logger.LogInformation("Doesn't meet minimal distance. Skipping this time.");
                    }
                    if (cronSchedule != null) 
                    {
                        // Searching from now plus 55 minutes skips occurrences closer than that.
                        // For example, with "0 * * * *" a run at 10:00:04 gets 11:00 as next, and
                        // a forced run at 10:30 moves it to 12:00.
                        nextRun = cronSchedule.GetNextOccurrence(DateTime.Now.AddMinutes(55));
                    }
                    
                }
                await Task.Delay(TimeSpan.FromSeconds(CheckPeriodSeconds), cancellationToken);
            } while (!cancellationToken.IsCancellationRequested);
        }

        /// <summary>
        /// The default lets every due run proceed; an override returning false skips the run, yet
        /// nextRun still advances.
        /// </summary>
        protected virtual bool ShouldRun()
        {
            return true;
        }

        private void SetNewSchedule()
        {
            cronSchedule = CrontabSchedule.Parse(Schedule);
            logger.LogTrace("New CRON schedule: \"{CronSchedule}\".", cronSchedule.ToString());
        }
    }
}
