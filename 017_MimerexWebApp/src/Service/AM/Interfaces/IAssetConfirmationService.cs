/*
 * Mixes asynchronous queries, which take a cancellation token, with one synchronous confirmation
 * call. The queries report whether a user node has unconfirmed assets or unsigned documents, or
 * list them. Transfer document creation takes the confirmed records together with a print template
 * id.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AssetConfirmation;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IAssetConfirmationService
    {
        Task<bool> HasUserUnconfirmedAssetsAsync(int userNodeId, CancellationToken cancellationToken);
        Task<IEnumerable<AssetConfirmationModel>> GetAssetsForConfirmationAsync(int userNodeId, CancellationToken cancellationToken);
        Task<bool> HasAnyUnsignedDocumentsAsync(int userNodeId, CancellationToken cancellationToken);
        /// <summary>
        /// This is the only query here whose token has a default, so callers may omit it.
        /// </summary>
        Task<IEnumerable<DocumentConfirmationModel>> GetUnsignedDocumentsAsync(int userNodeId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Synchronous, and accepted is nullable, so a third, undecided value can be passed.
        /// </summary>
        void ConfirmAsset(int nodeId, bool? accepted);
        Task CreateTransferDocumentsAsync(IEnumerable<AssetAssignmentRecord> confirmedAssetsList, int printReportTemplateId, CancellationToken cancellationToken);
    }
}
