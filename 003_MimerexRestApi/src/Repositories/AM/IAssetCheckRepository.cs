/*
 * Queries asset checks, driven only by the IQueryParams and returned as QueryResult-wrapped
 * records.
 */
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.AM
{
    public interface IAssetCheckRepository
    {
        Task<IEnumerable<QueryResult<AssetCheck>>> GetByParamsAsync(IQueryParams prms);
    }
}
