/*
 * Declares queries over sets of asset objects: lookups by class, code or property kind,
 * suggestions for organizations, scan profiles and a user's assets, and checks on whether objects
 * are discarded, in the recycle bin, or would change responsible person for a destination destId.
 * GetComputersOrComputerSets and IsSomeObjectInDiscardedAssetsOrRecycleBin exist in both
 * synchronous and async forms; only in those two async forms is the CancellationToken required.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IObjectsRepository
{

    IEnumerable<int> GetObjectIdsByClassIds(IEnumerable<int> classIds);
    Task<IEnumerable<ObjectSuggestViewModel>> GetObjectsByNameAsync(string? suggest, CancellationToken cancellationToken = default);
    /// <summary>
    /// The rights and modify flags and personId are passed along with the sample text.
    /// </summary>
    IEnumerable<object> SuggestOrganizations(string sample, bool rights, bool modify, int personId);
    IEnumerable<DetectProfile> SuggestScanProfiles(string sample);
    IEnumerable<int> GetComputersOrComputerSets(IEnumerable<int> objectIds);
    Task<IEnumerable<tblNode>> GetObjectsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default);

    DetectProfile GetDefaultScanProfile();
    /// <summary>
    /// GetRecycleBinNodeIdAsync takes no CancellationToken, unlike the other async members.
    /// </summary>
    Task<int> GetRecycleBinNodeIdAsync();
    IEnumerable<int> GetObjectsByCode(IEnumerable<int> objectIds, int code);

    bool IsSomeObjectInDiscardedAssetsOrRecycleBin(IEnumerable<int> objectIds);
    Task<IEnumerable<AssetTileModel>> SuggestMyAssetsAsync(int userNodeId, int localeId, CancellationToken cancellationToken = default);
    /// <summary>
    /// AnyContainsAnyProperty takes several kind codes and returns a bool; GetWithProperty takes
    /// one kind code and returns ids.
    /// </summary>
    bool AnyContainsAnyProperty(IEnumerable<int> objectIds, IEnumerable<tblKind.KindCode> kindCodes);
    IEnumerable<int> GetWithProperty(IEnumerable<int> objectIds, tblKind.KindCode kindCode);
    bool AnyObjectWouldChangeResponsiblePerson(IEnumerable<int> objectIds, int destId);

    Task<IEnumerable<AssetTileModel>> GetAssetsByIdsAsync(IEnumerable<int> ids, int localeId, CancellationToken cancellationToken = default);

    Task<IEnumerable<int>> GetComputersOrComputerSetsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken);

    Task<bool> IsSomeObjectInDiscardedAssetsOrRecycleBinAsync(IEnumerable<int> objectIds,
        CancellationToken cancellationToken);
}
