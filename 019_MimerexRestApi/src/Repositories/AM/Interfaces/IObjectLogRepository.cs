/*
 * Declares one asynchronous lookup of object log records, driven by query parameters and returned
 * as query results.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Repositories.AM.Interfaces;

public interface IObjectLogRepository
{
    Task<IEnumerable<QueryResult<ObjectLogRecord>>> GetByParamsAsync(IQueryParams queryParams);
}
