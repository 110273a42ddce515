/*
 * Declares one generic query in which the type argument, restricted to QueryModelBase types, sets
 * the row type of the results.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.Query;

namespace Mimerex.RestApi.Repositories.Query.Interfaces;

public interface IQueryDataRepository
{
    Task<IEnumerable<QueryResult<T>>> GetQuery<T>(IQueryParams prms, CancellationToken cancellationToken) where T : QueryModelBase;
}
