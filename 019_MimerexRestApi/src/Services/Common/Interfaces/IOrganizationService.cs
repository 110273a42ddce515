/*
 * Declares creation, a single read, a query and a partial update of organizations; both reads take
 * the concrete OData query parameters.
 */
using Mimerex.RestApi.Models.Common;
using Microsoft.AspNetCore.OData.Deltas;

namespace Mimerex.RestApi.Services.Common.Interfaces;

public interface IOrganizationService
{
	Task<RestApi.Models.Common.Organization> Create(RestApi.Models.Common.Organization organization, CancellationToken cancellationToken);
	Task<RestApi.Models.Common.Organization> GetById(ODataQueryParams queryParams, CancellationToken  cancellationToken);
	Task<IEnumerable<QueryResult<Organization>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken);
	/// <summary>
	/// Same Delta-and-key shape as the repository Update, and it also takes no cancellation token.
	/// </summary>
	Task Update(Delta<RestApi.Models.Common.Organization> org, int key);
}
