/*
 * Async object creation, stocking recap, and lookup by person and object id.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IObjectAsyncService
    {
        Task<IEnumerable<int>> CreateAsync(ObjectCreationModel model, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a Task even without the Async suffix, so it must be awaited; documentId and
        /// callCustomAction are optional.
        /// </summary>
        Task AddStockingRecap(List<int> nodeIds, int ticketId, int createdPersonId, int? documentId = null, bool callCustomAction = false, CancellationToken cancellationToken = default);
        Task<tblNode> GetByIdAsync(int personId, int objectId, CancellationToken cancellationToken = default);
    }
}
