/*
 * Serves object types as an OData page: the query options become parameters, the object type
 * service reads with them, and GetPageResult wraps the rows using the same parameters.
 */
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// The object types (classes) and the template each creates its objects from.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDOrAMEnterpriseApiOrSnmp)]
    public class ObjectTypesController : BaseApiController
    {
        private readonly IObjectTypeService objectTypeService;

        public ObjectTypesController(IObjectTypeService objectTypeService)
        {
            this.objectTypeService = objectTypeService;
        }

        public async Task<PageResult<ObjectType>> Get(ODataQueryOptions options)
        {
            // Only a list read exists here; the service gets no cancellation token, and the page
            // is built from the same parameters it was given.
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await objectTypeService.GetByParamsAsync(queryParams), queryParams);
        }
    }
}
