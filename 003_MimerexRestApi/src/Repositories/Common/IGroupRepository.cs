/*
 * Queries groups with an optional memberId filter argument and a cancellation token, returning
 * QueryResult-wrapped groups.
 */
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.Common
{
    public interface IGroupRepository
    {
        Task<IEnumerable<QueryResult<Group>>> GetByParamsAsync(IQueryParams queryParams, int? memberId, CancellationToken cancellationToken);
    }
}
