/*
 * Service permission queries with the same signature as IServicePermissionRepository:
 * ODataQueryParams, a cancellation token and a user id.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.SD
{
    public interface IServicePermissionService
    {
        Task<IEnumerable<QueryResult<ServicePermission>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int userId);
    }
}
