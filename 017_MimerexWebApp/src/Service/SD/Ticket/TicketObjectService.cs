/*
 * Counts the objects linked to a ticket by passing the ticket id and cancellation token to the
 * repository. Non-positive ids skip the repository call.
 */
using Mimerex.WebApp.Repository.SD.Ticket.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket
{
    public class TicketObjectService : ITicketObjectService
    {
        private readonly ITicketObjectRepository ticketObjectRepository;

        public TicketObjectService(ITicketObjectRepository ticketObjectRepository)
        {
            this.ticketObjectRepository = ticketObjectRepository;
        }

        public async Task<int> GetCountAsync(int ticketId, CancellationToken cancellationToken)
        {
            // Ids of zero or below return 0 without any query.
            if (ticketId <= 0)
            {
                return 0;
            }

            return await ticketObjectRepository.GetCountAsync(ticketId, cancellationToken);
        }
    }
}
