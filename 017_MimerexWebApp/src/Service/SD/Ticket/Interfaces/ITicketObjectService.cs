/*
 * Declares an async, cancellable count keyed by a ticket id.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.Interfaces;

public interface ITicketObjectService
{
    Task<int> GetCountAsync(int ticketId, CancellationToken cancellationToken);
}
