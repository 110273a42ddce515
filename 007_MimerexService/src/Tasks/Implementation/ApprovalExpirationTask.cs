/*
 * Expires pending ticket approvals on a schedule, running again 60 seconds after the previous run.
 * It only runs while the SD activation check passes. Each run asks the approval service for the
 * ticket ids due for expiration and expires them one by one. Errors are logged rather than thrown,
 * so a bad ticket or a failed lookup never faults the task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Service;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

public class ApprovalExpirationTask : PeriodicAfterPreviousTask
{
    private readonly IApprovalService approvalService;

    protected override int PeriodSeconds => 60;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public ApprovalExpirationTask(
        ILogger<ApprovalExpirationTask> logger,
        IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationKeyService,
        IApprovalService approvalService) : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.approvalService = approvalService;
    }

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        return IsSDActivated();
    }

    public override Task Action(CancellationToken cancellationToken)
    {
        try
        {
            logger.LogTrace("Checking approval expiration.");

            var ticketIds = approvalService.GetTicketIdsForExpiration();
            foreach (var ticketId in ticketIds)
            {
                // The per-ticket try lets one failing expiration be logged while the remaining
                // tickets are still processed.
                try
                {
                    approvalService.Expire(ticketId, false);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error while checking ticket approval expiration, ticket id {ticketId}.", ticketId);
                }
            }

            logger.LogTrace("Approval expiration has been checked.");
        }
        catch (Exception ex)
        {
            // Reached when fetching the ticket ids fails, or when logging throws; the run still
            // completes.
            logger.LogError(ex, "Error while checking ticket approval expiration.");
        }

        // All work happens synchronously, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
