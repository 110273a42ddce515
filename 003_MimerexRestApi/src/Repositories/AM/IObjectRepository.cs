/*
 * Queries objects with a checkRights flag the caller must always pass, plus an async tblNode
 * lookup by name.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.AM
{
    public interface IObjectRepository
    {
        Task<IEnumerable<QueryResult<Object>>> GetByParamsAsync(IQueryParams prms, bool checkRights);
        Task<tblNode> GetUserByNameAsync(string name);
    }
}
