/*
 * Declares the contract for reading and changing asset-management objects: loading and expanding
 * the object tree, lookups by id, code or name, property values, attachments, templates, rights
 * checks and per-object counts. Tree and count members take the person id and rights flags
 * (isAMAdmin, usingObjectsRights, haveAnyAmRole), so their results depend on who asks. GetById and
 * IsDiscardedOrHidden also have Task-returning forms that take a CancellationToken.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.ObjectDetailsModel;
using Mimerex.WebApp.Models.Objects;
using static Mimerex.WebApp.Models.tblNode;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IObjectRepository
{
    /// <summary>
    /// Every parameter after withoutHidden is optional; when omitted, rootIds and treeRootName are
    /// null, discarded assets are shown, templates and all objects are not, and write permission is
    /// not checked.
    /// </summary>
    IEnumerable<ObjectsTreeModel> GetObjectSubtree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, string searchText, bool searchInNames, bool searchInProperties, IEnumerable<int> selectedObjectIds, bool withoutHidden, IEnumerable<int>? rootIds = null, string? treeRootName = null, bool showDiscardedAssets = true, bool showTemplates = false, bool showAllObjects = false, bool includeTemplatesRoot = false, bool checkWritePermission = false);
    /// <summary>
    /// Expands one node, objectId, using the same person and rights flags as GetObjectSubtree plus
    /// isAssetManager; here checkWritePermission has no default and must be passed.
    /// </summary>
    IEnumerable<ObjectsTreeModel> ExpandTree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, int objectId, bool isAssetManager, bool checkWritePermission);
    IEnumerable<ObjectNavigation> GetBreadCrumbObjects(int objectId);
    /// <summary>
    /// Synchronous counterpart of GetByIdAsync; both take a localeId, while GetByIds takes none.
    /// </summary>
    Node GetById(int objectId, int localeId);
    IEnumerable<Node> GetByIds(IEnumerable<int> objectIds);

    /// <summary>
    /// parentId may be null, and the values are resolved for the given person, locale and admin
    /// flag.
    /// </summary>
    Task<IEnumerable<ObjectPropertyValueModel>> GetObjectPropertiesWithValuesAsync(int templateId, int? parentId, int personId, int localeId, bool isAmAdmin, CancellationToken cancellationToken);

    ObjectInfo GetObjectDetailInfo(int objectId);

    IEnumerable<ObjectsTreeModel> GetTreeRootByClass(int personId, List<int> rootClass, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole);

    string GetNodeName(int? nodeId);

    string GetAmOrganizationName(int nodeId);
    DateTime? GetLastMovedDateTime(int nodeId);

    SuggestNodeModel GetObjectSuggestModel(int objectId, bool showHealth);

    /// <summary>
    /// Metoda vytahne tooltip informace o objektu, ktere se zobrazuji pri vyberu objektu v asset managementu
    /// </summary>
    IEnumerable<string> GetObjectTreeTooltipData(int objectId, int personId, int localeId, bool isAdmin);

    void LinkAttachments(int objectId, IEnumerable<int> attachmentIds);
    IEnumerable<tDocument> GetAttachmentInfo(IEnumerable<int> attachmentIds);
    bool IsDiscardedOrHidden(int objectId);
    void Delete(int id);

    Task<IEnumerable<SuggestNodeModel>> SuggestObjectClasses(string? suggest, int? typeId, CancellationToken cancellationToken);

    Task<dynamic > SuggestSpecificObjectClassValue(int classId, CancellationToken cancellationToken);
    int GetFirstOverLicComputerNodeId(int maxLicenseComputerCount);

    void SetTemplate(int newObjectId);

    IEnumerable<dynamic> IsPersonResponsibleForAsset(int nodeId);

    bool IsChildOfParent(int childId, int parentId);
    IEnumerable<ComputerInfo> GetComputerInfos(IEnumerable<string> computerNames);
    int GetObjectIdByCode(int code);

    /// <summary>
    /// The parent chosen for a new object depends on personId and isAmAdmin.
    /// </summary>
    Task<int> GetNewObjectParentIdAsync(int personId, bool isAmAdmin, CancellationToken cancellationToken);

    int GetPersonResponsibleForAssetId(int nodeId);

    bool HasRightToAddToAssetCheck(int objectId, bool add);

    bool ObjectNeedsConfirmationByUser(int objectId, int nodeId);
    IEnumerable<int> GetObjectIdsOfTemplate(int? classId);

    /// <summary>
    /// Unlike the other id-list members, this takes the object ids as one string rather than an
    /// IEnumerable&lt;int&gt;.
    /// </summary>
    IEnumerable<int> GetUniqueClasses(string objectIds);
    /// <summary>
    /// Each Get...CountAsync member returns one count for the object id and makes the
    /// CancellationToken optional; GetRelationsCountAsync and GetSoftwareCountAsync take no
    /// personId, while the children and software-overview counts also take rights flags.
    /// </summary>
    Task<int> GetAttachmentsCountAsync(int id, int personId, CancellationToken cancellationToken = default);
    Task<int> GetChildrenCountAsync(int id, int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, CancellationToken cancellationToken = default);
    Task<int> GetRelationsCountAsync(int id, CancellationToken cancellationToken = default);
    Task<int> GetSoftwareCountAsync(int id, bool showUnrecognizedRegs, CancellationToken cancellationToken = default);
    Task<int> GetSoftwareOverviewCountAsync(int id, int personId, bool isAMAdmin, bool usingObjectsRights, bool showUnrecognizedRegs, bool swProfileUsed, CancellationToken cancellationToken = default);
    Task<int> GetTicketsCountAsync(int id, int personId, CancellationToken cancellationToken = default);
    bool IsPersonalMonitor(int nodeId);
    Task<Node> GetByIdAsync(int objectId, int localeId, CancellationToken cancellationToken);
    /// <summary>
    /// Task-returning form of IsDiscardedOrHidden.
    /// </summary>
    Task<bool> IsDiscardedOrHiddenAsync(int objectId, CancellationToken cancellationToken);

    Task<int> GetComputerIdAsync(int objectId, CancellationToken cancellationToken);
}
