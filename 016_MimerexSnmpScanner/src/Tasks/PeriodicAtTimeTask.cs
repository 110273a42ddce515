/*
 * Base for tasks that run on a cron schedule parsed from Schedule, polled every
 * CheckPeriodSeconds. Each run checks ShouldRun and IsActivated, calls Action, then moves the next
 * due time past the following 55 minutes. After each scheduled run, Schedule is read and parsed
 * again, so a Schedule that returns a new expression on each read takes effect.
 */
using Microsoft.Extensions.Logging;
using NCrontab;

namespace Mimerex.Snmp.Scanner.Tasks
{
    public abstract class PeriodicAtTimeTask : TaskBase
    {
        protected abstract string Schedule { get; }

        private CrontabSchedule cronSchedule;
        private DateTime nextRun;
        public PeriodicAtTimeTask(ILogger<PeriodicAtTimeTask> logger) : base(logger)
        {
            SetNewSchedule();
            // When running interactively, nextRun keeps its default minimum value, so the first
            // check runs at once; otherwise the task waits for the first cron occurrence.
            if (!Environment.UserInteractive && cronSchedule != null)
            {
                nextRun = cronSchedule.GetNextOccurrence(DateTime.Now);
            }
        }

        public override sealed async Task RunAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Task has started.");

            do
            {
                bool runForced = RunForced();
                if (DateTime.Now > nextRun || runForced)
                {
                    if (ShouldRun())
                    {
                        if (!IsActivated())
                        {
                            logger.LogInformation("Stopping task: {ClassName}. Task is not activated.", this.GetType());
                            return;
                        }

                        logger.LogInformation("Running action.");
                        await Action(cancellationToken);

                        // Forced runs keep the current schedule.
                        if (!runForced)
                            SetNewSchedule();
                    }
                    else
                    {
                        logger.LogInformation("Doesn't meet minimal distance. Skipping this time.");
                    }

                    if (cronSchedule != null)
                    {
                        nextRun = cronSchedule.GetNextOccurrence(DateTime.Now.AddMinutes(55));
                    }
                }
                await Task.Delay(TimeSpan.FromSeconds(CheckPeriodSeconds), cancellationToken);
            } while (!cancellationToken.IsCancellationRequested);
        }

        protected virtual bool ShouldRun() => true;

        private void SetNewSchedule()
        {
            cronSchedule = CrontabSchedule.Parse(Schedule);
            logger.LogTrace("New CRON schedule: \"{CronSchedule}\".", cronSchedule.ToString());
        }
    }
}
