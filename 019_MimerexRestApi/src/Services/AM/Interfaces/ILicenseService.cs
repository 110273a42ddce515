/*
 * Declares a cancellable license query driven by query parameters and returned as query results.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface ILicenseService
{
    Task<IEnumerable<QueryResult<License>>> GetByQueryParamsAsync(IQueryParams prms, CancellationToken cancellationToken);
}
