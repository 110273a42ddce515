/*
 * Answers a route-bound function call with the values a request-form column suggests. The column
 * id, the typed text and the service id all come from the URL. The column service receives them
 * together with the locale PersonPrincipal gives for the current caller.
 */
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.Common.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Formatter;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// The values a column of a request form suggests for what the caller typed.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDEnterpriseApiOrTAOrOA)]
    public class ColumnsController : BaseApiController
    {
        private readonly IColumnService columnService;

        public ColumnsController(IColumnService columnService)
        {
            this.columnService = columnService;
        }

        /// <summary>
        /// The query and serviceId values are bound from the parenthesized function parameters of
        /// this template, so both must appear in the URL.
        /// </summary>
        [HttpGet("v1/columns/{key}/SuggestValues(query={query},serviceId={serviceId})")]
        public IEnumerable<ColumnValue> SuggestValues([FromODataUri] int key, [FromODataUri] string query, [FromODataUri] int serviceId)
        {
            // The service takes serviceId before query, the reverse of this method's parameter
            // order.
            return columnService.SuggestValues(key, serviceId, query, PersonPrincipal.CurrentPersonLocaleOrDefault);
        }
    }
}
