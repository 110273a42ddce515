/*
 * Declares one asynchronous object type query driven by query parameters, with no cancellation
 * token.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Repositories.AM.Interfaces;

public interface IObjectTypeRepository
{
    Task<IEnumerable<QueryResult<ObjectType>>> GetByParamsAsync(IQueryParams queryParams);
}
