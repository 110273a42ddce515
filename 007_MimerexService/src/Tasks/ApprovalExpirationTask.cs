/*
 * Expires pending ticket approvals on a repeating cycle. Each run asks the approval service for
 * the ticket ids due for expiration and expires them one at a time. The schedule comes from
 * PeriodicAfterPreviousTask; this class sets a 60-second period with PreviousEnded and reports
 * itself active only when IsSDActivated returns true. A failure on one ticket is logged with its
 * id and the loop moves on. The outer catch logs any failure in fetching the ids, so Action never
 * throws.
 */
using System;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IApprovalService = Mimerex.API.SD.Service.Interfaces.IApprovalService;

namespace Mimerex.Service.Tasks;

public class ApprovalExpirationTask : PeriodicAfterPreviousTask
{
    private readonly IApprovalService approvalService;

    protected override int PeriodSeconds => 60;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public ApprovalExpirationTask(ILogger<ApprovalExpirationTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
        IApprovalService approvalService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.approvalService = approvalService;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return IsSDActivated();
    }

    public override Task Action(System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            logger.LogTrace("Checking approval expiration.");
            var ticketIds = approvalService.GetTicketIdsForExpiration();
            foreach (int ticketId in ticketIds)
            {
                try
                {
                    // Each ticket has its own try block, so one ticket that throws does not stop
                    // the others from expiring.
                    approvalService.Expire(ticketId);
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
            logger.LogError(ex, "Error while checking ticket approval expiration.");
        }
        // All of the work is synchronous, so the method returns an already completed task.
        return Task.CompletedTask;
    }
}
