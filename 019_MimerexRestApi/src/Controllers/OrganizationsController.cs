/*
 * Serves organizations over OData through one injected service. List and single reads build query
 * parameters from the options, creation returns 201 with the service's result, and a partial
 * update returns 204.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.Common.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Organizations with their addresses and custom values: listing and reading, creating and
    /// changing, through the organization service.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDOrAMEnterpriseApi)]
    public class OrganizationsController : BaseApiController
    {
        private readonly IOrganizationService organizationService;

        public OrganizationsController(IOrganizationService organizationService)
        {
            this.organizationService = organizationService;
        }

        public async Task<PageResult<Organization>> Get(ODataQueryOptions options, CancellationToken cancellationToken)
        {
            // The $select/$expand clause goes to the OData feature for the list read only; the
            // single read below does not copy it.
            if (options.SelectExpand != null)
            {
                Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await organizationService.GetByParamsAsync(queryParams, cancellationToken), queryParams);
        }

        public async Task<IActionResult> Get([FromODataUri] int key, ODataQueryOptions<Organization> options, CancellationToken cancellationToken)
        {
            // ForKey narrows the parameters to this organization, and a null answer becomes a
            // NotFoundException naming the key.
            var queryParams = options.ToQueryParams(dynamicQuery: true).ForKey(key);
            var organization = await organizationService.GetById(queryParams, cancellationToken);
            if (organization == null)
            {
                throw new NotFoundException($"Organization {key} not found");
            }
            return Ok(organization);
        }

        public async Task<IActionResult> Post([FromBody] Organization organization, CancellationToken cancellationToken)
        {
            // The body is the full Organization model; the response carries what Create returns.
            return Created(await organizationService.Create(organization, cancellationToken));
        }

        public async Task<IActionResult> Patch([FromODataUri] int key, Delta<Organization> organization)
        {
            // Only the changed properties travel in the Delta, handed over with the key as the
            // second argument; no cancellation token is passed, and the 204 follows the awaited
            // update.
            await organizationService.Update(organization, key);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }
    }
}
