/*
 * Asset-check asset operations with the same reads as the repository, but UpdateAsync takes a
 * Delta patch keyed by check and asset id instead of a whole entity.
 */
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.AM
{
    public interface IAssetCheckAssetService
    {
        Task<IEnumerable<QueryResult<AssetCheckAsset>>> GetByAsync(int assetCheckId, IQueryParams prms);
        Task<IEnumerable<QueryResult<AssetCheckAsset>>> GetByReaderFileAsync(int readerFileId, IQueryParams prms);
        Task<AssetCheckAsset> GetByIdAsync(int assetCheckId, int assetId);
        Task UpdateAsync(int assetCheckId, int assetId, Delta<AssetCheckAsset> change);
    }
}
