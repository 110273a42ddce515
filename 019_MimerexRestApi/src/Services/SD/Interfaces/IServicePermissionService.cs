/*
 * Contract for listing service permissions through OData parameters, with the user passed
 * explicitly as userId.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Services.SD.Interfaces
{
    public interface IServicePermissionService
    {
        Task<IEnumerable<QueryResult<ServicePermission>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int userId);
    }
}
