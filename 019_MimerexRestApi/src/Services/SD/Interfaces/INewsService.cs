/*
 * Contract for news data: an async, cancellable query driven by OData parameters, and a
 * synchronous check pairing a news ID with a user ID.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Services.SD.Interfaces
{
    public interface INewsService
    {
        Task<IEnumerable<QueryResult<CurrentNews>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken);
        bool HaveNewsAccess(int newsId, int userId);
    }
}
