/*
 * Sits between the web layer and IObjectRepository for asset-management objects (nodes). Most
 * methods check the id, collect the current person's id, locale, admin flag and rights from
 * PersonPrincipal or currentPersonService, and hand them to the repository. Results are then
 * adjusted before they are returned: tree rows get a relation-alert flag, single nodes are cached
 * for NodeCacheSecs seconds, breadcrumbs are reversed and checked for read rights, tooltips are
 * cut short, and delete warnings are built as HTML. Most count methods return 0 for a non-positive
 * id without touching the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Mimerex.ActivationKey.Modules;
using Mimerex.API.AM;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using static Mimerex.WebApp.Models.tblNode;
using Mimerex.API;
using Person = Mimerex.WebApp.Infrastructure.Person;
using ObjectProperty = Mimerex.API.AM.ObjectProperty;

namespace Mimerex.WebApp.Service.AM
{
    /// <summary>
    /// Holds no per-request state of its own beyond the two dependency fields, so identity always
    /// comes from the ambient principal or the person service at call time.
    /// </summary>
    public class ObjectService : IObjectService
    {
        /// <summary>
        /// Every data access in the class goes through this field; it is created with new rather
        /// than resolved, and being public it can be reassigned before use.
        /// </summary>
        public IObjectRepository objectRepository = new ObjectRepository();
        /// <summary>
        /// Resolved from the container once, when the service is constructed; it supplies the
        /// locale for the node caches and the read-right checks in the breadcrumb builder.
        /// </summary>
        public ICurrentPersonService currentPersonService = DIContainerAccessor.Get<ICurrentPersonService>();

        /// <summary>
        /// Lifetime in seconds shared by both node caches and the first-over-license cache.
        /// </summary>
        private const int NodeCacheSecs = 5;

        /// <summary>
        /// Check if the current user has View rights for RelationManagement module
        /// Needed to display HideRequiredRelationField alert in AM Tree
        /// </summary>
        /// <returns></returns>
        private static bool HasRelationViewRights()
        {
            // The single & evaluates both operands every time; the result is true only when the
            // person holds one of the three global roles and the relation module is activated.
            return PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, PersonRights.GlobalRoles.RelationManagers | PersonRights.GlobalRoles.AssetManagers | PersonRights.GlobalRoles.AssetAdministrators, true)
                & Mimerex.API.Common.Activation.IsModuleActivated(ModuleInfo.ModuleId.m133_RelationManagement);
        }

        public IEnumerable<ObjectsTreeModel> GetObjectSubtree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, string searchText, bool searchInNames, bool searchInProperties, IEnumerable<int> selectedObjectIds, bool showHidden, IEnumerable<int> rootIds, string treeRootName, bool showDiscardedAssets = true, bool showTemplates = false, bool showAllObjects = false, bool includeTemplatesRoot = false, bool checkWritePermission = false)
        {
            var useTemplatesRights = false;
            // Template rights are looked up only when templates are shown under object rights; the
            // result is ORed into the haveAnyAmRole argument, so either one grants that access in
            // the repository query.
            if (showTemplates && usingObjectsRights) // for HW and SW Templates
            {
                useTemplatesRights = PersonPrincipal.CurrentPerson.UserCanModifyAnyTemplates();
            }

            var data = objectRepository.GetObjectSubtree(personId, isAMAdmin, usingObjectsRights, useTemplatesRights || haveAnyAmRole, searchText, searchInNames, searchInProperties, selectedObjectIds, showHidden, rootIds, treeRootName, showDiscardedAssets, showTemplates, showAllObjects, includeTemplatesRoot, checkWritePermission);
            bool relationViewRights = HasRelationViewRights();
            // Select sets the flag on each row in place, and ToList runs it once; without ToList
            // the lambda would run again on every enumeration by the caller.
            return data.Select(x => { x.hideRequiredRelationFieldAlert = !relationViewRights; return x; }).ToList();
        }

        public IEnumerable<ObjectsTreeModel> ExpandTree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, int objectId, bool checkWritePermission)
        {
            // Admins keep viewRole true and skip the role lookup; other users get the
            // RelationManagementView behavior result.
            var viewRole = true;
            if (!isAMAdmin)
            {
                viewRole = PersonRights.HaveGlobalRole(personId, RoleBehavior.BehaviorId.RelationManagementView, true);
            }

            var data = objectRepository.ExpandTree(personId, isAMAdmin, usingObjectsRights, haveAnyAmRole, objectId, viewRole, checkWritePermission);

            bool relationViewRights = HasRelationViewRights();
            return data.Select(x => { x.hideRequiredRelationFieldAlert = !relationViewRights; return x; }).ToList();
        }

        public Node GetByIdOrNotExists(int objectId)
        {
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException($"Parameter {nameof(objectId)} must be greater than 0");

            int localeId = currentPersonService.GetCurrentPerson().LocaleId();
            // The key includes the locale because node names are localized, e.g. object 42 for
            // locale 1033 gives "ObjectNode:42:1033".
            string cacheKey = $"ObjectNode:{objectId}:{localeId}";

            // On a miss the factory calls the locale overload below, and the node is kept for
            // NodeCacheSecs seconds with the distributed-cache flag set.
            return CacheHelper.GetOrCreateWithLock(cacheKey, () =>
            {
                return GetByIdOrNotExists(objectId, localeId);
            }, TimeSpan.FromSeconds(NodeCacheSecs), CacheUtil.SpecialCacheFlags.UseDistributedCache);
        }

        public Node GetByIdOrNotExists(int objectId, int localeId)
        {
            // Never returns null: a missing object yields the placeholder node, which is cached
            // like any other result.
            return objectRepository.GetById(objectId, localeId) ?? CreateNotExistsNode();
        }

        public async Task<Node> GetByIdOrNotExistsCachedAsync(int objectId, CancellationToken cancellationToken)
        {
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException($"Parameter {nameof(objectId)} must be greater than 0");

            int localeId = currentPersonService.GetCurrentPerson().LocaleId();

            var context = DIContainerAccessor.Get<IHttpContextAccessor>().HttpContext;
            // The "c" query value becomes part of the key, so each distinct value gets its own
            // entry; with no HTTP context it is null, and a missing parameter gives an empty
            // string, e.g. "ObjectNode:42:1033:".
            string changeId = context?.Request.Query["c"].ToString();

            string cacheKey = $"ObjectNode:{objectId}:{localeId}:{changeId}";

            return await CacheHelper.GetOrCreateWithLockAsync(
                cacheKey,
                ct => GetByIdOrNotExistsAsync(objectId, localeId, ct),
                TimeSpan.FromSeconds(NodeCacheSecs),
                CacheUtil.SpecialCacheFlags.UseDistributedCache,
                cancellationToken);
        }

        private async Task<Node> GetByIdOrNotExistsAsync(int objectId, int localeId, CancellationToken cancellationToken)
        {
            var node = await objectRepository.GetByIdAsync(objectId, localeId, cancellationToken);
            return node ?? CreateNotExistsNode();
        }

        private static Node CreateNotExistsNode()
        {
            // Only the name is set, so every other member keeps its default value, such as a zero
            // id.
            return new Node() { txtName = Localization.RecordDoesNotExist };
        }

        public IEnumerable<Node> GetByIds(IEnumerable<int> objectIds)
        {
            return objectRepository.GetByIds(objectIds);
        }

        public async Task<List<ObjectDetailsModel.ObjectNavigation>> GetBreadCrumbNavigationAsync(int objectId, int personId, bool removeLast = true, CancellationToken cancellationToken = default)
        {
            var navigation = new List<ObjectDetailsModel.ObjectNavigation>();
            // The first item returned is treated as the object itself; because each kept item is
            // inserted at index 0, the repository order is reversed and that first item would end
            // up as the last crumb.
            var data = objectRepository.GetBreadCrumbObjects(objectId);
            foreach (var item in data)
            {
                // With removeLast true the first item is skipped, so the object's own crumb is
                // left out; with false every item is kept.
                if (item != (data.First()) || !removeLast)
                {
                    // Read rights are checked one item at a time, awaiting each call, and the flag
                    // is stored on the crumb rather than dropping items the person cannot read.
                    bool hasRight = await currentPersonService.HaveNodeReadRightAsync(item.NodeId, cancellationToken);

                    navigation.Insert(0, new ObjectDetailsModel.ObjectNavigation(item.NodeId, item.NodeName, hasRight));
                }
            }
            return navigation;
        }

        public ObjectInfo GetObjectDetailInfo(int objectId)
        {
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException($"Parameter {nameof(objectId)} must be greater than 0");

            return objectRepository.GetObjectDetailInfo(objectId);
        }

        public ObjectInfo GetObjectDetailInfoForDelete(int objectId)
        {
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException($"Parameter {nameof(objectId)} must be greater than 0");

            var info = objectRepository.GetObjectDetailInfo(objectId);

            if (info.ClassId == 6 || info.ClassId == 5 || info.ClassId == 7) // Computer, User, Template
            {
                // The warning is composed only when at least one of these two modules is
                // activated; otherwise DeleteWarningMessage keeps whatever the repository set.
                if (ActivationHelper.IsSoftwareAssetManagementActivated || ActivationHelper.IsDiscoveryAgentActivated)
                {
                    var swMsg = ActivationHelper.IsSoftwareAssetManagementActivated ? "<div> - " + HttpUtility.HtmlEncode(Localization.AssignedLicensesReleased) + "</div>" : String.Empty;
                    var cyMsg = ActivationHelper.IsDiscoveryAgentActivated ? $"<div> - {HttpUtility.HtmlEncode(Localization.RegistryWillBeCleaned)}</div><div> - {HttpUtility.HtmlEncode(Localization.ScanRequestsWillBeCancelled)}</div>": String.Empty;
                    // Each localized string is HTML-encoded because the message itself carries div
                    // markup; e.g. with only software asset management active it reads
                    // "header:<div> - released text</div>".
                    info.DeleteWarningMessage = $"{HttpUtility.HtmlEncode(Localization.ForSelectedComputersUsers)}:{swMsg}{cyMsg}";
                }
            }

            return info;
        }

        public IEnumerable<ObjectsTreeModel> GetTreeRootByClassIds(int personId, List<int> rootClass, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole)
        {
            return objectRepository.GetTreeRootByClass(personId, rootClass, isAMAdmin, usingObjectsRights, haveAnyAmRole);
        }

        public string GetNodeName(int nodeId)
        {
            return objectRepository.GetNodeName(nodeId);
        }

        public string GetAmOrganizationName(int nodeId)
        {
            // Zero means no organization and maps to the localized Unassigned label without a
            // query.
            if (nodeId == 0)
            {
                return Localization.Unassigned;
            }

            return objectRepository.GetAmOrganizationName(nodeId);
        }

        public DateTime? GetLastMovedDateTime(int nodeId)
        {
            return objectRepository.GetLastMovedDateTime(nodeId);
        }

        public SuggestNodeModel GetObjectSuggestModel(int? objectId, bool showHealth = false)
        {
            // Both null and non-positive ids are rejected, so the cast below cannot fail.
            if (objectId == null || objectId <= 0) throw new ArgumentOutOfRangeException($"Parameter {nameof(objectId)} must be greater than 0");

            return objectRepository.GetObjectSuggestModel((int)objectId, showHealth);
        }

        public string GetObjectTreeTooltip(int objectId, int personId, int localeId, bool isAdmin)
        {
            const int MAX_ITEMS = 26; // Something in the middle of row has issues with height of the record

            var lines = objectRepository.GetObjectTreeTooltipData(objectId, personId, localeId, isAdmin);
            // Example: 30 lines gives the first 26 joined by newlines, then a newline and the
            // localized dots; 26 or fewer are returned whole.
            if (lines.Count() <= MAX_ITEMS)
            {
                return string.Join(Environment.NewLine, lines);
            }

            return string.Join(Environment.NewLine, lines.Take(MAX_ITEMS)) + Environment.NewLine + Localization.Dots;
        }

        public bool IsDiscardedOrHidden(int objectId)
        {
            if (objectId <= 0) throw new ArgumentOutOfRangeException($"Parameter {nameof(objectId)} must be greater than 0");

            return objectRepository.IsDiscardedOrHidden(objectId);
        }

        public async Task<bool> IsDiscardedOrHiddenAsync(int objectId, CancellationToken cancellationToken)
        {
            if (objectId <= 0) throw new ArgumentOutOfRangeException($"Parameter {nameof(objectId)} must be greater than 0");

            bool status = await objectRepository.IsDiscardedOrHiddenAsync(objectId, cancellationToken);
            return status;
        }

        public async Task<int> GetComputerIdAsync(int objectId, CancellationToken cancellationToken)
        {
            if (objectId <= 0) throw new ArgumentOutOfRangeException($"Parameter {nameof(objectId)} must be greater than 0");

            int result = await objectRepository.GetComputerIdAsync(objectId, cancellationToken);
            return result;
        }

        public int GetFirstOverLicComputerNodeId()
        {
            // The licensed computer count is read from the activation module on every call, but
            // the cache key does not contain it, so a changed count only takes effect after the
            // entry expires.
            int maxLicenseComputerCount = ((AssetLicense)Mimerex.API.Common.Activation.GetModule(ModuleInfo.ModuleId.m253_AssetLicense)).GetComputerCount();

            // Cache the data for 5 seconds. No more needed because is called only on Edit property (are not so often edits as to hit database).
            return CacheUtil.GetOrCreateCachedItem("First_over_license_computer_nodeId", () => objectRepository.GetFirstOverLicComputerNodeId(maxLicenseComputerCount), NodeCacheSecs);
        }

        public bool IsChildOfParent(int childId, int parentId)
        {
            return objectRepository.IsChildOfParent(childId, parentId);
        }

        public int GetObjectIdByCode(API.AM.Model.ObjectClass.Code code)
        {
            return objectRepository.GetObjectIdByCode((int)code);
        }

        public async Task<IEnumerable<ObjectPropertyValueModel>> GetObjectPropertiesWithValuesAsync(int templateId, int? parentId, CancellationToken cancellationToken)
        {
            // Identity, locale and admin flag come from the current principal, not from
            // parameters, so results always reflect the signed-in user.
            int personId = PersonPrincipal.CurrentPersonId;
            int localeId = PersonPrincipal.CurrentPerson.LocaleId();
            bool isAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();

            var data = await objectRepository.GetObjectPropertiesWithValuesAsync(templateId, parentId, personId, localeId, isAdmin, cancellationToken);

            return data;
        }

        public async Task<int> GetNewObjectParentIdAsync(int? targetId, CancellationToken cancellationToken)
        {
            // Fallback order: a positive explicit target first, then the stored last-created
            // location if it is zero or more (zero is accepted here, unlike for targetId), then a
            // default location from the repository.
            if (targetId != null && targetId > 0)
            {
                return (int)targetId;
            }

            int lastCreatedObjectIn = CurrentUserSettings.AMLastCreatedObjectIn.Value;
            if (lastCreatedObjectIn >= 0)
            {
                return lastCreatedObjectIn;
            }

            int personId = PersonPrincipal.CurrentPersonId;
            bool isAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();

            int nodeId = await objectRepository.GetNewObjectParentIdAsync(personId, isAdmin, cancellationToken);
            return nodeId;
        }

        public int GetPersonResponsibleForAssetId(int nodeId)
        {
            return objectRepository.GetPersonResponsibleForAssetId(nodeId);
        }

        public bool HasRightToAddToAssetCheck(int objectId)
        {
            var confirmationOnlyCheckKind = ObjectProperty.GetDefinition(tblKind.KindCode.SoftwareProfileAssetCheckConfirmationOnly);
            // Without the confirmation-only property definition, no one may add to an asset check.
            if (confirmationOnlyCheckKind == null)
            {
                return false;
            }

            // Both the property right and the repository check must pass; the repository check
            // gets true here and false in ShowConfirmAssetCheck.
            return ObjectProperty.HasObjectPropertyRight(objectId, confirmationOnlyCheckKind.intKindId, PersonPrincipal.CurrentPersonId, Mimerex.API.AM.Model.PropertyRight.Right.none)
                && objectRepository.HasRightToAddToAssetCheck(objectId, true);
        }

        public bool ShowConfirmAssetCheck(int objectId)
        {
            var confirmationOnlyCheckKind = ObjectProperty.GetDefinition(tblKind.KindCode.SoftwareProfileAssetCheckConfirmationOnly);
            var confirmationCheckKind = ObjectProperty.GetDefinition(tblKind.KindCode.SoftwareProfileAssetCheckConfirmationNotNeeded);
            if (confirmationOnlyCheckKind == null)
            {
                return false;
            }

            // Requires rights on both asset-check properties plus the repository check; the null
            // test above covers only the first definition.
            return ObjectProperty.HasObjectPropertyRight(objectId, confirmationOnlyCheckKind.intKindId, PersonPrincipal.CurrentPersonId, Mimerex.API.AM.Model.PropertyRight.Right.none)
                && ObjectProperty.HasObjectPropertyRight(objectId, confirmationCheckKind.intKindId, PersonPrincipal.CurrentPersonId, Mimerex.API.AM.Model.PropertyRight.Right.none)
                && objectRepository.HasRightToAddToAssetCheck(objectId, false);
        }

        public bool ObjectNeedsConfirmationByUser(int objectId, int personId)
        {
            // Without the autopilot module no object ever needs user confirmation.
            if (!ActivationHelper.IsAMAutopilotActivated)
            {
                return false;
            }

            // The node is resolved from the current principal; when that person has no node, the
            // result is false.
            NodePersonObject personNode = Person.GetNodePerson(PersonPrincipal.CurrentPerson);

            return personNode != null && objectRepository.ObjectNeedsConfirmationByUser(objectId, personNode.NodeId);
        }

        public IEnumerable<int> GetUniqueClasses(string objectIds)
        {
            // Null, empty or whitespace input returns an empty sequence without a repository call.
            if (string.IsNullOrWhiteSpace(objectIds))
                return Array.Empty<int>();

            return objectRepository.GetUniqueClasses(objectIds);
        }

        public async Task<int> GetAttachmentsCountAsync(int id, CancellationToken cancellationToken)
        {
            if (id <= 0) //it is expected to happen during initialization
                return 0;

            int result = await objectRepository.GetAttachmentsCountAsync(id, PersonPrincipal.CurrentPersonId, cancellationToken);
            return result;
        }

        public async Task<int> GetChildrenCountAsync(int id, CancellationToken cancellationToken)
        {
            if (id <= 0) //it is expected to happen during initialization
                return 0;

            // The admin flag, AM role and object-rights switch are computed here in the same way
            // as the values passed to the subtree query.
            bool isAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();

            // Same logic in GetObjectSubtree
            bool haveAnyAmRole = PersonPrincipal.CurrentPerson.HaveAnyAMRole();
            bool usingObjectsRights = ObjectRight.Enabled();

            // When object rights are off and the person has no AM role, children are counted as 0
            // without a query.
            if (!usingObjectsRights && !haveAnyAmRole)
            {
                return 0;
            }

            int result = await objectRepository.GetChildrenCountAsync(id, PersonPrincipal.CurrentPersonId, isAdmin, usingObjectsRights, haveAnyAmRole, cancellationToken);
            return result;
        }

        public async Task<int> GetRelationsCountAsync(int id, CancellationToken cancellationToken)
        {
            if (id <= 0) //it is expected to happen during initialization
                return 0;

            int result = await objectRepository.GetRelationsCountAsync(id, cancellationToken);
            return result;
        }

        public async Task<int> GetSoftwareCountAsync(int id, CancellationToken cancellationToken)
        {
            if (id <= 0) //it is expected to happen during initialization
                return 0;

            int personId = PersonPrincipal.CurrentPersonId;

            // Either asset administrators or detection managers count as having global rights; the
            // false argument is passed through unchanged.
            bool hasGlobalRights = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators | tPerson.GlobalRoles.HwAndSwDetectionsManagers, false);
            // Computers and class 6 objects use the per-object count; because || short-circuits,
            // the object is loaded only when it is not a computer.
            if (Mimerex.API.AM.Object.IsComputer(id) || Mimerex.API.AM.Object.GetById(personId, id).lintClassId == 6 /*SwTemplate*/)
            {
                int result = await objectRepository.GetSoftwareCountAsync(id, hasGlobalRights, cancellationToken);
                return result;
            }

            // Software overview
            bool isAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();

            // Same logic in GetObjectSubtree
            bool usingObjectsRights = ObjectRight.Enabled();

            // Whether any computer uses a software profile is passed to the overview count along
            // with the rights flags.
            bool hasProfile = SoftwareProfile.IsSwProfileUsedOnAnyComputer();

            var overviewResult = await objectRepository.GetSoftwareOverviewCountAsync(id, personId, isAdmin, usingObjectsRights, hasGlobalRights, hasProfile, cancellationToken);
            return overviewResult;
        }

        public async Task<int> GetTicketsCountAsync(int id, CancellationToken cancellationToken)
        {
            if (id <= 0) //it is expected to happen during initialization
                return 0;

            int result = await objectRepository.GetTicketsCountAsync(id, PersonPrincipal.CurrentPersonId, cancellationToken);
            return result;
        }

        public bool IsPersonalMonitor(int nodeId)
        {
            // Non-positive ids return false without a query, like the count methods above.
            if (nodeId <= 0)
                return false;

            return objectRepository.IsPersonalMonitor(nodeId);
        }
    }
}
