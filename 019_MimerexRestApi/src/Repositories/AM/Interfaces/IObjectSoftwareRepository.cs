/*
 * Declares a read of installed software for one object, filtered by query parameters.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Repositories.AM.Interfaces;

public interface IObjectSoftwareRepository
{
    Task<IEnumerable<QueryResult<InstalledSoftware>>> GetByParamsAsync(int objectId, IQueryParams prms);
}
