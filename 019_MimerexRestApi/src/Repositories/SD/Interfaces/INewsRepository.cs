/*
 * Declares a cancellable news query that takes similar news ids, and a synchronous check of one
 * user's access to one news item.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface INewsRepository
{
    Task<IEnumerable<QueryResult<CurrentNews>>> GetByParamsAsync(ODataQueryParams queryParams, IEnumerable<int> similarNewsIds, CancellationToken cancellationToken);
    bool HaveNewsAccess(int newsId, int userId);
}
