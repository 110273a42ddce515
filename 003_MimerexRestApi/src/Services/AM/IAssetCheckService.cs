/*
 * Asset check queries, plus a single lookup whose key comes from the IQueryParams rather than a
 * separate argument.
 */
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.AM
{
    public interface IAssetCheckService
    {
        Task<IEnumerable<QueryResult<AssetCheck>>> GetByParamsAsync(IQueryParams prms);
        Task<AssetCheck> GetByIdAsync(IQueryParams queryParams);
    }
}
