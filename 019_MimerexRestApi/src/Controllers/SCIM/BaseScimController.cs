/*
 * Maps the SCIM REST verbs onto a provider from the Microsoft SCIM library; derived classes supply
 * only the provider factory and the schema identifier. Each action asks for the provider once,
 * built for the tenant id from the caller's principal, and tags the call with the request's trace
 * identifier.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Routing.Attributes;
using Microsoft.SCIM;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Auth;
using Newtonsoft.Json.Linq;

namespace Mimerex.RestApi.Controllers.SCIM
{
    /// <summary>
    /// Hosts a SCIM provider at scim/{resources} for the directory tenant whose SCIM secret signed
    /// the request (ScimAuth's tenantId claim): create, retrieve, query with a filter, replace,
    /// patch and delete. The provider's HttpException becomes its status (CustomExceptionFilter).
    /// </summary>
    [Authorize(Policy = ScimAuthDefaults.AuthenticationPolicy)]
    [Route("scim/[controller]")]
    [ScimHeader]
    [ScimSerializer]
    [ODataIgnored]
    public abstract class BaseScimController<TResource> : ControllerBase where TResource : Resource
    {
        /// <summary>The provider, for the given tenant.</summary>
        protected abstract ProviderBase CreateProvider(int tenantId);

        /// <summary>The schema of the resources (urn:ietf:params:scim:schemas:core:2.0:...).</summary>
        protected abstract string SchemaIdentifier { get; }

        /// <summary>
        /// A new provider is created on every access; each action reads this property once, so each
        /// request works with exactly one provider bound to its tenant.
        /// </summary>
        private ProviderBase Provider => CreateProvider(PersonPrincipal.GetTenantId());

        /// <summary>
        /// The trace identifier goes to the provider as the correlation id, which ties its work to
        /// this HTTP request.
        /// </summary>
        private string CorrelationIdentifier => HttpContext.TraceIdentifier;

        [HttpPost]
        public async Task<IActionResult> Post([FromBody] TResource resource)
        {
            var created = await Provider.CreateAsync(resource, CorrelationIdentifier);
            // The Location is the request path plus the new identifier: a POST to /scim/Users that
            // creates id 42 yields /scim/Users/42.
            return Created($"{Request.Path}/{created.Identifier}", created);
        }

        [HttpGet]
        public async Task<IActionResult> Query(string? filter, string? attributes, string? excludedAttributes)
        {
            // An absent or blank filter leaves this empty list, so the provider sees no filter at
            // all.
            IReadOnlyCollection<IFilter> filters = Array.Empty<IFilter>();
            if (!string.IsNullOrWhiteSpace(filter) && !Filter.TryParse(filter, out filters))
            {
                // Only a filter that is present and fails to parse gets a 400, with the library's
                // invalid-request message.
                return BadRequest(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidRequest);
            }

            var resources = await Provider.QueryAsync(new QueryParameters
            {
                SchemaIdentifier = SchemaIdentifier,
                AlternateFilters = filters,
                RequestedAttributePaths = Paths(attributes),
                ExcludedAttributePaths = Paths(excludedAttributes),
            }, CorrelationIdentifier);
            // Cast throws if the provider returns a resource that is not a TResource.
            return Ok(new QueryResponse<TResource>(resources.Cast<TResource>().ToList()));
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> Get(string id, string? attributes, string? excludedAttributes)
        {
            var resource = await Provider.RetrieveAsync(new ResourceRetrievalParameters
            {
                SchemaIdentifier = SchemaIdentifier,
                ResourceIdentifier = new ResourceIdentifier { Identifier = id, SchemaIdentifier = SchemaIdentifier },
                RequestedAttributePaths = Paths(attributes),
                ExcludedAttributePaths = Paths(excludedAttributes),
            }, CorrelationIdentifier);
            return resource == null ? NotFound() : Ok(resource);
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Put(string id, [FromBody] TResource resource)
        {
            // The id from the route overwrites any identifier in the body, so the URL decides
            // which resource is replaced.
            resource.Identifier = id;
            return Ok(await Provider.ReplaceAsync(resource, CorrelationIdentifier));
        }

        [HttpPatch("{id}")]
        public async Task<IActionResult> Patch(string id, [FromBody] JObject patchRequest)
        {
            await Provider.UpdateAsync(new Patch
            {
                ResourceIdentifier = new ResourceIdentifier { Identifier = id, SchemaIdentifier = SchemaIdentifier },
                PatchRequest = PatchRequest2.Parse(patchRequest.ToString()),
            }, CorrelationIdentifier);
            return NoContent();
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(string id)
        {
            await Provider.DeleteAsync(new ResourceIdentifier { Identifier = id, SchemaIdentifier = SchemaIdentifier }, CorrelationIdentifier);
            return NoContent();
        }

        private static IReadOnlyCollection<string> Paths(string? list) =>
            string.IsNullOrWhiteSpace(list) ? Array.Empty<string>() : list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
