/*
 * Exposes groups over OData and passes every operation to the group service. The collection and
 * single reads turn the request's OData query options into query parameters before calling it. A
 * missing group or member is reported by throwing NotFoundException, and a member post without a
 * user id by throwing BadRequestException. Patch, Delete and the member add and remove answer 204
 * with no body. Each member route is declared twice, in the slash form and in the OData
 * parenthesized-key form.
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
    /// Groups: listing and reading, creating, changing and deleting, and their members (one member
    /// read, added, removed), through the group service.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDOrAMEnterpriseApi)]
    public class GroupsController : BaseApiController
    {
        /// <summary>
        /// Shared by the six member route attributes, so both route forms stay on the same prefix.
        /// </summary>
        private const string GroupsRoutePrefix = "v1/groups";

        private readonly IGroupService groupService;

        public GroupsController(IGroupService groupService)
        {
            this.groupService = groupService;
        }

        public async Task<PageResult<Group>> Get(ODataQueryOptions options, CancellationToken cancellationToken)
        {
            // Copying the parsed $select/$expand clause onto the request's OData feature lets the
            // OData serializer shape each returned group from that clause; with no such options
            // the feature is left untouched.
            if (options.SelectExpand != null)
            {
                Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }
            // The same parameters go to the service and to GetPageResult, so the page is built
            // against the options the data was fetched with.
            var queryParams = options.ToQueryParams();
            return Request.GetPageResult(await groupService.GetByParamsAsync(queryParams, null, cancellationToken), queryParams);
        }

        public async Task<IActionResult> Get([FromODataUri] int key, ODataQueryOptions<Group> options, CancellationToken cancellationToken)
        {
            // ForKey adds the key to the parameters built from the request options, so a single
            // read still carries the caller's query options.
            var queryParams = options.ToQueryParams().ForKey(key);
            var group = await groupService.GetById(queryParams, cancellationToken);
            if (group == null)
            {
                throw new NotFoundException($"Group {key} not found");
            }
            return Ok(group);
        }

        public async Task<IActionResult> Post([FromBody] Group group, CancellationToken cancellationToken)
        {
            // Created wraps what the service returns, so the response carries the created group
            // the service hands back rather than the posted body.
            return Created(await groupService.Create(group, cancellationToken));
        }

        /// <summary>
        /// Delta holds only the properties the client sent, and the service receives it for the
        /// group with this key.
        /// </summary>
        public IActionResult Patch([FromODataUri] int key, Delta<Group> group)
        {
            groupService.Patch(key, group);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        public IActionResult Delete([FromODataUri] int key)
        {
            groupService.Delete(key);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        [HttpGet(GroupsRoutePrefix + "/{key}/users/{userId}")]
        [HttpGet(GroupsRoutePrefix + "({key})/users({userId})")]
        public async Task<IActionResult> GetMember([FromODataUri] int key, [FromODataUri] int userId, CancellationToken cancellationToken)
        {
            var member = await groupService.GetMember(key, userId, cancellationToken);
            // A null from the service is reported as the user not being a member of this group.
            if (member == null)
            {
                throw new NotFoundException($"User {userId} is not a member of group {key}");
            }
            return Ok(member);
        }

        [HttpPost(GroupsRoutePrefix + "/{key}/users")]
        [HttpPost(GroupsRoutePrefix + "({key})/users")]
        public IActionResult PostMember([FromODataUri] int key, [FromBody] User user)
        {
            // The null-conditional covers both a missing body and a body without an id (for
            // example {}), so Id.Value below is read only when an id was sent.
            if (user?.Id == null)
            {
                throw new BadRequestException("Parameter 'id' of the user is required");
            }
            groupService.AddPersonToGroup(key, user.Id.Value);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        [HttpDelete(GroupsRoutePrefix + "/{key}/users/{userId}")]
        [HttpDelete(GroupsRoutePrefix + "({key})/users({userId})")]
        public IActionResult DeleteMember([FromODataUri] int key, [FromODataUri] int userId)
        {
            groupService.RemoveUserFromGroup(key, userId);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }
    }
}
