/*
 * Queries SlaForService records for a user id from ODataQueryParams, with cancellation support.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.SD
{
    public interface ISlaRepository
    {
        Task<IEnumerable<QueryResult<SlaForService>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int userId);
    }
}
