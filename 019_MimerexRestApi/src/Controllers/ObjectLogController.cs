/*
 * Serves GET v1/objectLog by turning the OData query options into query parameters for the object
 * log service and wrapping the result as an OData page.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Query;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Controllers
{
    public class ObjectLogController : BaseApiController
    {
        readonly IObjectLogService objectLogService;

        public ObjectLogController(IObjectLogService objectLogService)
        {
            this.objectLogService = objectLogService;
        }

        [HttpGet, Route("v1/objectLog")]
        public async Task<Microsoft.AspNetCore.OData.Results.PageResult<ObjectLogRecord>> ObjectLog(ODataQueryOptions options)
        {
            // Copies the parsed $select/$expand clause onto the request's OData feature, so the
            // serializer shapes the output to match.
            if (options.SelectExpand != null)
            {
                Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }

            var queryParams = options.ToQueryParams(retrieveAll: true);
            var result = await this.objectLogService.GetByParamsAsync(queryParams);

            // Wraps the service result in a PageResult, using the same query parameters that
            // produced it.
            return this.Request.GetPageResult(result, queryParams);
        }
    }
}
