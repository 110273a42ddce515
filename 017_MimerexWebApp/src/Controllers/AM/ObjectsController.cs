/*
 * Serves the asset-management object screens as either a grid list or a tree, and returns JSON for
 * lazy tree expansion. Index picks the view from the per-user ObjectsShowAsGrid setting, and Lists
 * and SearchTree each write that setting back, so the last view opened becomes the default. The
 * POST Lists caches the client's grid state under a new GUID, and a later GET Lists with that GUID
 * restores the selection and view state while the cache entry lasts. ExpandTree returns the
 * children of one node, capped at 250 plus a "show more" placeholder, and a follow-up call with
 * loadNextChildren fetches the rest.
 */
using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Controllers.AM
{
    [AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public partial class ObjectsController : Infrastructure.Controller
    {
        /// <summary>
        /// Dependencies set once by the constructor; objectService and apiObjectService are two
        /// different interfaces that are both named IObjectService.
        /// </summary>
        private readonly IObjectPrintService objectPrintService;
        private readonly IElectronicHandoverService electronicHandoverService;
        private readonly IObjectTypeRepository objectTypeRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IObjectRepository objectRepository;
        private readonly IObjectsService objectsService;
        private readonly IObjectService objectService;
        private readonly IRequiredClassKindRepository requiredClassKindRepository;
        private readonly Mimerex.API.AM.Service.Interfaces.IObjectService apiObjectService;
        private readonly API.AM.Service.Interfaces.IObjectRightService apiObjectRightService;

        public ObjectsController(IObjectPrintService objectPrintService, IElectronicHandoverService electronicHandoverService, IObjectTypeRepository objectTypeRepository, IPropertyRepository propertyRepository, IObjectRepository objectRepository, IRequiredClassKindRepository requiredClassKindRepository, IObjectsService objectsService, IObjectService objectService, Mimerex.API.AM.Service.Interfaces.IObjectService apiObjectService, API.AM.Service.Interfaces.IObjectRightService apiObjectRightService) : base("objects", AppIds.AM)
        {
            this.objectPrintService = objectPrintService;
            this.electronicHandoverService = electronicHandoverService;
            this.objectTypeRepository = objectTypeRepository;
            this.propertyRepository = propertyRepository;
            this.objectRepository = objectRepository;
            this.requiredClassKindRepository = requiredClassKindRepository;
            this.objectsService = objectsService;
            this.objectService = objectService;
            this.apiObjectService = apiObjectService;
            this.apiObjectRightService = apiObjectRightService;
        }

        /// <summary>
        /// Caching is switched off because the same URL can return the grid or the tree, depending
        /// on a user setting that changes between requests.
        /// </summary>
        [ResponseCache(Location = ResponseCacheLocation.None, Duration = 0, NoStore = true, VaryByQueryKeys = new[] { "*" })]
        public ActionResult Index(int? id = null)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/objects");

            // An explicit id always forces the tree, even for users who prefer the grid, so that
            // node can be selected.
            bool showList = CurrentUserSettings.ObjectsShowAsGrid.Value && !id.HasValue;

            if (showList)
                return Lists(viewGuid: null);

            return SearchTree(purpose: ObjectTreePurpose.Default, selectedNodeId: id);
        }

        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        [OverrideAuthorization]
        [HttpPost]
        public ActionResult GetCommands(string type, string param1 = "", Dictionary<string, string> additionalParameters = null)
        {
            // A null or empty type maps to CommandsForPage.Empty; any other text must match an
            // enum member name exactly, or Enum.Parse throws.
            CommandsForPage page = string.IsNullOrEmpty(type) ? CommandsForPage.Empty : (CommandsForPage)Enum.Parse(typeof(CommandsForPage), type);

            var model = CommandsWrapper.SetCommands(page, param1);
            model.AdditionalParameters = additionalParameters;

            return PartialView(viewName: "~/Views/Shared/Commands/_DetailCommands.cshtml", model: model);
        }

        public ActionResult Lists(string viewGuid = null, int? ticketId = null, string searchedText = null, bool searchInNames = false, bool searchInProperties = false, int? filterById = null, bool changeToLists = true)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/objects");

            // If nothing is cached under this key, gridModel stays null and the state-restore
            // branch below is skipped.
            CacheUtil.TryGetFromCache($"{CacheIdUtils.GridView(viewGuid)}", out ObjectSessionModel gridModel);

            // Only a fresh visit without a GUID records the grid as the preferred view; restoring
            // a cached grid, or passing changeToLists false, leaves the setting unchanged.
            if (string.IsNullOrEmpty(viewGuid) & changeToLists)
            {
                CurrentUserSettings.ObjectsShowAsGrid.Value = true;
            }

            //top id node for class recycle bin
            int recycleBinId = API.AM.Object.GetSpecialObject(ObjectClass.Code.RecycleBin).intNodeId;

            ObjectsViewModel viewModel = new ObjectsViewModel()
            {
                RecycleBinId = recycleBinId
            };

            // filterById takes precedence over every other parameter, including a cached view GUID
            // and a ticket.
            if (filterById.HasValue)
            {
                // select corresponding grid row after object template dialog closing
                viewModel.PrepareViewModelWithGridView(filterById.Value);
                return View("~/Views/AM/Objects/Lists.cshtml", viewModel);
            }
            else if (!string.IsNullOrEmpty(viewGuid) && gridModel != null && !ticketId.HasValue)
            {
                // Restoring needs a GUID, a live cache entry and no ticket; otherwise the grid is
                // built fresh from the ticket, the search text or the default.
                viewModel.PrepareViewModelWithGridView(gridModel.SelectedObjectId, gridModel.ViewStateString);
                return View("~/Views/AM/Objects/Lists.cshtml", viewModel);
            }

            viewModel.SearchedText = searchedText;

            // The data source is chosen in priority order: ticket objects first, then a text
            // search, then the full grid with the user's last selected objects preselected.
            if (ticketId.HasValue)
            {
                viewModel.Grid = new ObjectsGrid(ticketId.Value);
                viewModel.TicketDetails = TicketDetailsModel.Get(ticketId.Value);
            }
            else if (!string.IsNullOrEmpty(searchedText))
            {
                viewModel.AfterSearch = true;
                viewModel.Grid = new Models.AM.Objects.SearchObjectsGrid()
                {
                    SearchedText = searchedText,
                    SearchInNames = searchInNames,
                    SearchInProperties = searchInProperties,
                };
            }
            else
            {
                viewModel.Grid = new ObjectsGrid();
                var lastObjects = objectsService.GetLastSelectedObjects();
                viewModel.SelectedObjectIds.AddRange(lastObjects);
            }

            return View("~/Views/AM/Objects/Lists.cshtml", viewModel);
        }

        [HttpPost]
        public ActionResult Lists(string stateString = null, int selectedObjectId = 0)
        {
            // Stores the client's grid state and its selected row so that a later GET Lists can
            // rebuild the same view.
            var model = new ObjectSessionModel(stateString, selectedObjectId);

            string id = Guid.NewGuid().ToString();

            // The new GUID makes each saved state a separate cache entry that expires on its own;
            // the returned id is what the client later sends back as viewGuid.
            CacheUtil.UpdateOrCreateItem($"{CacheIdUtils.GridView(id)}", model, 60);

            return Json(id);
        }

        /// <summary>
        /// Get a tree view list of asset objects.
        /// </summary>
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        [OverrideAuthorization]
        public ActionResult SearchTree(string searchedText = null, bool searchInNames = false, bool searchInProperties = false, int? selectedNodeId = null, bool modal = false, ObjectTreePurpose purpose = ObjectTreePurpose.Default, bool checkPermission = false)
        {
            // The template tree links to the template help page; every other purpose uses the
            // general objects help.
            ViewBag.HelpUrl = ((purpose == ObjectTreePurpose.Templates) ? Help.GetUrl("ui/administration/asset-management/object-templates") : Help.GetUrl("ui/objects"));

            if (purpose == ObjectTreePurpose.Default)
            {
                // Only the default object tree records the tree as the preferred view, so template
                // trees or pickers opened with another purpose leave the user's choice alone.
                CurrentUserSettings.ObjectsShowAsGrid.Value = false;
            }

            var model = new ObjectsTreeModel();
            IEnumerable<int> selectedObjectIds = Array.Empty<int>();
            // Selection priority is an explicit node first, then the last selected objects for an
            // unsearched default tree, and otherwise nothing.
            if (selectedNodeId.HasValue)
            {
                selectedObjectIds = new[] { selectedNodeId.Value };
            }
            else if (purpose == ObjectTreePurpose.Default && string.IsNullOrEmpty(searchedText))
            {
                selectedObjectIds = objectsService.GetLastSelectedObjects();
            }

            var objects = model.GetViewModel(objectsService, purpose, searchedText, searchInNames, searchInProperties, selectedObjectIds, checkPermission);

            // With exactly one search result outside the template tree, the node flagged as target
            // is selected automatically; First expects one such flagged node and throws if there
            // is none.
            if (objects.ResultsCount == 1 && purpose != ObjectTreePurpose.Templates)
            {
                objects.SelectedObjectIds.Add(objects.Objects.First(x => x.target).id);
            }

            if (!objects.Objects.Any())
            {
                // An empty result is padded with a blank, non-clickable node with id 0, so the
                // view and the JSON always carry at least one entry.
                objects.Objects = objects.Objects.Append(new ObjectsTreeViewModel()
                {
                    id = 0,
                    name = "",
                    title = "",
                    key = 0,
                    lazy = false,
                    isParent = false,
                    folder = false,
                    click = false,
                    tooltip = ""
                });
            }

            // The recycle bin id is taken from the loaded nodes and is 0 when the bin is not among
            // them, unlike Lists, which looks up the special object directly.
            var recycleBin = objects.Objects.FirstOrDefault(x => x.classId == (int)ObjectClass.Code.RecycleBin);

            objects.RecycleBinId = recycleBin != null ? recycleBin.id : 0;

            // Modal callers get only the node array as JSON, not the full page.
            if (modal)
                return Json(objects.Objects);


            return View(viewName: "~/Views/AM/Objects/Index.cshtml", model: objects);
        }

        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        [OverrideAuthorization]
        [HttpPost]
        public JsonResult ExpandTree(int nodeId, string visibleNodeIds = null, bool showAllObjects = false, bool showHidden = false, bool showRequiredPropAlert = false, bool isCreatingNewObject = false, bool loadNextChildren = false, bool isTemplatesTree = false, bool checkPermission = false)
        {
            var model = new ObjectsTreeModel();

            var objects = new List<ObjectsTreeViewModel>();

            // A nodeId of 0 means the first load; it returns root nodes for new-object creation,
            // for the templates tree, or for the normal object tree.
            if (nodeId == 0)      // initial load
            {
                if (isCreatingNewObject)
                {
                    // For creating an object, the roots are the AssetManagement and Attributes
                    // classes.
                    var nodesTreeModel = new NodesTreeModel(new List<int> { (int)ObjectClass.Code.AssetManagement, (int)ObjectClass.Code.Attributes });
                    objects = nodesTreeModel.nodes.ToList();
                }
                else if (isTemplatesTree)
                {
                    var templatesRoot = API.AM.Object.GetSpecialObject(ObjectClass.Code.AssetManagement);
                    // The templates tree shows the children of the AssetManagement special object.
                    // Here the AM-role flag is not widened by showAllObjects, unlike in the other
                    // two calls.
                    objects = model.MapExpandToViewModel(showAllObjects || PersonPrincipal.CurrentPerson.HaveGlobalRoles(Models.Database.tPerson.GlobalRoles.AssetAdministrators, true), Models.Database.tPerson.UsingNodeRights(), PersonPrincipal.CurrentPerson.HaveAnyAMRole(), templatesRoot.intNodeId, showRequiredPropAlert, checkPermission).ToList();
                }
                else
                {
                    objects = model.MapTreeRootToViewModel(showAllObjects || PersonPrincipal.CurrentPerson.HaveGlobalRoles(Models.Database.tPerson.GlobalRoles.AssetAdministrators, true), Models.Database.tPerson.UsingNodeRights(), PersonPrincipal.CurrentPerson.HaveAnyAMRole() || showAllObjects, showHidden, showRequiredPropAlert, checkPermission).ToList();
                }
            }
            else
                objects = model.MapExpandToViewModel(showAllObjects || PersonPrincipal.CurrentPerson.HaveGlobalRoles(Models.Database.tPerson.GlobalRoles.AssetAdministrators, true), Models.Database.tPerson.UsingNodeRights(), PersonPrincipal.CurrentPerson.HaveAnyAMRole() || showAllObjects, nodeId, showRequiredPropAlert, checkPermission).ToList();


            // visibleNodeIds is a comma-separated list of the nodes the client already shows, such
            // as a selected node that sits beyond the first 250.
            var visibleNodeIdSet = new HashSet<int>(visibleNodeIds.ToIntList(','));
            // Example with 600 children: the first call returns nodes 1–250, any visible nodes
            // beyond them and the show-more placeholder. The loadNextChildren call then returns
            // nodes 251–600, minus those already visible. With 250 or fewer children, every node
            // is returned unchanged.
            if (loadNextChildren)
            {
                // Skip Top 250 and pick only remaining nodes
                objects = objects.Skip(250).Where(n => !visibleNodeIdSet.Contains(n.id)).ToList();
            }
            else if (objects.Count() > 250)
            {
                // Select only Top 250 and add already visible nodes and a Loading element for further objects
                var visibleObjects = objects.Where(n => visibleNodeIdSet.Contains(n.id));
                var top250 = objects.Take(250).ToList();
                foreach (var visibleObject in visibleObjects)
                {
                    // This check keeps a visible node that is already among the first 250 from
                    // being added twice.
                    if (!top250.Contains(visibleObject))
                        top250.Add(visibleObject);
                }
                // The placeholder uses the negated parent id as both id and key, and pId places it
                // under that parent; for nodeId 42 the placeholder has id -42.
                top250.Add(new ObjectsTreeViewModel()
                {
                    id = -nodeId,
                    pId = nodeId,
                    key = -nodeId,
                    title = Resources.Localization.ShowMore + " " + Resources.Localization.Dots,
                    name = Resources.Localization.ShowMore + " " + Resources.Localization.Dots,
                    className = "show-more",
                    click = false,
                    lazy = false,
                    isParent = false,
                    folder = false,
                    tooltip = Resources.Localization.ShowMore + " " + Resources.Localization.Dots
                });
                objects = top250;
            }

            var selectedTheme = ThemeColor.GetSelectedTheme();
            
            foreach (var obj in objects)
            {
                // Every node, the placeholder included, is set up for the template or normal tree;
                // the placeholder then gets a dropdown icon that matches the dark or light theme.
                obj.Setup(isTemplatesTree);
                if (obj.className == "show-more")
                {
                    obj.icon = (selectedTheme == ThemeColor.ThemeId.Dark ? Url.Content("~/img/dropdownDark.svg") : Url.Content("~/img/dropdown.svg"));
                }
            }

            return Json(objects);
        }
    }
}
