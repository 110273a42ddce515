/*
 * Declares a cancellable query of SLAs per service, scoped by a user id.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface ISlaRepository
{
    Task<IEnumerable<QueryResult<SlaForService>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int userId);
}
