/*
 * Asynchronous reads for asset checks: a message localized by locale id and all pending asset
 * check models.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Model.AssetSettings;
using Mimerex.Service.Models.AM.AssetCheck;

namespace Mimerex.Service.Repository.Interfaces
{
  public interface IAssetCheckRepository
  {

    Task<MessageModel> GetLocalizedAssetCheckMessageAsync(int localeId, CancellationToken cancellationToken);
    Task<IEnumerable<AssetCheckModel>> GetAllPendingAssetsAsync(CancellationToken cancellationToken);
  }
}
