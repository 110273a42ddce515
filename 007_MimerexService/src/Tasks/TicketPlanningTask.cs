/*
 * Plans tickets through the ticket planning service on a CronUtils schedule built from "1" and
 * three "*" fields, with a 600-second check period. Activation fails when Azure AD login is
 * required and no tenant id is configured; otherwise it depends on IsSDActivated. Errors from
 * planning are logged and do not leave Action.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodic task for planning tickets.
/// </summary>
public class TicketPlanningTask : PeriodicAtTimeTask
{
    private readonly ITicketPlanningService ticketPlanningService;
    private readonly IAzureAdService azureAdService;

    protected override int CheckPeriodSeconds => 10 * 60;
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("1", "*", "*", "*");

    public TicketPlanningTask(ILogger<TicketPlanningTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
                              ITicketPlanningService ticketPlanningService, IAzureAdService azureAdService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.ticketPlanningService = ticketPlanningService;
        this.azureAdService = azureAdService;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        // The condition short-circuits, so the tenant id is checked only when AAD login is in use.
        if (azureAdService.ShouldUseAADLogin() && !azureAdService.IsTenantIdConfigured())
        {
            logger.LogWarning("Azure TenantId is not configured, ticket planning skipped.");
            return false;
        }
        // This line is reached only when the tenant check passes, and its result becomes the
        // activation result.
        return IsSDActivated();
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            await ticketPlanningService.RunAllAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during ticket planning.");
        }
    }
}
