/*
 * Declares object lookups, an existence check, a user node lookup by name, and creation of a new
 * object from a template under a parent object.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Repositories.AM.Interfaces;

public interface IObjectRepository
{
    /// <summary>
    /// Takes two rights flags and a list of similar object ids alongside the query parameters, and
    /// passes no cancellation token.
    /// </summary>
    Task<IEnumerable<QueryResult<RestApi.Models.AM.Object>>> GetByParamsAsync(IQueryParams prms, bool checkObjRights, bool checkPropRights, IEnumerable<int> similarObjectIds);
    Task<IEnumerable<QueryResult<MyAsset>>> GetMyAssetByParamsAsync(IQueryParams prms, IEnumerable<int> similarAssetIds);
    /// <summary>
    /// The result is nullable, so callers must handle a missing node.
    /// </summary>
    Task<tblNode?> GetUserByNameAsync(string name);
    Task<bool> ObjectExists(int objectId);
    /// <summary>
    /// computerSetId is optional and defaults to null; it comes after the cancellation token.
    /// </summary>
    Task<int> CreateByTemplateAsync(int parentObjectId, string name, int classId, CancellationToken cancellationToken, int? computerSetId = default);
}
