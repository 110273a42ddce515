/*
 * Declares a cancellable group query in which memberId is nullable.
 */
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Repositories.Common.Interfaces;

public interface IGroupRepository
{
    Task<IEnumerable<QueryResult<Group>>> GetByParamsAsync(IQueryParams queryParams, int? memberId, CancellationToken cancellationToken);
}
