/*
 * Contract for an async OData query of SlaForService entries, with an int key passed beside the
 * query parameters.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Services.SD.Interfaces
{
    public interface ISlaService
    {
        Task<IEnumerable<QueryResult<SlaForService>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int key);
    }
}
