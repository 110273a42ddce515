/*
 * Reader file reads with the same two signatures as IReaderFileRepository: by asset check id and
 * by file id.
 */
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.AM
{
    public interface IReaderFileService
    {
        Task<IEnumerable<QueryResult<AssetCheckReaderFile>>> GetByAsync(int assetCheckId, IQueryParams queryParameters);
        Task<AssetCheckReaderFile> GetByIdAsync(int readerFileId);
    }
}
