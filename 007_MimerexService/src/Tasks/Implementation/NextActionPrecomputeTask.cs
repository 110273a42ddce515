/*
 * Once an hour, timed from the end of the previous run, brings ticket hours up to the current
 * target and then writes a performance record with the run's duration. A full recompute is
 * requested on the first run and whenever the scheduled run falls in the 02:00 hour.
 */
using Mimerex.API.Common.Service;
using Mimerex.Global.Performance.Models;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks.Implementation
{
    public class NextActionPrecomputeTask : PeriodicAfterPreviousTask
    {
        protected override int PeriodSeconds => 3600;

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        private readonly IPerformanceService performanceService;
        private readonly ITicketService ticketService;

        public NextActionPrecomputeTask(
            ILogger<NextActionPrecomputeTask> logger,
            IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationKeyService,
            IPerformanceService performanceService,
            ITicketService ticketService) : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.performanceService = performanceService;
            this.ticketService = ticketService;
        }

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            return IsSDActivated();
        }

        public override async Task Action(CancellationToken cancellationToken)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Restart();
            var operationStart = DateTime.UtcNow;

            // forceAll is true while NextRun still holds DateTime.MinValue or when its hour is 2.
            // A NextRun of 02:45 gives true, and one of 03:00 gives false.
            bool forceAll = NextRun == DateTime.MinValue || (NextRun.Hour >= 2 && NextRun.Hour < 3);

            await ticketService.UpdateTicketHoursToCurrentTargetAsync(forceAll, cancellationToken);

            stopWatch.Stop();
            // The record carries the forceAll flag, the UTC start time and the elapsed stopwatch
            // time. Nothing here catches exceptions, so no record is written when the update above
            // throws.
            performanceService.CreateAndAddPerfRecord(AppOperation.OperationType.NextActionPrecomputeTask, new[] { new AppOperationData("ForceAll", forceAll.ToString()) }, operationStart, stopWatch);
        }
    }
}
