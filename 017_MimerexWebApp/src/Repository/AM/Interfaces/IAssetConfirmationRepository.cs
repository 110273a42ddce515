/*
 * Async queries for a user's pending asset confirmations: whether unconfirmed assets or unsigned
 * documents exist, the lists of each, and an object's transferor id. Every method requires a
 * cancellation token and none has a default.
 */
using Mimerex.WebApp.Models.AssetConfirmation;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IAssetConfirmationRepository
    {
        Task<bool> HasUserUnconfirmedAssetsAsync(int userNodeId, CancellationToken cancellationToken);
        Task<IEnumerable<AssetConfirmationModel>> GetAssetsForConfirmationAsync(int userNodeId, CancellationToken cancellationToken);
        Task<bool> HasAnyUnsignedDocumentsAsync(int userNodeId, CancellationToken cancellationToken);
        Task<IEnumerable<DocumentConfirmationModel>> GetUnsignedDocumentsAsync(int userNodeId, CancellationToken cancellationToken);
        Task<int> GetTransferorIdAsync(int objectId, CancellationToken cancellationToken);
    }
}
