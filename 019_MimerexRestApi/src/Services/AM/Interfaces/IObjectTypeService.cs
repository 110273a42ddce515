/*
 * Declares an object type query that takes the concrete OData query parameters and no cancellation
 * token.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface IObjectTypeService
{	
	Task<IEnumerable<QueryResult<ObjectType>>> GetByParamsAsync(ODataQueryParams queryParams);
}
