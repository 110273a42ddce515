/*
 * Declares a cancellable query that returns object risk management rows as query results.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.Query;

namespace Mimerex.RestApi.Repositories.Query.Interfaces;

public interface IObjectRiskManagementRepository
{
    Task<IEnumerable<QueryResult<ObjectRiskManagement>>> GetQuery(IQueryParams prms, CancellationToken cancellationToken);
}
