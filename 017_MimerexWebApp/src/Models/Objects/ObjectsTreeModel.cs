/*
 * Builds the object tree for the asset-management views. ObjectsTreeModel is both the node record
 * returned by the object service (id, parent id, icon, name, alert flags, children) and the place
 * that fetches those nodes and maps them to tree view models. GetViewModel derives root,
 * visibility and template settings from ObjectTreeDisplayProperties using the tree purpose and the
 * current person's roles, and loads nodes through MapSearchToViewModel. It then counts matches,
 * prunes template search results with FilterObjects, and calls Setup on each top-level view-model
 * node.
 */
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using System.Web;

namespace Mimerex.WebApp.Models.Objects
{
    public class ObjectsTreeModel
    {
        /// <summary>
        /// Each instance creates its own ObjectService, and all three Map methods query through it.
        /// </summary>
        private IObjectService nodeService = new ObjectService();

        public const int MaxObjectCount = 250;

        public int id { get; set; }
        public int? pId { get; set; }
        public string icon { get; set; }
        public string name { get; set; }
        public bool isParent { get; set; }
        public int classId { get; set; }
        public bool importDuplicateAlert { get; set; }
        public bool requiredPropertyAlert { get; set; }
        public bool requiredRelationFieldAlert { get; set; }
        public bool hideRequiredRelationFieldAlert { get; set; }
        public bool hideRequiredPropertyAlert { get; set; }
        public bool isDefaultTemplate { get; set; }
        public string className { get; set; }
        public bool target { get; set; }
        public bool drag { get; set; }
        /// <summary>
        /// Nested nodes of this node. FilterObjects replaces an empty child list with null rather
        /// than an empty list.
        /// </summary>
        public List<ObjectsTreeModel> children { get; set; }

        /// <summary>
        /// Reads the overlay decision from this node before icon is replaced, because icon is
        /// overwritten with built HTML. A second call would pass that HTML back into BuildIconHtml
        /// as the icon.
        /// </summary>
        public void Setup(bool showTemplates)
        {
            bool showRedOverlay = ObjectsTreeHelper.ShouldShowOverlay(this);

            icon = ObjectsTreeHelper.BuildIconHtml(icon, showRedOverlay);
            // The template flag passed to EncodeName is true only when this node is the default
            // template and templates are being shown.
            name = ViewModels.AM.ObjectsTreeViewModel.EncodeName(name,
                isDefaultTemplate && showTemplates);
        }

        public IEnumerable<ViewModels.AM.ObjectsTreeViewModel> MapSearchToViewModel(bool showAllObjects, bool usingNodeRights, bool haveAnyAmRole,
                                                                                    string searchText, bool searchInNames, bool searchInProperties,
                                                                                    IEnumerable<int> selectedNodeIds, bool showHidden,
                                                                                    IEnumerable<int> rootClassIds = null,
                                                                                    string treeRootName = null, bool showRequiredPropAlert = false,
                                                                                    bool showDiscardedAssets = true, bool showTemplates = false, bool includeTemplatesRoot = false, bool checkWritePermission = false)
        {
            // An AM administrator is treated as showAllObjects even when the caller passes false.
            // The false after showTemplates is fixed and cannot be set by callers.
            IEnumerable<ObjectsTreeModel> objects = nodeService.GetObjectSubtree(PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.IsAMAdmin() || showAllObjects, usingNodeRights, haveAnyAmRole, searchText,
                searchInNames, searchInProperties, selectedNodeIds, showHidden, rootClassIds, treeRootName, showDiscardedAssets, showTemplates, false, includeTemplatesRoot, checkWritePermission);
            // Alert mapping is used only when required-property alerts are requested, and plain
            // mapping is used otherwise.
            return showRequiredPropAlert ? objects.ToObjectsTreeAlertViewModelList() : objects.ToObjectsTreeViewModelList();
        }

        public IEnumerable<ViewModels.AM.ObjectsTreeViewModel> MapExpandToViewModel(bool showAllObjects, bool usingNodeRights, bool haveAnyAmRole, int nodeId, bool showRequiredPropAlert = false, bool checkWritePermission = false)
        {
            // Unlike the search path, showAllObjects goes through unchanged, so administrator
            // status does not widen the expansion here.
            IEnumerable<ObjectsTreeModel> objects = nodeService.ExpandTree(PersonPrincipal.CurrentPersonId, showAllObjects, usingNodeRights, haveAnyAmRole, nodeId, checkWritePermission);
            return showRequiredPropAlert ? objects.ToObjectsTreeAlertViewModelList() : objects.ToObjectsTreeViewModelList();
        }
        
        public IEnumerable<ViewModels.AM.ObjectsTreeViewModel> MapTreeRootToViewModel(bool showAllObjects, bool usingNodeRights, bool haveAnyAmRole, bool showHidden,
                                                                                      bool showRequiredPropAlert = false, bool checkWritePermission = false)
        {
            // Hidden objects stay visible only when node rights are in use or the person holds the
            // asset-administrator global role. Otherwise the request is silently turned off.
            if (showHidden && !usingNodeRights && !PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true))
            {
                showHidden = false;
            }

            // Loads the root level with no search text, selection, root classes or tree root name.
            // Discarded assets are included and templates are excluded.
            IEnumerable<ObjectsTreeModel> objects = nodeService.GetObjectSubtree(PersonPrincipal.CurrentPersonId, showAllObjects, usingNodeRights, haveAnyAmRole, null, false, false, null, showHidden, null, null, true, false, false, false, checkWritePermission);
            return showRequiredPropAlert ? objects.ToObjectsTreeAlertViewModelList() : objects.ToObjectsTreeViewModelList();
        }

        public ViewModels.AM.ObjectsViewModel GetViewModel(IObjectsService objectsService, ObjectTreePurpose objectsTreePurpose, string searchedText, bool searchInNames, bool searchInProperties, IEnumerable<int>? selectedNodeIds, bool checkWritePermission)
        {
            var model = new ViewModels.AM.ObjectsViewModel
            {
                SearchedText = searchedText,
                Purpose = objectsTreePurpose
            };

            bool usingNodeRights = tPerson.UsingNodeRights();
            bool admin = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);

            // All later visibility choices (roots, hidden, discarded, templates, alerts) come from
            // these properties, which depend on the purpose, the node-rights mode and the
            // administrator flag.
            ObjectTreeDisplayProperties treeProperties = new ObjectTreeDisplayProperties(objectsTreePurpose, usingNodeRights, admin);

            if (objectsTreePurpose == ObjectTreePurpose.Templates)
            {
                // Template trees are rooted at the special TemplatesRoot object. If that object
                // does not exist, the tree is empty.
                var templateRoot = API.AM.Object.GetSpecialObject(API.AM.Model.ObjectClass.Code.TemplatesRoot);

                if (templateRoot != null)
                {
                    // The role check here is broader than for other purposes: settings manager,
                    // any AM role, general admin, asset admin or show-all. showAllObjects is
                    // passed as false below, but MapSearchToViewModel still widens it for AM
                    // administrators.
                    bool haveAmRole = (PersonPrincipal.CurrentPerson.IsSettingsManager() || PersonPrincipal.CurrentPerson.HaveAnyAMRole() || PersonPrincipal.CurrentPerson.IsAdmin()) || admin || treeProperties.ShowAllObjects;

                    model.Objects = MapSearchToViewModel(false, usingNodeRights, haveAmRole, searchedText, searchInNames, searchInProperties, selectedNodeIds,
                        treeProperties.ShowHidden, new List<int> { templateRoot.intNodeId }, treeProperties.TreeRootName, treeProperties.ShowRequiredPropAlert,
                        treeProperties.ShowDiscardedAssets, treeProperties.ShowTemplates, treeProperties.IncludeTemplatesRoot, checkWritePermission).ToList();
                }
                else
                {
                    model.Objects = [];
                }
            }
            else
            {
                // For every other purpose, templates are included only for the Security purpose
                // and only when ShowTemplates is set.
                model.Objects = MapSearchToViewModel(admin || treeProperties.ShowAllObjects, usingNodeRights, DIContainerAccessor.Get<ICurrentPersonService>().GetCurrentPerson().HaveAnyAMRole() || treeProperties.ShowAllObjects, searchedText, searchInNames, searchInProperties,
                    selectedNodeIds, treeProperties.ShowHidden, treeProperties.RootIDs, treeProperties.TreeRootName, treeProperties.ShowRequiredPropAlert,
                    treeProperties.ShowDiscardedAssets, objectsTreePurpose == ObjectTreePurpose.Security && treeProperties.ShowTemplates, treeProperties.IncludeTemplatesRoot, checkWritePermission).ToList();
            }

            
            // A template search with text is pruned to matching branches. If nothing matches, the
            // unfiltered list is kept and ResultsCount is not set here, and the check further down
            // then empties the list.
            if (objectsTreePurpose == ObjectTreePurpose.Templates && !string.IsNullOrEmpty(model.SearchedText))
            {
                var resultCount = 0;
                var filteredObjects = FilterObjects(model.Objects, ref resultCount);

                if (resultCount > 0)
                {
                    model.Objects = filteredObjects;
                    model.ResultsCount = resultCount;
                }
            }
            else
            {
                // Counts only top-level nodes marked target, not nested ones. An empty search
                // string also takes this path, because IsNullOrEmpty excludes it above.
                model.ResultsCount = model.Objects?.Count(o => o.target) ?? 0;
            }

            model.AfterSearch = searchInNames || searchInProperties;

            if (selectedNodeIds != null)
            {
                model.SelectedObjectIds.AddRange(selectedNodeIds);
            }

            // Example: a template search for any non-null text whose count ends at zero, including
            // an empty string with no top-level target, returns an empty tree instead of the
            // unfiltered one.
            if(searchedText != null && objectsTreePurpose == ObjectTreePurpose.Templates && model.ResultsCount == 0)
            {
                model.Objects = [];
            }

            if (model.Objects != null)
            {
                foreach (var o in model.Objects)
                {
                    // Only top-level nodes are set up here, and children are left as loaded.
                    o.Setup(treeProperties.ShowTemplates);
                }
            }

            return model;
        }

        /// <summary>
        /// Walks the tree depth first. It counts every target node at any depth and keeps a node
        /// only if it is a target or still has a surviving descendant, changing children in place.
        /// Example: root (not target) → A (target) → B (not target) leaves B dropped, A kept with
        /// null children, root kept with [A], and resultCount 1.
        /// </summary>
        private IEnumerable<T> FilterObjects<T>(IEnumerable<T> objects, ref int resultCount) where T : ViewModels.AM.ObjectsTreeViewModel
        {
            if (objects == null)
            {
                // A node without children yields an empty list, which the caller then stores as
                // null.
                return new List<T>();
            }

            var newObjects = new List<T>();
            foreach (var obj in objects)
            {
                if (obj.target)
                {
                    resultCount++;
                }
                var filteredChildren = FilterObjects(obj.children, ref resultCount);
                obj.children = filteredChildren.Any() ? filteredChildren : null;

                if (obj.target || obj.children?.Any() == true)
                {
                    newObjects.Add(obj);
                }
            }
            return newObjects;
        }
    }
}
