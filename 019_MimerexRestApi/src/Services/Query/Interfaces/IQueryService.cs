/*
 * Declares a generic query restricted to QueryModelBase types and a separate object risk
 * management query, both cancellable.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.Query;

namespace Mimerex.RestApi.Services.Query.Interfaces;

public interface IQueryService
{    
    Task<IEnumerable<QueryResult<T>>> GetQueryAsync<T>(IQueryParams prms, CancellationToken cancellationToken) where T : QueryModelBase;
    Task<IEnumerable<QueryResult<ObjectRiskManagement>>> GetObjectRiskManagementQueryAsync(IQueryParams prms, CancellationToken cancellationToken);
}
