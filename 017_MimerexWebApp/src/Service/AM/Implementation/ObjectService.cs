/*
 * Sits between the AM web controllers and the object repository. It validates object ids, adds the
 * current person's rights and activated modules from PersonPrincipal and the activation helpers,
 * then passes the call to objectRepository. Tree queries come back with a relation-alert flag set
 * on each node. Delete details may get an HTML warning, and the count methods return 0 early
 * instead of querying. Every data call goes through the single objectRepository field, which is
 * created when the service is constructed.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.ObjectDetailsModel;
using static Mimerex.WebApp.Models.tblNode;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Linq;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.ActivationKey.Modules;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class ObjectService : IObjectService
    {
        /// <summary>
        /// True only when the current person holds the AllAM global role and the relationship
        /// module is activated; both tree methods read this once per call.
        /// </summary>
        private bool HasRelationViewRights()
        {
            var hasRoles = API.Common.PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, PersonRights.GlobalRoles.AllAM, true);
            var moduleActive = API.Common.Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.Relationship_Model_and_RIM);
            return hasRoles && moduleActive;
        }
        public IEnumerable<ObjectsTreeModel> GetObjectSubtree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, string searchText, bool searchInNames, bool searchInProperties, IEnumerable<int> selectedObjectIds, bool showHidden, IEnumerable<int> rootClassIds, string treeRootName, bool showDiscardedAssets = true, bool showTemplates = false, bool showAllObjects = false, bool includeTemplatesRoot = false, bool checkWritePermission = false)
        {
            // Stays false unless templates are shown under object rights. When it turns true it
            // widens the AM-role argument passed to the repository, so templates can be modified
            // without any AM role.
            var canModifyAnyTemplates = false;
            if (showTemplates && usingObjectsRights)
            {
                canModifyAnyTemplates = PersonPrincipal.CurrentPerson.UserCanModifyAnyTemplates();
            }

            var retValue = objectRepository.GetObjectSubtree(personId, isAMAdmin, usingObjectsRights, canModifyAnyTemplates || haveAnyAmRole, searchText, searchInNames, searchInProperties, selectedObjectIds, showHidden, rootClassIds, treeRootName, showDiscardedAssets, showTemplates, showAllObjects, includeTemplatesRoot, checkWritePermission);

            var hideRequiredRelationFieldAlert = HasRelationViewRights();

            // Each node's flag is set to the negation of HasRelationViewRights, so it is true when
            // the person lacks the role or the module is off. ToList forces the loop to run here,
            // before the result is returned.
            retValue = retValue.Select(x =>
            {
                x.hideRequiredRelationFieldAlert = !hideRequiredRelationFieldAlert;
                return x;
            }).ToList();

            return retValue;
        }

        public IEnumerable<ObjectsTreeModel> ExpandTree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, int objectId, bool checkWritePermission)
        {
            // An AM admin is treated as having the hidden-property right without any role lookup;
            // other people need the Modify_context_of_all_hidden_properties global role.
            var hasRightForHiddenProp = true;
            if (!isAMAdmin)
                hasRightForHiddenProp = API.Common.PersonRights.HaveGlobalRole(personId, RoleBehavior.BehaviorId.Modify_context_of_all_hidden_properties, true);
            var retValue = objectRepository.ExpandTree(personId, isAMAdmin, usingObjectsRights, haveAnyAmRole, objectId, hasRightForHiddenProp, checkWritePermission);

            var hideRequiredRelationFieldAlert = HasRelationViewRights();

            retValue = retValue.Select(x =>
            {
                x.hideRequiredRelationFieldAlert = !hideRequiredRelationFieldAlert;
                return x;
            }).ToList();

            return retValue;
        }

        public Node GetById(int objectId)
        {
            // A zero or negative id throws before the repository is called; the same guard appears
            // in several methods below.
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException("Parameter objectId must be greater than 0");
            return objectRepository.GetById(objectId);
        }

        public IEnumerable<Node> GetByIds(IEnumerable<int> objectIds)
        {
            return objectRepository.GetByIds(objectIds);
        }

        /// <summary>
        /// Builds the breadcrumb from the repository's list, each entry carrying whether the
        /// current person may read that node.
        /// </summary>
        public List<ObjectNavigation> GetBreadCrumbNavigation(int objectId, int personId, bool removeLast = true)
        {
            var objectNavigation = new List<ObjectNavigation>();
            var objectBreadCrumb = objectRepository.GetBreadCrumbObjects(objectId);

            foreach (var item in objectBreadCrumb)
            {
                // When removeLast is set, the first item returned by the repository is skipped.
                // Inserting at index 0 reverses the order, so a repository list [C, B, A] becomes
                // [A, B] with removeLast, or [A, B, C] without it.
                if (!(item == objectBreadCrumb.First() && removeLast))
                {
                    objectNavigation.Insert(0, new ObjectNavigation(item.NodeId, item.NodeName, PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(item.NodeId)));
                }
            }
            return objectNavigation;
        }

        public ObjectInfo GetObjectDetailInfo(int objectId)
        {
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException("Parameter objectId must be greater than 0");
            return objectRepository.GetObjectDetailInfo(objectId);
        }

        public ObjectInfo GetObjectDetailInfoForDelete(int objectId)
        {
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException("Parameter objectId must be greater than 0");
            var objectInfo = objectRepository.GetObjectDetailInfo(objectId);

            // Only objects of classes 5, 6 or 7 get a warning, and only if software asset
            // management or the discovery agent is activated. Otherwise DeleteWarningMessage is
            // left as the repository returned it.
            if (objectInfo.ClassId == 6 || objectInfo.ClassId == 5 || objectInfo.ClassId == 7)
            {
                if (ActivationHelper.IsSoftwareAssetManagementActivated || ActivationHelper.IsDiscoveryAgentActivated)
                {
                    // Each localized line is HTML-encoded and wrapped in a div, because the
                    // message is built as markup and the texts themselves must not add tags.
                    var assetLicencesReleased = ActivationHelper.IsSoftwareAssetManagementActivated ? $"<div> - {HttpUtility.HtmlEncode(Localization.AssignedLicensesReleased)}</div>" : string.Empty;
                    var discoveryPropsReleased = ActivationHelper.IsDiscoveryAgentActivated ? $"<div> - {HttpUtility.HtmlEncode(Localization.RegistryWillBeCleaned)}</div>" + $"<div> - {HttpUtility.HtmlEncode(Localization.ScanRequestsWillBeCancelled)}</div>" : string.Empty;
                    objectInfo.DeleteWarningMessage = $"{HttpUtility.HtmlEncode(Localization.ForSelectedComputersUsers)}:" + assetLicencesReleased + discoveryPropsReleased;
                }
            }
            return objectInfo;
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
            // Zero maps to the localized Unassigned label without a repository call; negative ids
            // are still passed on.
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
            // A null objectId makes .Value throw InvalidOperationException before the repository
            // is reached.
            return objectRepository.GetObjectSuggestModel(objectId.Value, showHealth);
        }

        public string GetObjectTreeTooltip(int objectId, int personId, int localeId, bool isAdmin)
        {
            var tooltips = objectRepository.GetObjectTreeTooltipData(objectId, personId, localeId, isAdmin);
            // Caps the tooltip at 26 lines plus a final Dots line. For example, 30 entries give
            // the first 26 joined by newlines, then Dots, 27 lines in all; exactly 26 entries are
            // joined unchanged.
            if (tooltips.Count() > 26)
                return string.Join(Environment.NewLine, tooltips.Take(26)) + Environment.NewLine + Localization.Dots;
            return string.Join(Environment.NewLine, tooltips);
        }

        public bool IsDiscardedOrHidden(int objectId)
        {
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException("Parameter objectId must be greater than 0");
            return objectRepository.IsDiscardedOrHidden(objectId);
        }

        public int GetComputerId(int objectId)
        {
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException("Parameter objectId must be greater than 0");
            return objectRepository.GetComputerId(objectId);
        }

        public int GetFirstOverLicComputerNodeId()
        {
            // The licensed computer count is read on every call, though the factory below uses it
            // only when the cached item is missing or expired.
            int maxLicenseComputerCount = ((AssetLicense)API.Common.Activation.GetModule(Global.ModuleInfo.ModuleId.Asset_and_License_Management)).GetComputerCount();
            // The result is cached under one fixed key with a lifetime of 5, so every caller
            // shares the same cached id until the item expires.
            var resultId = CacheUtil.GetOrCreateCachedItem("First_over_license_computer_nodeId", () =>
             {
                 return objectRepository.GetFirstOverLicComputerNodeId(maxLicenseComputerCount);
             }, 5);
            return resultId;
        }

        /// <summary>
        /// The single repository used by every method in this class; it is created when the service
        /// is constructed and, being public, can be replaced afterwards.
        /// </summary>
        public IObjectRepository objectRepository = new ObjectRepository();

        public bool IsChildOfParent(int childId, int parentId)
        {
            return objectRepository.IsChildOfParent(childId, parentId);
        }
        public int GetObjectIdByCode(API.AM.Model.ObjectClass.Code code)
        {
            return objectRepository.GetObjectIdByCode((int)code);
        }

        public async Task<IEnumerable<ObjectPropertyValueModel>> GetObjectPropertiesWithValuesAsync(int templateId, int? parentId, CancellationToken cancellationToken = default)
        {
            var personId = PersonPrincipal.CurrentPersonId;
            var localeId = PersonPrincipal.CurrentPerson.LocaleId();
            var isAMAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();
            var propsWithValues = await objectRepository.GetObjectPropertiesWithValuesAsync(templateId, parentId, personId, localeId, isAMAdmin, cancellationToken);
            return propsWithValues;
        }

        /// <summary>
        /// Picks the parent for a new object in this order: a positive targetId, then the user's
        /// last-created location if it is 0 or more, then the repository's default for the current
        /// person. A targetId of 0 is ignored, but a stored last-created value of 0 is accepted.
        /// </summary>
        public async Task<int> GetNewObjectParentIdAsync(int? targetId, CancellationToken cancellationToken)
        {
            if (targetId.HasValue && targetId.Value > 0)
                return targetId.Value;

            var lastCreatedId = CurrentUserSettings.AMLastCreatedObjectIn.Value;
            if (lastCreatedId >= 0)
                return lastCreatedId;

            var personId = PersonPrincipal.CurrentPersonId;
            var isAMAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();
            var parentId = await objectRepository.GetNewObjectParentIdAsync(personId, isAMAdmin, cancellationToken);
            return parentId;
        }

        public int GetPersonResponsibleForAssetId(int nodeId)
        {
            return objectRepository.GetPersonResponsibleForAssetId(nodeId);
        }

        public bool HasRightToAddToAssetCheck(int objectId)
        {
            // Without an Asset_check kind definition the answer is false. Otherwise the person
            // needs View right on that property, and the && short-circuit skips the repository
            // check when that right is missing.
            var kindDefinition = API.AM.ObjectProperty.GetDefinition(tblKind.KindCode.Asset_check);
            if (kindDefinition == null)
            {
                return false;
            }
            return API.AM.ObjectProperty.HasObjectPropertyRight(objectId, kindDefinition.intKindId, PersonPrincipal.CurrentPersonId, PropertyRight.Right.View) && objectRepository.HasRightToAddToAssetCheck(objectId, true);
        }

        public bool ShowConfirmAssetCheck(int objectId)
        {
            var kindDefinition = API.AM.ObjectProperty.GetDefinition(tblKind.KindCode.Asset_check);
            // The Username definition is fetched before the null check, but only the Asset_check
            // definition is tested for null. This check differs from HasRightToAddToAssetCheck by
            // also needing View on Username and by passing false to the repository.
            var kindUsernameDefinition = API.AM.ObjectProperty.GetDefinition(tblKind.KindCode.Username);
            if (kindDefinition == null)
            {
                return false;
            }
            return API.AM.ObjectProperty.HasObjectPropertyRight(objectId, kindDefinition.intKindId, PersonPrincipal.CurrentPersonId, PropertyRight.Right.View) &&
                API.AM.ObjectProperty.HasObjectPropertyRight(objectId, kindUsernameDefinition.intKindId, PersonPrincipal.CurrentPersonId, PropertyRight.Right.View) && 
                objectRepository.HasRightToAddToAssetCheck(objectId, false);
        }

        public bool ObjectNeedsConfirmationByUser(int objectId, int personId)
        {
            // Always false when the AM autopilot module is not activated.
            if (!ActivationHelper.IsAMAutopilotActivated)
                return false;
            // The repository is asked with the current person's node id, and only when that person
            // resolves to a node.
            var currentUserInfo = Person.GetNodePerson(PersonPrincipal.CurrentPerson);
            
            return currentUserInfo != null && objectRepository.ObjectNeedsConfirmationByUser(objectId, currentUserInfo.NodeId);
        }

        public IEnumerable<int> GetUniqueClasses(string objectIds)
        {
            // A null, empty or whitespace id string gives an empty result without a repository
            // call; any other string is passed through as is.
            if(string.IsNullOrWhiteSpace(objectIds))
            {
                return Array.Empty<int>();
            }

            return objectRepository.GetUniqueClasses(objectIds);
        }

        public async Task<int> GetAttachmentsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            // Ids of zero or less count as 0 without a query; the other count methods follow the
            // same rule.
            if (id <= 0)
            {
                return 0;
            }
            var count = await objectRepository.GetAttachmentsCountAsync(id, PersonPrincipal.CurrentPersonId, cancellationToken);
            return count;
        }

        public async Task<int> GetChildrenCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0)
            {
                return 0;
            }
            var isAMAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();
            var haveAnyAmRole = PersonPrincipal.CurrentPerson.HaveAnyAMRole();
            var usingObjectsRights = API.AM.ObjectRight.Enabled();
            // Someone with neither object rights enabled nor any AM role always sees 0 children.
            if (!usingObjectsRights && !haveAnyAmRole)
            {
                return 0;
            }
            var count = await objectRepository.GetChildrenCountAsync(id, PersonPrincipal.CurrentPersonId, isAMAdmin, usingObjectsRights, haveAnyAmRole, cancellationToken);
            return count;
        }

        public async Task<int> GetRelationsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0)
            {
                return 0;
            }
            var count = await objectRepository.GetRelationsCountAsync(id, cancellationToken);
            return count;
        }

        public async Task<int> GetSoftwareCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0)
            {
                return 0;
            }

            var currentPersonId = PersonPrincipal.CurrentPersonId;
            // Holding either asset administrator or HW/SW detection manager role is enough for
            // haveRoles, because the two flags are combined with |.
            var haveRoles = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators | tPerson.GlobalRoles.HwAndSwDetectionsManagers, false);
            // Computers and objects of class 6 use the direct software count. Any other object
            // uses the overview count, which also depends on admin status and object rights. The
            // class check loads the object for the current person only when IsComputer is false.
            if (API.AM.Object.IsComputer(id) || API.AM.Object.GetById(currentPersonId, id).lintClassId.GetValueOrDefault() == 6)
            {
                var count = await objectRepository.GetSoftwareCountAsync(id, haveRoles, cancellationToken);
                return count;

            }
            var isAMAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();
            var usingObjectsRights = API.AM.ObjectRight.Enabled();

            var retCount = await objectRepository.GetSoftwareOverviewCountAsync(id, currentPersonId, isAMAdmin, usingObjectsRights, haveRoles, cancellationToken);
            return retCount;
        }

        public async Task<int> GetTicketsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0)
            {
                return 0;
            }
            var count = await objectRepository.GetTicketsCountAsync(id, PersonPrincipal.CurrentPersonId, cancellationToken);
            return count;
        }

        public bool IsPersonalMonitor(int nodeId)
        {
            // A non-positive node id is never a personal monitor, so the repository is not
            // queried.
            if (nodeId <= 0)
            {
                return false;
            }
            return objectRepository.IsPersonalMonitor(nodeId);
        }
    }
}
