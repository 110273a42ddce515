/*
 * Declares one async count keyed by a ticket id.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.SD.Ticket.Interfaces;

public interface ITicketObjectRepository
{
	Task<int> GetCountAsync(int ticketId, CancellationToken cancellationToken);
}
