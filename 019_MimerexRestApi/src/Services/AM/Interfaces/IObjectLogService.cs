/*
 * Declares an object log query that takes the concrete OData query parameters and no cancellation
 * token.
 */
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface IObjectLogService
{
	Task<IEnumerable<QueryResult<RestApi.Models.AM.ObjectLogRecord>>> GetByParamsAsync(ODataQueryParams queryParams);
}
