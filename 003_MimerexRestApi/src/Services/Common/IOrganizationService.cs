/*
 * Organization operations matching IOrganizationRepository, plus GetById, which takes its key from
 * ODataQueryParams. Create and queries accept a cancellation token; Update does not.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Repositories.SD;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.Common
{
    public interface IOrganizationService
    {
        Task<Organization> Create(Organization organization, CancellationToken cancellationToken);
        Task<Organization> GetById(ODataQueryParams queryParams, CancellationToken cancellationToken);
        Task<IEnumerable<QueryResult<Organization>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken);
        Task Update(Delta<Organization> org, int key);
    }
}
