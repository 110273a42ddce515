/*
 * Forwards two ticket jobs to the ticket repository and logs each call at trace level first. One
 * job moves ticket hours to the current target; the other is the Fts update. No other work happens
 * in this class.
 */
using Mimerex.Service.Repository;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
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
            // forceAll is passed through unchanged and is logged, so a trace shows which mode ran.
            logger.LogTrace("{ForceAll}", forceAll);
            await ticketRepository.UpdateTicketHoursToCurrentTargetAsync(forceAll, cancellationToken);
        }

        public async Task UpdateFtsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            await ticketRepository.UpdateFtsAsync(cancellationToken);
        }
    }
}
