/*
 * Declares creation, querying and partial update of organizations.
 */
using Mimerex.RestApi.Models.Common;
using Microsoft.AspNetCore.OData.Deltas;

namespace Mimerex.RestApi.Repositories.Common.Interfaces;

public interface IOrganizationRepository 
{
    Task<Organization> Create(Organization organization, CancellationToken cancellationToken);
    Task<IEnumerable<QueryResult<Organization>>> GetByParamsAsync(ODataQueryParams prms, CancellationToken cancellationToken);
    /// <summary>
    /// Takes an OData Delta, which carries only the changed properties, plus the key of the
    /// organization to update, and no cancellation token.
    /// </summary>
    Task Update(Delta<Organization> org, int key);
}
