/*
 * Service-level methods with the same signatures as UpdateFtsAsync and
 * UpdateTicketHoursToCurrentTargetAsync in ITicketRepository, without the repository's reopen and
 * vector queries.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Interface for Ticket-related business logic operations.
    /// </summary>
    public interface ITicketService
    {
        Task UpdateFtsAsync(CancellationToken cancellationToken);
        Task UpdateTicketHoursToCurrentTargetAsync(bool forceAll, CancellationToken cancellationToken);
    }
}
