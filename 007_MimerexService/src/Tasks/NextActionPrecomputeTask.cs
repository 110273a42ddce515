/*
 * Updates ticket hours to their current target once an hour, with the period counted from when the
 * previous run ended, while IsSDActivated returns true. Each run measures its duration and writes
 * a performance record tagged with the ForceAll flag it used.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global.Performance.Models;
using static Mimerex.Global.Performance.Models.AppOperation;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

public class NextActionPrecomputeTask : PeriodicAfterPreviousTask
{
    private readonly IPerformanceService performanceService;
    private readonly ITicketService ticketService;

    protected override int PeriodSeconds => 3600;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;


    public NextActionPrecomputeTask(
        ILogger<NextActionPrecomputeTask> logger,
        IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationKeyService,
        IPerformanceService performanceService,
        ITicketService ticketService) : base(
            logger,
            serviceScopeFactory,
            activationKeyService)
    {
        this.performanceService = performanceService;
        this.ticketService = ticketService;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return IsSDActivated();
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        Stopwatch stopWatch = new();
        stopWatch.Restart();
        // The stopwatch measures elapsed time, while the UTC start time is stored separately for
        // the performance record.
        DateTime operationStart = DateTime.UtcNow;

        // forceAll is true when NextRun still equals DateTime.MinValue, or when NextRun falls in
        // the 2 o'clock hour. For example, NextRun at 02:40 gives true, and 03:00 gives false.
        bool forceAll = NextRun == DateTime.MinValue || (NextRun.Hour >= 2 && NextRun.Hour < 3);
        // There is no try block, so an exception from this call leaves Action before any
        // performance record is written.
        await ticketService.UpdateTicketHoursToCurrentTargetAsync(forceAll, cancellationToken);

        stopWatch.Stop();

        performanceService.CreateAndAddPerfRecord(OperationType.ServiceNextActionPrecompute, [new AppOperationData("ForceAll", forceAll.ToString())], operationStart, stopWatch);
    }
}
