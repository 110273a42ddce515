/*
 * Serves services over OData through the section service: a paged list, a single read narrowed
 * with ForKey, and the request form columns of one service.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Services.SD.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// The services (sections) the caller may see, one of them, and the columns of its request
    /// form.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDEnterpriseApiOrTAOrOA)]
    public class ServicesController : BaseApiController
    {
        private const string ServicesRoutePrefix = "v1/services";

        private readonly ISectionService sectionService;

        public ServicesController(ISectionService sectionService)
        {
            this.sectionService = sectionService;
        }

        public async Task<PageResult<Service>> Get(ODataQueryOptions options, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            // The same parameters feed the read and GetPageResult, so the page matches the rows.
            return Request.GetPageResult(await sectionService.GetByParamsAsync(queryParams, cancellationToken), queryParams);
        }

        public async Task<IActionResult> Get([FromODataUri] int key, ODataQueryOptions<Service> options, CancellationToken cancellationToken)
        {
            // The parameters are built and narrowed inline; a null answer becomes a
            // NotFoundException naming the key.
            var service = await sectionService.GetById(options.ToQueryParams(dynamicQuery: true).ForKey(key), cancellationToken);
            if (service == null)
            {
                throw new NotFoundException($"Service {key} not found");
            }
            return Ok(service);
        }

        [HttpGet(ServicesRoutePrefix + "/{key}/form")]
        public async Task<IEnumerable<NewRequestColumn>> Form([FromODataUri] int key)
        {
            // The form read takes no query options and no cancellation token, and it returns the
            // column list unpaged.
            return await sectionService.GetFormColumns(key);
        }
    }
}
