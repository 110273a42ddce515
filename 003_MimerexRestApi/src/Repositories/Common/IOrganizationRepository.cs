/*
 * Organizations: create and query with cancellation, and an update where the OData Delta carries
 * only the changed fields and key selects the target record.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Repositories.SD;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.Common
{
    public interface IOrganizationRepository
    {
        Task<Organization> Create(Organization organization, CancellationToken cancellationToken);
        Task<IEnumerable<QueryResult<Organization>>> GetByParamsAsync(ODataQueryParams prms, CancellationToken cancellationToken);
        Task Update(Delta<Organization> org, int key);
    }
}
