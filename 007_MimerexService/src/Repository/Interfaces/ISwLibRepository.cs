/*
 * Reads software-library settings synchronously, and handles unknown-software register requests
 * and product details asynchronously.
 */
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.Common.Model.Database;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    public interface ISwLibRepository
    {
        bool IsAutomaticUpdateEnabled();
        int AutomaticUpgradeCheckDays();
        string GetDownloadFromFilePath();
        bool IsSearchUnknownSwEnabled();
        string GetSwLibSendContactEmail();
        /// <summary>
        /// The int? result can be null, and a caller has to check for that before passing it to
        /// GetSwLibAddUnknownRequestById.
        /// </summary>
        Task<int?> GetNextUnknownRegisterRequestId(CancellationToken cancellationToken);
        /// <summary>
        /// Update and delete take the whole tSwLibAddUnknown entity while lookup takes only its ID,
        /// and none of the three takes a cancellation token.
        /// </summary>
        Task UpdateSwLibAddUnknownRequest(tSwLibAddUnknown entity);
        Task<tSwLibAddUnknown> GetSwLibAddUnknownRequestById(int swLibAddUnknownId);
        Task DeleteSwLibAddUnknownRequest(tSwLibAddUnknown entity);
        Task<ProductDetail> GetProductDetail(int productId, CancellationToken cancellationToken);
    }
}
