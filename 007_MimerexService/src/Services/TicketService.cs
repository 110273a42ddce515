/*
 * Forwards UpdateTicketHoursToCurrentTargetAsync and UpdateFtsAsync to the ticket repository with
 * the cancellation token, adding only trace logging.
 */
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services;

internal class TicketService : ServiceBase, ITicketService
{
    private readonly ITicketRepository ticketRepository;

    public TicketService(
        ILogger<TicketService> logger,
        ITicketRepository ticketRepository) : base(logger)
    {
        this.ticketRepository = ticketRepository;
    }

    public async Task UpdateTicketHoursToCurrentTargetAsync(bool forceAll, CancellationToken cancellationToken)
    {
        // forceAll is logged and forwarded unchanged; its effect is decided by the repository.
        logger.LogTrace("{ForceAll}", forceAll);

        await ticketRepository.UpdateTicketHoursToCurrentTargetAsync(forceAll, cancellationToken);
    }

    public async Task UpdateFtsAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        await ticketRepository.UpdateFtsAsync(cancellationToken);
    }
}
