/*
 * Serves the SNMP object type rules as an OData page: the options become query parameters, the
 * service reads with them and the cancellation token, and GetPageResult wraps the rows with the
 * same parameters.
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
    /// The rules by which the SNMP scanner gives a found device its object type.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.AmEnterpriseApiOrSnmp)]
    public class SnmpObjectTypesController : BaseApiController
    {
        private readonly ISnmpObjectTypeService snmpObjectTypeService;

        public SnmpObjectTypesController(ISnmpObjectTypeService snmpObjectTypeService)
        {
            this.snmpObjectTypeService = snmpObjectTypeService;
        }

        public async Task<PageResult<SnmpObjectType>> Get(ODataQueryOptions options, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            // Only a list read is offered; there is no single-key, create or update action here.
            return Request.GetPageResult(await snmpObjectTypeService.GetByParamsAsync(queryParams, cancellationToken), queryParams);
        }
    }
}
