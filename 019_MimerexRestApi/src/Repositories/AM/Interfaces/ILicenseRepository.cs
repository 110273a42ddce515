/*
 * Queries licenses by query parameters, returning query results; the isAMAdmin flag is passed
 * through to the query.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.AM.Interfaces
{
    public interface ILicenseRepository
    {
        Task<IEnumerable<QueryResult<License>>> GetByQueryParamsAsync(IQueryParams prms, bool isAMAdmin, CancellationToken cancellationToken);
    }
}
