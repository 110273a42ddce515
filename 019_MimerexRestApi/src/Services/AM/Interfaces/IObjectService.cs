/*
 * Declares object reads, moving an object or sending it to trash, object creation, a node-rights
 * flag, personal asset queries and installed software per object.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Microsoft.AspNetCore.OData.Deltas;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface IObjectService
{
	Task<IEnumerable<QueryResult<RestApi.Models.AM.Object>>> GetByParamsAsync(IQueryParams prms);

	Task<RestApi.Models.AM.Object> GetById(IQueryParams queryParams);

	/// <summary>
	/// Takes an OData Delta that carries only the changed fields of the object.
	/// </summary>
	void Move(int objectId, Delta<RestApi.Models.AM.Object> change);

	void MoveToTrash(int objectId);

	Task<RestApi.Models.AM.Object> CreateObject(CreateObject createObject);

	bool AreNodeRightsEnabled();

	/// <summary>
	/// The cancellation token is optional here, unlike the repository method, which takes none.
	/// </summary>
	Task<IEnumerable<QueryResult<MyAsset>>> GetMyAssetByParamsAsync(IQueryParams prms, CancellationToken cancellationToken = default);

	Task<IEnumerable<QueryResult<InstalledSoftware>>> GetInstalledSoftwareByObjectIdAsync(int objectId, IQueryParams prms);
}
