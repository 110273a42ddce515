/*
 * Drives a derived task's Action in a polling loop. Every CheckPeriodSeconds it checks whether
 * NextRun has passed or a forced run is requested, then runs Action and moves NextRun forward by
 * PeriodSeconds. That period is measured from either the start or the end of the previous run, as
 * the derived class chooses. The loop ends on cancellation, or when IsActivated reports false at a
 * due run.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.AgentService.Tasks
{
    public abstract class PeriodicAfterPreviousTask : TaskBase
    {
        public virtual DateTime NextRun { get; set; } = DateTime.MinValue;
        protected abstract int PeriodSeconds { get; }

        protected abstract PeriodicAfterMoment PeriodicAfter { get; }

        /// <summary>
        /// PreviousStarted keeps a cadence counted from each start, while PreviousEnded leaves at
        /// least a full period between the end of one run and the next.
        /// </summary>
        protected enum PeriodicAfterMoment
        {
            PreviousStarted,
            PreviousEnded
        }
        public PeriodicAfterPreviousTask(ILogger<PeriodicAfterPreviousTask> logger) : base(logger)
        {
        }

        public sealed override async Task RunAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Task has started.");

            do
            {
                if (DateTime.Now > NextRun || RunForced())
                {
                    // Returning here ends RunAsync for good; the task is not polled again.
                    if (!IsActivated())
                    {
                        logger.LogInformation("Stopping task: {ClassName}. Task is not activated.", GetType());
                        return;
                    }

                    logger.LogInformation("Running action.");

                    if (PeriodicAfter == PeriodicAfterMoment.PreviousStarted)
                    {
                        // Set before awaiting so the next due time counts from the start, e.g. a
                        // 60-second period with a 45-second action leaves about 15 seconds of
                        // waiting.
                        NextRun = DateTime.Now.AddSeconds(PeriodSeconds);
                    }
                    await Action(cancellationToken);
                    if (PeriodicAfter == PeriodicAfterMoment.PreviousEnded)
                    {
                        NextRun = DateTime.Now.AddSeconds(PeriodSeconds);
                    }
                }
                // The cancellation token also ends the delay, which then throws
                // OperationCanceledException instead of reaching the while check.
                await Task.Delay(TimeSpan.FromSeconds(CheckPeriodSeconds), cancellationToken);
            } while (!cancellationToken.IsCancellationRequested);
        }
    }
}
