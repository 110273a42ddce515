/*
 * Serves persons over OData through the user service: a paged list and a single read by key, each
 * built from the query options with dynamicQuery set.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.Common.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Persons by their base data (name, contacts, organization), read as the user service lets
    /// the caller read them.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDorAMEnterpriseApiOrTAOrOA)]
    public class UserBaseController : BaseApiController
    {
        private readonly IUserService userService;

        public UserBaseController(IUserService userService)
        {
            this.userService = userService;
        }

        public async Task<PageResult<User>> Get(ODataQueryOptions<UserBase> options, CancellationToken cancellationToken)
        {
            // The options are parsed against UserBase while the page is typed as User, so $select
            // and $filter are checked against the base model's properties.
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await userService.GetByParamsAsync(queryParams, cancellationToken), queryParams);
        }

        public async Task<IActionResult> Get([FromODataUri] int key, ODataQueryOptions<UserBase> options, CancellationToken cancellationToken)
        {
            // ForKey narrows the parameters to this person; a null answer becomes a
            // NotFoundException naming the key.
            var user = await userService.GetById(options.ToQueryParams(dynamicQuery: true).ForKey(key), cancellationToken);
            if (user == null)
            {
                throw new NotFoundException($"User {key} not found");
            }
            return Ok(user);
        }
    }
}
