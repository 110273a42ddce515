/*
 * Two scheduling bases that implement RunAsync as a polling loop. The loop wakes every
 * CheckPeriodSeconds, runs Action when it is due or forced, and exits when the task is no longer
 * activated or the token is cancelled. The planner's continuation then decides whether to restart.
 * PeriodicAfterPreviousTask spaces runs by a fixed period measured from either the start or the
 * end of the previous Action. PeriodicAtTimeTask follows a cron expression.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Interfaces
{
	public abstract class PeriodicAfterPreviousTask : TaskBase
	{
		/// <summary>
		/// MinValue makes the first check run Action at once.
		/// </summary>
		public virtual DateTime NextRun { get; set; } = DateTime.MinValue;

		protected abstract int PeriodSeconds { get; }

		protected abstract PeriodicAfterMoment PeriodicAfter { get; }

		public PeriodicAfterPreviousTask(ILogger<PeriodicAfterPreviousTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService)
			: base(logger, serviceScopeFactory, activationKeyService)
		{
		}

		public sealed override async Task RunAsync(CancellationToken cancellationToken)
		{
			logger.LogInformation("Task has started.");
			MimerexContext.DbContextProvider.StartNewContextAfterFork();
			// Returns control to the planner before the loop starts, so StartAsync is not blocked.
			await Task.Yield();

			do
			{
				if (DateTime.Now > NextRun || RunForced())
				{
					if (!IsActivated())
					{
						logger.LogInformation("Stopping task: {ClassName}. Task is not activated.", GetType());
						// Ends RunAsync normally. RestartTask then sees the task is inactive and
						// clears RunningTask, so the check loop can start it later.
						break;
					}

					logger.LogInformation("Running action.");
					// With PeriodSeconds 600 and a 2-minute Action, PreviousStarted starts runs 10
					// minutes apart and PreviousEnded starts them 12 minutes apart. Polling can
					// add up to CheckPeriodSeconds to either.
					if (PeriodicAfter == PeriodicAfterMoment.PreviousStarted) NextRun = DateTime.Now.AddSeconds(PeriodSeconds);
					await Action(cancellationToken);
					if (PeriodicAfter == PeriodicAfterMoment.PreviousEnded) NextRun = DateTime.Now.AddSeconds(PeriodSeconds);
				}

				// Cancellation throws here, so RunAsync ends as canceled and RestartLogic does not
				// restart it.
				await Task.Delay(TimeSpan.FromSeconds(CheckPeriodSeconds), cancellationToken);
			}
			while (!cancellationToken.IsCancellationRequested);
		}

		protected enum PeriodicAfterMoment
		{
			PreviousStarted,
			PreviousEnded
		}
	}

	public abstract class PeriodicAtTimeTask : TaskBase
	{
		private NCrontab.CrontabSchedule? cronSchedule = null;
		private DateTime nextRun = DateTime.MinValue;

		protected abstract string Schedule { get; }

		public PeriodicAtTimeTask(ILogger<PeriodicAtTimeTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService)
			: base(logger, serviceScopeFactory, activationKeyService)
		{
		}

		public sealed override async Task RunAsync(CancellationToken cancellationToken)
		{
			logger.LogInformation("Task has started.");
			MimerexContext.DbContextProvider.StartNewContextAfterFork();
			await Task.Yield();

			SetNewSchedule();
			// Interactive runs skip this line, so the task runs at once.
			if (!Environment.UserInteractive && cronSchedule is not null)
			{
				nextRun = cronSchedule.GetNextOccurrence(DateTime.Now); //needed otherwise on every restart the task will run immediately
			}

			do
			{
				var runForced = RunForced();
				if (DateTime.Now > nextRun || runForced)
				{
					if (!IsActivated())
					{
						logger.LogInformation("Stopping task: {ClassName}. Task is not activated.", GetType());
						break;
					}

					logger.LogInformation("Running action.");
					await Action(cancellationToken);
					// A forced run keeps the current schedule.
					if (!runForced)
						SetNewSchedule(); //when we are getting new schedule after every run there is no need for specific periodic type of tasks like PeriodicAfterPreviousTask
					if (cronSchedule is not null)
						nextRun = cronSchedule.GetNextOccurrence(DateTime.Now.AddMinutes(55));
				}

				await Task.Delay(TimeSpan.FromSeconds(CheckPeriodSeconds), cancellationToken);
			}
			while (!cancellationToken.IsCancellationRequested);
		}

		private void SetNewSchedule()
		{
			// An invalid expression throws and faults RunAsync, which the planner then logs and
			// restarts.
			cronSchedule = NCrontab.CrontabSchedule.Parse(Schedule);
			logger.LogTrace("New CRON schedule: \"{CronSchedule}\".", cronSchedule.ToString());
		}
	}
}
