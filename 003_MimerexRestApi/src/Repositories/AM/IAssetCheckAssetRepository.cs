/*
 * Data contract for assets in an asset check: query results by check id or by reader file id, one
 * asset keyed by both check and asset id, and an update taking the whole entity.
 */
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.AM
{
    public interface IAssetCheckAssetRepository
    {
        Task<IEnumerable<QueryResult<AssetCheckAsset>>> GetByAsync(int assetCheckId, IQueryParams queryParameters);
        Task<IEnumerable<QueryResult<AssetCheckAsset>>> GetByReaderFileAsync(int readerFileId, IQueryParams apiRequestParameters);
        Task<AssetCheckAsset> GetByIdAsync(int assetCheckId, int assetId);
        Task UpdateAsync(AssetCheckAsset assetToUpdate);
    }
}
