/*
 * Serves the person endpoints of the API, and every action hands its work to one of five services
 * injected through the constructor. The listing actions turn the OData options into query params,
 * pass them to a service, and give the service's answer and those same params to
 * Request.GetPageResult, which builds the page. The actions under a key pass that route key on as
 * the person whose catalogue, permissions, SLAs or groups are read. A missing user or portrait
 * ends the call with NotFoundException instead of an empty body.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Services.Common.Interfaces;
using Mimerex.RestApi.Services.SD.Interfaces;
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
    /// Persons: listing and reading as the user service lets the caller, creating and updating,
    /// suggestions of requesters, and a person's service catalogue, service permissions, SLAs,
    /// group membership and portrait.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDorAMEnterpriseApiOrTAOrOA)]
    public class UsersController : BaseApiController
    {
        private const string UsersRoutePrefix = "v1/users";

        /// <summary>
        /// Each service is given once, in the constructor, and the controller never replaces it.
        /// The fields stay readonly so every action of a request uses the same instances.
        /// </summary>
        private readonly IUserService userService;
        private readonly ISectionService sectionService;
        private readonly IServicePermissionService servicePermissionService;
        private readonly ISlaService slaService;
        private readonly IGroupService groupService;

        public UsersController(IUserService userService, ISectionService sectionService, IServicePermissionService servicePermissionService,
            ISlaService slaService, IGroupService groupService)
        {
            this.userService = userService;
            this.sectionService = sectionService;
            this.servicePermissionService = servicePermissionService;
            this.slaService = slaService;
            this.groupService = groupService;
        }

        public async Task<PageResult<User>> Get(ODataQueryOptions options, CancellationToken cancellationToken)
        {
            if (options.SelectExpand != null)
            {
                // This copies the parsed $select/$expand onto the request's OData feature, so the
                // OData output formatting works from the same clause that the service was queried
                // with.
                Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }
            // The same queryParams object goes both to the service and to GetPageResult, so the
            // page wrapping sees the paging the service was asked for.
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await userService.GetByParamsAsync(queryParams, cancellationToken), queryParams);
        }

        public async Task<IActionResult> Get([FromODataUri] int key, ODataQueryOptions<User> options, CancellationToken cancellationToken)
        {
            // The route key is tied into the same query params through ForKey, so $select and
            // $expand still apply to a single user.
            var queryParams = options.ToQueryParams(dynamicQuery: true).ForKey(key);
            var user = await userService.GetById(queryParams, cancellationToken);
            if (user == null)
            {
                // A null from the service becomes NotFoundException, with the key in its message,
                // rather than a 200 with no content.
                throw new NotFoundException($"User {key} not found");
            }
            return Ok(user);
        }

        public async Task<IActionResult> Post([FromBody] User user, CancellationToken cancellationToken)
        {
            // Created wraps whatever Create returns, so the response body is the stored user and
            // not the posted one.
            return Created(await userService.Create(user, cancellationToken));
        }

        public IActionResult Patch([FromODataUri] int key, Delta<User> user)
        {
            // Update runs synchronously and its result is not read. The action answers 204 No
            // Content whenever Update returns without throwing.
            userService.Update(user, key);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        /// <summary>
        /// The query arrives in OData function syntax, for example
        /// v1/users/SuggestRequesters(query='ann'), and FromODataUri reads the quoted literal.
        /// </summary>
        [HttpGet(UsersRoutePrefix + "/SuggestRequesters(query={query})")]
        public async Task<IEnumerable<UserBase>> SuggestRequesters([FromODataUri] string query, CancellationToken cancellationToken)
        {
            return await userService.SuggestApplicantAsync(query, cancellationToken);
        }

        /// <summary>
        /// Both parameters sit inside the parentheses, for example
        /// SuggestRequestedFor(query='ann',serviceId=7).
        /// </summary>
        [HttpGet(UsersRoutePrefix + "/SuggestRequestedFor(query={query},serviceId={serviceId})")]
        public async Task<IEnumerable<UserBase>> SuggestRequestedFor([FromODataUri] string query, [FromODataUri] int serviceId, CancellationToken cancellationToken)
        {
            return await userService.SuggestRequestedForAsync(query, serviceId, cancellationToken);
        }

        [HttpPost(UsersRoutePrefix + "/{key}/ServiceCatalogue")]
        public async Task<PageResult<Service>> ServiceCatalogue([FromODataUri] int key, ODataQueryOptions<Service> options, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            // The key is passed as requesterId, so the section service returns the catalogue for
            // that person, paged like the main listing.
            return Request.GetPageResult(await sectionService.GetByParamsAsync(queryParams, cancellationToken, requesterId: key), queryParams);
        }

        [HttpPost(UsersRoutePrefix + "/{key}/ServicePermissions")]
        public async Task<PageResult<ServicePermission>> ServicePermissions([FromODataUri] int key, ODataQueryOptions<ServicePermission> options, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            // The key is passed positionally after the cancellation token; it is the person whose
            // service permissions are listed.
            return Request.GetPageResult(await servicePermissionService.GetByParamsAsync(queryParams, cancellationToken, key), queryParams);
        }

        [HttpPost(UsersRoutePrefix + "/{key}/Slas")]
        public async Task<PageResult<SlaForService>> Slas([FromODataUri] int key, ODataQueryOptions<SlaForService> options, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            // The SLA service receives the person key in the same position as the permission
            // service does.
            return Request.GetPageResult(await slaService.GetByParamsAsync(queryParams, cancellationToken, key), queryParams);
        }

        [HttpPost(UsersRoutePrefix + "/{key}/GroupMembership")]
        public async Task<PageResult<Group>> GroupMembership([FromODataUri] int key, ODataQueryOptions<Group> options, CancellationToken cancellationToken)
        {
            // ToQueryParams is called here without dynamicQuery: true, so the group query uses the
            // method's default for that flag. Note also that the group service takes the key
            // before the cancellation token.
            var queryParams = options.ToQueryParams();
            return Request.GetPageResult(await groupService.GetByParamsAsync(queryParams, key, cancellationToken), queryParams);
        }

        [HttpPost(UsersRoutePrefix + "/{key}/Portrait")]
        public async Task<IActionResult> Portrait([FromODataUri] int key)
        {
            // No cancellation token is passed to this lookup. A null portrait ends the call with
            // NotFoundException.
            var portrait = await userService.GetUserPortrait(key);
            if (portrait == null)
            {
                throw new NotFoundException($"User {key} has no portrait");
            }
            return Ok(portrait);
        }
    }
}
