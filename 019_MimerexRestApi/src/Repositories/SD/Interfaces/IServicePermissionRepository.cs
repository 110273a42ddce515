/*
 * Declares a cancellable query of service permissions in which the user id comes after the
 * cancellation token.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface IServicePermissionRepository
{
    Task<IEnumerable<QueryResult<ServicePermission>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int userId);
}
