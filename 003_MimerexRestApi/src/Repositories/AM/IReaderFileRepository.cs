/*
 * Reader files of an asset check: QueryResult-wrapped results by check id, and a single file by
 * its own id.
 */
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.AM
{
    public interface IReaderFileRepository
    {
        Task<IEnumerable<QueryResult<AssetCheckReaderFile>>> GetByAsync(int assetCheckId, IQueryParams queryParameters);
        Task<AssetCheckReaderFile> GetByIdAsync(int readerFileId);
    }
}
