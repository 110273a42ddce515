/*
 * Declares the main data-access contract for tblNode objects. It covers lookups by id, class,
 * kind, property or imported key values, and tree queries over parents, children and node paths.
 * It also covers creating, copying, moving and deleting objects, writing history, responsibility
 * and recycle-bin checks, and aggregate counts. Many operations pair a synchronous method with a
 * Task-returning Async twin, and a change to one usually needs the same change to the other.
 * Several bulk members take object ids as one string instead of a collection, so callers must
 * build that string in the form the implementation expects.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.Common.Model.Database;
using System.Data;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectRepository
{
    /// <summary>
    /// Takes a nullable id, so a caller can pass an unset id straight through.
    /// </summary>
    bool Exists(int? objectId);
    tblNode GetById(int objectId);
    Task<IEnumerable<int>> GetObjectsWithDetectionProfileAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default);
    Task<tblNode> GetByIdAsync(int objectId, CancellationToken cancellationToken = default);
    int GetTopObjectId(int objectId);
    tblNode GetSpecialObjectByClassId(ObjectClass.Code objectClassCode);
    Task<tblNode> GetSpecialObjectByClassIdAsync(ObjectClass.Code objectClassCode, CancellationToken cancellationToken = default);
    /// <summary>
    /// The flag defaults to false here and in the Async twin, so both forms behave alike when it is
    /// omitted.
    /// </summary>
    IEnumerable<int> GetFirstLevelChildIds(int parentObjectId, bool existOnlyNotDiscarded = false);
    Task<IEnumerable<int>> GetFirstLevelChildIdsAsync(int parentObjectId, bool existOnlyNotDiscarded = false, CancellationToken cancellationToken = default);
    IEnumerable<int> GetComputerSetIds(int parentObjectId);
    IEnumerable<tblNode> GetByKind(tblClass.ClassCode kindId, bool includeHidden = false);
    /// <summary>
    /// Works on one DataRow together with ImportCsvSettingsInternal from the CSV import model.
    /// Values are looked up through two string-keyed dictionaries, one mapping to int and one to
    /// tblKind. The bool flags check and searchScrapped are positional, so argument order matters
    /// at call sites.
    /// </summary>
    IEnumerable<tblNode> GetByKeyValues(DataRow row, Dictionary<string, int> keyFieldsDict,
        Dictionary<string, tblKind> propertyDict, string className, bool check, bool searchScrapped,
        ImportCsvSettingsInternal settings);
    IEnumerable<tblNode> GetByPropertyValue(string propertyColumnName, string value);
    tblNode GetImportedObjectsFolder(ObjectClass.ImportedObjectsFolderType folderType);
    void UpdateIconOnImportedObjectsFolder(int objectId, int iconId);
    int GetComputerTemplateSetId(int computerClassId);
    /// <summary>
    /// Only classId and displayName are required. The other arguments default to null or false;
    /// computerSetId and createdUtc use default, which for these nullable types is also null.
    /// </summary>
    int CreateFromTemplate(int classId, string displayName, int? parentObjectId = null,
        int? creatorPersonId = null, bool skipGenerateFromSequence = false, int? computerSetId = default, DateTime? createdUtc = default);
    void AddHistory(ObjectHistoryModel hist);
    Task AddHistoryAsync(ObjectHistoryModel hist, CancellationToken cancellationToken);
    /// <summary>
    /// Shares its first five optional parameters with CopyAsync, but only this form has isSample,
    /// so a sample copy cannot be requested through the Async form.
    /// </summary>
    int Copy(int objectId, int? newParentObjectId, bool template = false, bool isDiscarded = false, DateTime? created = default, bool isSample = false);
    Task<int> CopyAsync(int objectId, int? newParentObjectId, bool template = false, bool isDiscarded = false, DateTime? created = default, CancellationToken cancellationToken = default);
    void CopyParents(int? parentObjectId, int targetObjectId);
    Task CopyParentsAsync(int? parentObjectId, int targetObjectId, CancellationToken cancellationToken = default);
    void AddParentToSelf(int objectId);
    Task AddParentToSelfAsync(int objectId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Ids arrive as one string, not a collection, and childOnly defaults to false.
    /// </summary>
    void Delete(string objectIds, bool childOnly = false);
    /// <summary>
    /// Each of the three recycle-bin checks takes only the bin id and returns a bool.
    /// </summary>
    bool RecycleBinCheckResponsibility(int recycleBinId);
    bool RecycleBinCheckObjectsWithPersonResponsible(int recycleBinId);
    bool RecycleBinCheckLicenses(int recycleBinId);
    IEnumerable<int> GetObjectIdsWithDirectPersonResponsibleForAsset(IEnumerable<int> userObjectIds);
    IEnumerable<int> GetAllChildrenComputers(string objectIds);
    /// <summary>
    /// The acting person and date are passed in explicitly rather than taken from any context.
    /// </summary>
    void UninstallSWFromAllChildrenComputers(string objectIds, int personId, DateTime date);
    void CancelDetectionRequests(string objectIds, DateTime date);
    void RemoveDetectionActions(string objectIds);
    bool IsChildOfParent(int childId, int parentId);
    Task<bool> IsChildOfParentAsync(int childId, int parentId, CancellationToken cancellationToken = default);
    bool IsChildOfAnyParent(int childId, IEnumerable<int> possibleParents);
    int GetUserNodeIdByPersonId(int personId);
    Task<int> GetUserNodeIdByPersonIdAsync(int personId, CancellationToken cancellationToken = default);
    tblNode GetUserObjectByPersonId(int personId);
    void SetAdGuid(int objectId, string guid);
    bool IsDescendantOf(int objectId, int objectClassId);
    IEnumerable<int> FilterDescendantsOf(IEnumerable<int> objectIds, int parentClassId);
    bool IsInTemplatesSamplesOrPropCategories(int objectId);
    Task<IEnumerable<int>> IsInTemplatesSamplesOrPropCategoriesAsync(IEnumerable<int> objectsId, CancellationToken cancellationToken = default);
    /// <summary>
    /// This check takes an IEnumerable&lt;int&gt;, while the next check and MoveBulk take a string,
    /// so callers need both forms of the same id set.
    /// </summary>
    bool LooseResponsibilityWhenMoving(IEnumerable<int> objectIds, int destinationId);
    string MovingPCWithOrgLicToAnotherOrgName(string objectIds, int destinationId);
    /// <summary>
    /// Here destinationId is nullable, unlike the two checks above, where it is a required int.
    /// </summary>
    ObjectsBulkMoveResult MoveBulk(string objectIds, int? destinationId, int personId, DateTime date);
    IEnumerable<ObjectRemoveModel> GetIndependentObjects(string objectIds);
    IEnumerable<int> GetIndependentObjectIds(string objectIds);
    void RefreshNodePath(int nodeId);
    Task RefreshNodePathAsync(int nodeId, CancellationToken cancellationToken = default);
    IEnumerable<int> GetNodePath(int nodeId);
    IEnumerable<tblNodeParent> GetParents(IEnumerable<int> nodeIds);
    bool IsComputer(int objectId);
    /// <summary>
    /// Here template defaults to true, while in Copy and CopyAsync it defaults to false.
    /// </summary>
    int GetObjectTypeOccurence(int id, int classId, IEnumerable<int> excludeObjectIds, bool template = true);
    void RemoveObjectType(int id);
    IEnumerable<TicketRelatedObject> GetTicketRelatedObjects(int ticketId);
    int ClosestParentOfType(int objectId, int parentObjectTypeId);
    void UpdateIconByType(int typeId, int? iconId);
    bool UserIsResponsibleOrEntrusted(int personId, int objectId);
    /// <summary>
    /// Requires a List&lt;int&gt; rather than an IEnumerable&lt;int&gt;, in both this form and the
    /// Async form.
    /// </summary>
    void SetAsDiscardedAndRemovedByParent(List<int> nodeIds, int parentNodeId);
    Task SetAsDiscardedAndRemovedByParentAsync(List<int> nodeIds, int parentNodeId, CancellationToken cancellationToken = default);
    void Update(tblNode node);
    void UpdateUniquedId(int objectId, string uniquedId);
    void UpdateNodeCachedCols(string nodeIds);
    IEnumerable<SequenceKindModel> GetGeneratedProperties(int nodeId);
    /// <summary>
    /// Returns the same ObjectToMoveModel type that MoveObjects accepts, so the result can be
    /// passed straight on.
    /// </summary>
    Task<IEnumerable<ObjectToMoveModel>> GetNodesToMoveAsync(MoveInfoModel moveInfoModel, CancellationToken cancellationToken);
    /// <summary>
    /// Returns void and is synchronous, yet still takes a CancellationToken.
    /// </summary>
    void MoveObjects(IEnumerable<ObjectToMoveModel> objects, CancellationToken cancellationToken);
    List<int> GetOrganizationalStructureClassIdPattern();
    /// <summary>
    /// Create and Get take the same three arguments and both return a KeyValuePair&lt;int,
    /// string&gt;.
    /// </summary>
    KeyValuePair<int, string> CreateOrganizationalStructureEntity(tblClass.ClassCode classCode, string entityName, int parentNodeId);
    KeyValuePair<int, string> GetOrganizationalStructureEntity(tblClass.ClassCode classCode, string entityName, int parentNodeId);
    void LogDiaryWarning(int objectId, int personId, string txtText);
    AssetAssignmentSettingModel GetAssetAssignmentSettings();
    IEnumerable<ResponsibleUserModel> GetResponsibleUsers(IEnumerable<int> nodeIds);
    bool IsInWarehouse(int nodeId);
    IEnumerable<int> GetNonUserChildObjectsIds(IEnumerable<int> nodeIds);
    void AddReturnedAsset(int nodeId, int fromPersonId, int authorPersonId);
    /// <summary>
    /// The count queries from here on require a CancellationToken, while the lookup Async methods
    /// above let it default.
    /// </summary>
    Task<int> GetCountAsync(CancellationToken cancellationToken);
    Task<int> GetComputerCountAsync(CancellationToken cancellationToken);
    Task<int> GetCountInWarehouseAsync(CancellationToken cancellationToken);
    Task<int> GetUserCountWithEntrustedAssetAsync(CancellationToken cancellationToken);
    Task<int> GetObjectsCountTypeWarehouseAsync(CancellationToken cancellationToken);
    Task<DocumentTypes> GetObjectsCountLinkedToDocumentsByTypeAsync(CancellationToken cancellationToken);
    Task<int> GetAuditedCountAsync(CancellationToken cancellationToken);
    Task<int> GetAssignedSwProfileCountAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Returns a Task even though its name lacks the Async suffix, so it must be awaited like its
    /// neighbours.
    /// </summary>
    Task<IEnumerable<int>> GetObjectTypesWithPersonResponsibleForAsset(CancellationToken cancellationToken);
    Task<int> GetReplacedObjectsNumberAsync(CancellationToken cancellationToken);
    ObjectNameTypeModel GetObjectNameType(int nodeId, int localeId);
    IEnumerable<int> GetUserResponsibleOrEntrustedObjectIds(int userNodeId);
    Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int> objectIds, CancellationToken cancellationToken = default);
    IEnumerable<int> GetPersonalMonitors(string objectIds);
    /// <summary>
    /// Takes the previous and new model ids plus a top count; the CancellationToken is optional.
    /// </summary>
    Task<IEnumerable<ObjectEmbedding>> GetEmbeddingsToReindexAsync(int prevModelId, int newModelId, int top, CancellationToken cancellationToken = default);
    Task<int> GetSplashtopUnattendedConnectionCountAsync(CancellationToken cancellationToken);
    Task<int> GetSplashtopAttendedConnectionRequestCountAsync(CancellationToken cancellationToken);
    Task<int> GetTeamViewerUnattendedConnectionCountAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Returns a sequence of ids, so a call can yield several matches or none.
    /// </summary>
    Task<IEnumerable<int>> GetUserByEmailOrUserNameAsync(string email, string userName, CancellationToken cancellationToken);
    IEnumerable<int> GetRecycleBinObjectIds(int recycleBinId);
}
