/*
 * Generic query entry point for any QueryModelBase subtype, the same types whose column mapping
 * DapperConfig registers at startup.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.Query;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.Query
{
    public interface IQueryDataRepository
    {
        Task<IEnumerable<QueryResult<T>>> GetQuery<T>(IQueryParams prms, CancellationToken cancellationToken) where T: QueryModelBase;
    }
}
