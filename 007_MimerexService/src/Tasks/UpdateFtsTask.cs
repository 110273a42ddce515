/*
 * Calls the ticket service's UpdateFtsAsync on a cron schedule that CronUtils builds from "4" with
 * a random minute. The class does not override IsActivatedCore, so whether it runs is left
 * entirely to the base class. It catches nothing, so any failure from the update propagates to the
 * base class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Infrastructure;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

public class UpdateFtsTask : PeriodicAtTimeTask
{
    private readonly ITicketService ticketService;

    public UpdateFtsTask(ILogger<UpdateFtsTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, ITicketService ticketService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.ticketService = ticketService;
    }

    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("4");

    public override async Task Action(CancellationToken cancellationToken)
    {
        await ticketService.UpdateFtsAsync(cancellationToken);
    }
}
