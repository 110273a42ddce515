/*
 * Base for tasks that repeat a fixed number of seconds after their previous run. It polls every
 * CheckPeriodSeconds until cancelled or deactivated, or until an exception from Action escapes.
 */
using Microsoft.Extensions.Logging;

namespace Mimerex.Snmp.Scanner.Tasks
{
    public abstract class PeriodicAfterPreviousTask : TaskBase
    {
        /// <summary>
        /// Starts at MinValue so the first check runs the action at once.
        /// </summary>
        public virtual DateTime NextRun { get; set; } = DateTime.MinValue;
        protected enum PeriodicAfterMoment { PreviousStarted, PreviousEnded }

        protected abstract int PeriodSeconds { get; }
        protected abstract PeriodicAfterMoment PeriodicAfter { get; }
        public PeriodicAfterPreviousTask(ILogger<PeriodicAfterPreviousTask> logger) : base(logger)
        {
        }

        public override sealed async Task RunAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Task has started.");

            do
            {
                if (DateTime.Now > NextRun || RunForced())
                {
                    if (!IsActivated())
                    {
                        logger.LogInformation("Stopping task: {ClassName}. Task is not activated.", this.GetType());
                        return;
                    }

                    logger.LogInformation("Running action.");
                    // PreviousStarted measures the period from the start of the last run. A
                    // 50-second action with a 60-second period then starts again 60 seconds after
                    // its last start, while PreviousEnded would start it 110 seconds after.
                    if (PeriodicAfter == PeriodicAfterMoment.PreviousStarted)
                    {
                        NextRun = DateTime.Now.AddSeconds(PeriodSeconds);
                    }

                    await Action(cancellationToken);

                    // If Action throws, NextRun is not moved and the exception leaves RunAsync.
                    if (PeriodicAfter == PeriodicAfterMoment.PreviousEnded)
                    {
                        NextRun = DateTime.Now.AddSeconds(PeriodSeconds);
                    }
                }
                await Task.Delay(TimeSpan.FromSeconds(CheckPeriodSeconds), cancellationToken);
            }
            while (!cancellationToken.IsCancellationRequested);
        }
    }
}
