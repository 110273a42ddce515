/*
 * Reads object health: the health impact of every ticket type, and one object's localized health,
 * fetched asynchronously.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Health;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IObjectHealthRepository
    {
        IEnumerable<TicketTypeNodeHealthImpact> GetAllTicketTypeNodeHealthImpacts();

        Task<ObjectHealthModel> GetObjectHealthAsync(int objectId, int localeId, CancellationToken cancellationToken);
    }
}
