/*
 * Finds and clears person-responsibility assignments on objects, based on what the repository
 * reports as independent objects for the given ids. Both methods treat a null input as empty,
 * return early when there are no ids, and pass the ids as one comma-joined string. The query
 * returns ids flagged IsResponsible or HasPersonResponsible. The clearing method gathers the
 * directly assigned objects plus the ids the repository returns for the IsResponsible ones,
 * removes duplicates, and bulk-sets the PersonResponsibleForAsset property to null for all of
 * them.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;

namespace Mimerex.API.AM.Service;

internal class ObjectResponsibilityGuardService : ServiceBase, IObjectResponsibilityGuardService
{
    private readonly IObjectRepository objectRepository;
    private readonly IObjectPropertyService objectPropertyService;

    public ObjectResponsibilityGuardService(
        IObjectRepository objectRepository,
        IObjectPropertyService objectPropertyService)
    {
        this.objectRepository = objectRepository;
        this.objectPropertyService = objectPropertyService;
    }

    public IEnumerable<int> GetObjectsWithResponsibilityIssues(IEnumerable<int> objectIds)
    {
        var objectIdList = objectIds?.ToList() ?? new List<int>();

        Log.Trace("{ObjectIdsCount}", objectIdList.Count);

        if (objectIdList.Count == 0)
        {
            return Enumerable.Empty<int>();
        }

        // The ids go over as text, so [4, 8, 15] becomes "4,8,15".
        var independentObjects = objectRepository.GetIndependentObjects(string.Join(",", objectIdList));

        return independentObjects
            .Where(o => o.IsResponsible || o.HasPersonResponsible)
            .Select(o => o.ObjectId)
            .ToList();
    }

    public void ClearResponsibilityAssignments(IEnumerable<int> objectIds, int personId)
    {
        var objectIdList = objectIds?.ToList() ?? new List<int>();

        Log.Trace("{PersonId} {ObjectIdsCount}", personId, objectIdList.Count);

        if (objectIdList.Count == 0)
        {
            return;
        }

        var independentObjects = objectRepository.GetIndependentObjects(string.Join(",", objectIdList)).ToList();

        // The property to clear is resolved through its kind code to the numeric kind id that the
        // bulk update expects.
        int kindIdForSetting = objectPropertyService.GetDefinition(tblKind.KindCode.PersonResponsibleForAsset).intKindId;

        var withDirectResponsibility = independentObjects
            .Where(o => o.HasPersonResponsible)
            .Select(o => o.ObjectId);
        var withIndirectResponsibility = independentObjects
            .Where(o => o.IsResponsible)
            .Select(o => o.ObjectId)
            .ToList();
        // The repository call is skipped when no object is flagged IsResponsible.
        var indirectResponsibleIds = withIndirectResponsibility.Count != 0
            ? objectRepository.GetObjectIdsWithDirectPersonResponsibleForAsset(withIndirectResponsibility)
            : Enumerable.Empty<int>();

        // Distinct makes sure each object is updated once. For example, direct {4,8} and returned
        // {8,20} give [4,8,20].
        var objIdsToRemoveValueFrom = withDirectResponsibility
            .Concat(indirectResponsibleIds)
            .Distinct()
            .ToList();

        if (objIdsToRemoveValueFrom.Count != 0)
        {
            // The value is passed as null for the resolved kind, and nothing is updated when the
            // list is empty.
            objectPropertyService.BulkUpdateProperty(personId, objIdsToRemoveValueFrom, kindIdForSetting, null, true, true);
        }
    }
}
