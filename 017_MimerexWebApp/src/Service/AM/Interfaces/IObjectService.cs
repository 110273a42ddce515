/*
 * Serves the object tree and object details. Tree queries take the person id plus flags for admin
 * status, object rights and AM roles. Lookups by id come in sync and async forms, and one also
 * takes a locale id. Counts of attachments, children, relations, software and tickets are each
 * asynchronous. Several bool checks tie an object to a person or parent.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Objects;
using static Mimerex.WebApp.Models.tblNode;
using static Mimerex.WebApp.Models.ObjectDetailsModel;
using Mimerex.WebApp.ViewModels.AM.Object;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.AM.Property;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IObjectService
    {
        /// <summary>
        /// Only the first nine parameters are required. rootIds and treeRootName default to null.
        /// showDiscardedAssets defaults to true, and showTemplates, showAllObjects,
        /// includeTemplatesRoot and checkWritePermission default to false.
        /// </summary>
        IEnumerable<ObjectsTreeModel> GetObjectSubtree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, string searchText, bool searchInNames, bool searchInProperties, IEnumerable<int> selectedObjectIds, bool showHidden, IEnumerable<int> rootIds = null, string treeRootName = null, bool showDiscardedAssets = true, bool showTemplates = false, bool showAllObjects = false, bool includeTemplatesRoot = false, bool checkWritePermission = false);

        /// <summary>
        /// Repeats the rights flags of GetObjectSubtree for a single object id, and here
        /// checkWritePermission has no default.
        /// </summary>
        IEnumerable<ObjectsTreeModel> ExpandTree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, int objectId, bool checkWritePermission);

        /// <summary>
        /// An overload at GetByIdOrNotExists(int, int) also takes a locale id, and
        /// GetByIdOrNotExistsCachedAsync is the asynchronous form.
        /// </summary>
        Node GetByIdOrNotExists(int objectId);

        IEnumerable<Node> GetByIds(IEnumerable<int> objectIds);

        /// <summary>
        /// removeLast defaults to true, and the cancellation token is optional.
        /// </summary>
        Task<List<ObjectNavigation>> GetBreadCrumbNavigationAsync(int objectId, int personId, bool removeLast = true, CancellationToken cancellationToken = default);

        ObjectInfo GetObjectDetailInfo(int objectId);

        /// <summary>
        /// rootClass is a List rather than an IEnumerable.
        /// </summary>
        IEnumerable<ObjectsTreeModel> GetTreeRootByClassIds(int personId, List<int> rootClass, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole);

        string GetNodeName(int nodeId);

        string GetAmOrganizationName(int nodeId);

        DateTime? GetLastMovedDateTime(int nodeId);

        /// <summary>
        /// objectId is nullable, and showHealth defaults to false.
        /// </summary>
        SuggestNodeModel GetObjectSuggestModel(int? objectId, bool showHealth = false);

        string GetObjectTreeTooltip(int objectId, int personId, int localeId, bool isAdmin);

        bool IsDiscardedOrHidden(int objectId);

        int GetFirstOverLicComputerNodeId();

        bool IsChildOfParent(int childId, int parentId);

        int GetObjectIdByCode(API.AM.Model.ObjectClass.Code code);

        ObjectInfo GetObjectDetailInfoForDelete(int objectId);

        /// <summary>
        /// parentId is nullable, and the token has no default.
        /// </summary>
        Task<IEnumerable<ObjectPropertyValueModel>> GetObjectPropertiesWithValuesAsync(int templateId, int? parentId, CancellationToken cancellationToken);

        /// <summary>
        /// targetId is nullable, so a caller may pass no target.
        /// </summary>
        Task<int> GetNewObjectParentIdAsync(int? targetId, CancellationToken cancellationToken);

        int GetPersonResponsibleForAssetId(int nodeId);

        bool HasRightToAddToAssetCheck(int objectId);

        bool ShowConfirmAssetCheck(int objectId);

        bool ObjectNeedsConfirmationByUser(int objectId, int personId);

        /// <summary>
        /// The object ids arrive as one string, and an int sequence comes back.
        /// </summary>
        IEnumerable<int> GetUniqueClasses(string objectIds);

        /// <summary>
        /// This count and the four after it share one shape, an id and a required token returning
        /// Task&lt;int&gt;.
        /// </summary>
        Task<int> GetAttachmentsCountAsync(int id, CancellationToken cancellationToken);

        Task<int> GetChildrenCountAsync(int id, CancellationToken cancellationToken);

        Task<int> GetRelationsCountAsync(int id, CancellationToken cancellationToken);

        Task<int> GetSoftwareCountAsync(int id, CancellationToken cancellationToken);

        Task<int> GetTicketsCountAsync(int id, CancellationToken cancellationToken);

        bool IsPersonalMonitor(int nodeId);

        /// <summary>
        /// Asynchronous form of GetByIdOrNotExists, with a required token.
        /// </summary>
        Task<Node> GetByIdOrNotExistsCachedAsync(int objectId, CancellationToken cancellationToken);

        /// <summary>
        /// Asynchronous counterpart of IsDiscardedOrHidden.
        /// </summary>
        Task<bool> IsDiscardedOrHiddenAsync(int objectId, CancellationToken cancellationToken);

        /// <summary>
        /// Overload of GetByIdOrNotExists(int) that also takes a locale id.
        /// </summary>
        Node GetByIdOrNotExists(int objectId, int localeId);

        /// <summary>
        /// Gets a computer node ID for selected object
        /// </summary>
        Task<int> GetComputerIdAsync(int objectId, CancellationToken cancellationToken);
    }
}
