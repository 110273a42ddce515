/*
 * Exposes object property definitions over OData: a filtered list, a single definition by key, and
 * a value-suggestion function. Each action delegates to IObjectPropertyDefinitionService and
 * passes the request's cancellation token through.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Utils;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Controllers
{
    public class ObjectPropertyDefinitionsController : BaseApiController
    {
        /// <summary>
        /// Shared prefix for the single-item and suggestion routes below.
        /// </summary>
        private const string ObjectPropertyDefinitionsRoutePrefix = "v1/objectPropertyDefinitions";

        private readonly IObjectPropertyDefinitionService objectPropertyDefinitionService;

        public ObjectPropertyDefinitionsController(IObjectPropertyDefinitionService objectPropertyDefinitionService)
        {
            this.objectPropertyDefinitionService = objectPropertyDefinitionService;
        }

        /// <summary>
        /// Builds query parameters from the OData options and returns the matches as a PageResult.
        /// </summary>
        public async Task<Microsoft.AspNetCore.OData.Results.PageResult<ObjectPropertyDefinition>> Get(ODataQueryOptions options, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(retrieveAll: true);
            var result = await this.objectPropertyDefinitionService.GetByParamsAsync(queryParams, cancellationToken);
            return this.Request.GetPageResult(result, queryParams);
        }

        /// <summary>
        /// For example, GET v1/objectPropertyDefinitions/5 binds key = 5.
        /// </summary>
        [HttpGet(ObjectPropertyDefinitionsRoutePrefix + "/{key}")]
        public async Task<IActionResult> GetObjectPropertyDefinition([FromODataUri] int key, ODataQueryOptions<ObjectPropertyDefinition> options, CancellationToken cancellationToken)
        {
            // Starts from the same option-based parameters as the list query and narrows them to
            // the requested key.
            var queryParams = options.ToQueryParams(retrieveAll: true).ForKey(key);
            var result = await objectPropertyDefinitionService.GetByIdAsync(queryParams, cancellationToken);
            // A missing definition gives 404; otherwise the entity is returned with 200.
            if (result == null)
            {
                return NotFound();
            }
            return Ok(result);
        }

        /// <summary>
        /// Returns suggestions for values of a property.
        /// </summary>
        /// <param name="key">Property definition identification number</param>
        /// <param name="query">String to search property value</param>
        /// <param name="classId">Specify configuration item ConfigurationItemClass</param>
        /// <returns>Data collection with suggested property values.</returns>
        [HttpGet(ObjectPropertyDefinitionsRoutePrefix + "/{key}/suggestValues(query={query}, classId={classId})")]
        public async Task<ActionResult<IEnumerable<ObjectPropertySuggestion>>> GetSuggestValues([FromODataUri] int key, [FromODataUri] string query, [FromODataUri] int? classId, CancellationToken cancellationToken)
        {
            // For a URL such as v1/objectPropertyDefinitions/5/suggestValues(query='abc',
            // classId=3), FromODataUri parses the OData literals, so query arrives unquoted. An
            // omitted classId reaches the service as null, and the result is always returned with
            // 200, even when empty.
            var result = await this.objectPropertyDefinitionService.SuggestValues(key, query, classId, cancellationToken);
            return this.Ok(result);
        }
    }
}
