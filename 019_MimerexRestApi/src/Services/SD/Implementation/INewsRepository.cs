/*
 * Contract for querying current news items and for checking whether a given user has access to
 * one.
 */
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.SD.Implementation
{
    public interface INewsRepository
    {
        /// <summary>
        /// Same shape as the knowledge base query, with similar-news ids in place of article ids.
        /// </summary>
        Task<IEnumerable<QueryResult<CurrentNews>>> GetByParamsAsync(ODataQueryParams queryParams, IEnumerable<int> similarNewsIds, CancellationToken cancellationToken);

        bool HaveNewsAccess(int newsId, int userId);
    }
}
