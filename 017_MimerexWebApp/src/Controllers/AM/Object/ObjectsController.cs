/*
 * Serves the asset-management object pages, which show objects either as a grid list or as a tree.
 * A per-user setting, CurrentUserSettings.ObjectsShowAsGrid, links the actions. Index reads it to
 * pick the mode, Lists sets it to true and the default SearchTree sets it to false, so the last
 * mode used becomes the next default. The POST Lists action saves grid state in a cache under a
 * new GUID. The GET Lists action later restores that state when the client sends the GUID back as
 * viewGuid. ExpandTree returns tree children as JSON in slices of 250, with a "show more" node
 * standing in for the rest.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Objects;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    [AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public partial class ObjectsController : Infrastructure.Controller
    {
        #region Init
        /// <summary>
        /// Injected collaborators, assigned once in the constructor and read-only afterwards.
        /// </summary>
        private readonly IObjectPrintService objectPrintService;
        private readonly IElectronicHandoverService electronicHandoverService;
        private readonly IObjectTypeRepository objectTypeRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IObjectRepository objectRepository;
        private readonly IObjectsService objectsService;
        private readonly IObjectService objectService;
        private readonly IRequiredClassKindRepository requiredClassKindRepository;
        private readonly API.AM.Service.Interfaces.IObjectService apiObjectService;
        private readonly API.AM.Service.Interfaces.IObjectRightService apiObjectRightService;
        private readonly ICurrentPersonService currentPersonService;
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// Passes "objects" and AppIds.AM to the base controller, then copies each dependency into
        /// its field.
        /// </summary>
        public ObjectsController(IObjectPrintService objectPrintService, IElectronicHandoverService electronicHandoverService, IObjectTypeRepository objectTypeRepository, IPropertyRepository propertyRepository, IObjectRepository objectRepository, IRequiredClassKindRepository requiredClassKindRepository, IObjectsService objectsService, IObjectService objectService, API.AM.Service.Interfaces.IObjectService apiObjectService, API.AM.Service.Interfaces.IObjectRightService apiObjectRightService, ICurrentPersonService currentPersonService, ICommandsWrapperService commandsWrapperService)
            : base("objects", AppIds.AM)
        {
            this.commandsWrapperService = commandsWrapperService;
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
            this.currentPersonService = currentPersonService;
        }
        #endregion Init

        /// <summary>
        /// NoStore keeps browsers and proxies from reusing a response, so a change to the stored
        /// list/tree mode shows up on the next visit.
        /// </summary>
        [ResponseCache(Location = ResponseCacheLocation.None, Duration = 0, NoStore = true, VaryByQueryKeys = new[] { "*" })]
        public ActionResult Index(int? id = null)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/objects");

            // An explicit id always goes to the tree so that node can be selected there; for
            // example, with the grid setting on and id 5, SearchTree runs with selectedNodeId 5.
            bool linkToGrid = CurrentUserSettings.ObjectsShowAsGrid.Value && !id.HasValue;
            if (linkToGrid)
            {
                // Called as a plain method with its defaults, so the Lists view is rendered with
                // no viewGuid and changeToLists true.
                return Lists(ticketId: null);
            }

            // SearchTree runs with the Default purpose, which switches the stored mode back to
            // tree.
            return SearchTree(null, false, false, id);
        }

        /// <summary>
        /// OverrideAuthorization replaces the class-level role check, so template access users can
        /// also fetch commands.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        [HttpPost]
        public ActionResult GetCommands(string type, string param1 = "", Dictionary<string, string> additionalParameters = null)
        {
            // An empty type maps to CommandsForPage.Empty; any other value must be an exact enum
            // member name, or Enum.Parse throws.
            CommandsForPage commandsForPage = string.IsNullOrEmpty(type)
                ? CommandsForPage.Empty
                : (CommandsForPage)Enum.Parse(typeof(CommandsForPage), type);

            var wrapper = commandsWrapperService.SetCommands(commandsForPage, param1);
            // Added after SetCommands, so the dictionary reaches the partial view unchanged and
            // may be null.
            wrapper.AdditionalParameters = additionalParameters;

            return PartialView("~/Views/Shared/Commands/_DetailCommands.cshtml", wrapper);
        }

        /// <summary>
        /// Branches are checked in a fixed order: filterById first, then cached grid state, then
        /// ticket, then search text, then the default grid.
        /// </summary>
        public ActionResult Lists(string? viewGuid = null, int? ticketId = null, string searchedText = null, bool searchInNames = false, bool searchInProperties = false, int? filterById = null, bool changeToLists = true)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/objects");
            // viewStatObj is only useful when the lookup found an entry; it is null-checked before
            // use.
            CacheUtil.TryGetFromCache(CacheIdUtils.GridView(viewGuid), out ObjectSessionModel viewStatObj);

            // Ak sa prechadza na zoznamy, pre buduce prechody z ineho modulu do objects sa prehadza default rezim na zoznamy -> AM ALV-63151
            if (string.IsNullOrEmpty(viewGuid) & changeToLists)
            {
                // Only a fresh entry into the lists with changeToLists makes lists the default;
                // returning with a viewGuid leaves the setting alone.
                CurrentUserSettings.ObjectsShowAsGrid.Value = true;
            }

            // The recycle bin node is found by its special class code, so the view knows its id
            // without searching the grid.
            var recycleBinId = API.AM.Object.GetSpecialObject(API.AM.Model.ObjectClass.Code.RecycleBin).intNodeId;
            var viewModel = new ObjectsViewModel() { RecycleBinId = recycleBinId };

            // When filterById is given, searchedText and ticketId are ignored.
            if (filterById != null)
            {
                // prepojenie s #3514 a #3516
                viewModel.PrepareViewModelWithGridView(filterById.Value);
                return View("~/Views/AM/Objects/Lists.cshtml", viewModel);
            }

            // Vratenie sa z lazord na rovnaky objekt alebo ucelove napocitanie viewStatObj.SelectedObjectId
            if (!string.IsNullOrEmpty(viewGuid) && viewStatObj != null && ticketId == null)
            {
                // Restores the selection and grid state string that the POST Lists action cached;
                // a ticketId bypasses this so the ticket grid is shown.
                viewModel.PrepareViewModelWithGridView(viewStatObj.SelectedObjectId, viewStatObj.ViewStateString);
                return View("~/Views/AM/Objects/Lists.cshtml", viewModel);
            }

            viewModel.SearchedText = searchedText;

            // A ticket grid takes precedence over a text search.
            if (ticketId != null)
            {
                viewModel.Grid = new ObjectsGrid(ticketId.Value);
                viewModel.TicketDetails = TicketDetailsModel.Get(ticketId.Value);
            }
            else if (!string.IsNullOrEmpty(searchedText))
            {
                viewModel.AfterSearch = true;
                viewModel.Grid = new SearchObjectsGrid() { SearchedText = searchedText, SearchInNames = searchInNames, SearchInProperties = searchInProperties };
            }
            else
            {
                viewModel.Grid = new ObjectsGrid();
                // With no ticket and no search, the grid starts with the user's last selected
                // objects preselected.
                var lastObjects = objectsService.GetLastSelectedObjects();
                viewModel.SelectedObjectIds.AddRange(lastObjects);
            }

            return View("~/Views/AM/Objects/Lists.cshtml", viewModel);
        }

        /// <summary>
        /// Each call caches the state under a new GUID, with a lifetime of 60 passed to the cache;
        /// the client passes the GUID back as viewGuid to GET Lists.
        /// </summary>
        [HttpPost]
        public ActionResult Lists(string stateString = null, int selectedObjectId = 0)
        {
            var objectModel = new ObjectSessionModel(stateString, selectedObjectId);
            var viewGuid = Guid.NewGuid().ToString();
            CacheUtil.UpdateOrCreateItem(CacheIdUtils.GridView(viewGuid), objectModel, 60);

            return Json(viewGuid);
        }

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)] // fix #208089 POZNAMKA: Je len na overenie AM prav, lebo som nevedela ako to zaistit inac.
        public ActionResult SearchTree(string? searchedText = null, bool searchInNames = false, bool searchInProperties = false, int? selectedNodeId = null, bool modal = false, ObjectTreePurpose purpose = ObjectTreePurpose.Default, bool checkPermission = false)
        {
            // The template tree has its own help page; every other purpose shares the objects help
            // page.
            ViewBag.HelpUrl = purpose == ObjectTreePurpose.Templates ? Help.GetUrl("ui/administration/asset-management/object-templates") : Help.GetUrl("ui/objects");

            if (purpose == ObjectTreePurpose.Default)
            {
                // Only the Default purpose changes the stored mode; template and other trees leave
                // the user's list/tree preference untouched.
                CurrentUserSettings.ObjectsShowAsGrid.Value = false; // zrus nastavenie ze przt zobrazoval zoznamy (resp. default hodnota)
            }

            var treeModel = new ObjectsTreeModel();

            // Selection order: an explicit node, else the last selected objects, but only for the
            // Default purpose without search text; otherwise nothing is preselected.
            IEnumerable<int> selectedNodeIds = Enumerable.Empty<int>();
            if (selectedNodeId != null)
            {
                selectedNodeIds = [selectedNodeId.Value];
            }
            else if (purpose == ObjectTreePurpose.Default && string.IsNullOrEmpty(searchedText))
            {
                selectedNodeIds = objectsService.GetLastSelectedObjects();
            }

            var viewModel = treeModel.GetViewModel(objectsService, purpose, searchedText, searchInNames, searchInProperties, selectedNodeIds, checkPermission);

            // With exactly one search result, the first node marked as target is selected.
            if (viewModel.ResultsCount == 1 && purpose != ObjectTreePurpose.Templates) // auto vyber
            {
                viewModel.SelectedObjectIds.Add(viewModel.Objects.First(x => x.target).id);
            }

            // Hack for js error wj.ObjectsController.prototype.expandTree - 56,21: success took 7373ms ALVAOF-1629
            if (!viewModel.Objects.Any())
            {
                // The placeholder has id 0 and empty texts, so the client always receives at least
                // one node.
                viewModel.Objects = viewModel.Objects.Append(new ObjectsTreeViewModel() { id = 0, name = "", title = "", key = 0, lazy = false, isParent = false, folder = false, click = false, tooltip = "" });
            }
            // koren objektov nikdy nebude vybrany (je skryty) tak sa nastavi koseku
            var recycleBin = viewModel.Objects.FirstOrDefault(x => x.classId == (int)API.AM.Model.ObjectClass.Code.RecycleBin);
            // RecycleBinId is 0 when no loaded node has the recycle bin class.
            viewModel.RecycleBinId = recycleBin?.id ?? 0;

            // Modal callers receive only the node list as JSON, not the page.
            if (modal)
            {
                return Json(viewModel.Objects);
            }

            return View("~/Views/AM/Objects/Index.cshtml", viewModel);
        }

        [OverrideAuthorization]
        [HttpPost]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)] // fix #208089 POZNAMKA: Je len na overenie AM prav, lebo som nevedela ako to zaistit inac.
        // parameter visibleNodeIds je zoznam viditelnych vetiev v stromee ktore boli na klientovi rozkliknuty a nie su v cache v browsery
        public JsonResult ExpandTree(int nodeId, string? visibleNodeIds = null, bool showAllObjects = false, bool showHidden = false, bool showRequiredPropAlert = false, bool isCreatingNewObject = false, bool loadNextChildren = false, bool isTemplatesTree = false, bool checkPermission = false)
        {
            // nodeId 0 asks for top-level nodes, and there are three variants: special nodes for
            // object creation, the template root's children, or the normal tree root.
            var treeModel = new ObjectsTreeModel();
            IEnumerable<ObjectsTreeViewModel> vm = Enumerable.Empty<ObjectsTreeViewModel>();

            if (nodeId == 0)
            {
                if (isCreatingNewObject)
                {
                    // A fixed pair of node ids is loaded as the starting nodes for creating a new
                    // object.
                    var specialNodeIds = new List<int>
                    {
                        3,
                        43
                    };
                    var nodesTreeModel = new NodesTreeModel(specialNodeIds);
                    vm = nodesTreeModel.nodes;
                }
                else if (isTemplatesTree)
                {
                    var specialObjectNode = API.AM.Object.GetSpecialObject(API.AM.Model.ObjectClass.Code.TemplateRoot);
                    // The first flag is true when the caller asks for all objects or the user
                    // holds the global asset administrator role; here the AM-role flag is not
                    // combined with showAllObjects, unlike the other two branches.
                    vm = treeModel.MapExpandToViewModel(showAllObjects || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true), tPerson.UsingNodeRights(), PersonPrincipal.CurrentPerson.HaveAnyAMRole(), specialObjectNode.intNodeId, showRequiredPropAlert, checkPermission).ToList();
                }
                else
                {
                    vm = treeModel.MapTreeRootToViewModel(showAllObjects || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true), tPerson.UsingNodeRights(), PersonPrincipal.CurrentPerson.HaveAnyAMRole() || showAllObjects, showHidden, showRequiredPropAlert, checkPermission).ToList();
                }
            }
            else
            {
                vm = treeModel.MapExpandToViewModel(showAllObjects || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true), tPerson.UsingNodeRights(), PersonPrincipal.CurrentPerson.HaveAnyAMRole() || showAllObjects, nodeId, showRequiredPropAlert, checkPermission).ToList();
            }

            // visibleNodeIds is a comma-separated id list, turned into a set for the membership
            // tests below.
            var visibleNodeIdSet = new HashSet<int>(visibleNodeIds.ToIntList(','));

            // Paging works in two calls: the first returns 250 children plus any visible ones past
            // that point and a "show more" node; a loadNextChildren call returns everything after
            // the first 250, minus those already sent. With 600 children and one visible at
            // position 400, the first call returns 252 nodes and the second returns 349.
            if (loadNextChildren)
            {
                vm = vm.Skip(250).Where(n => !visibleNodeIdSet.Contains(n.id));
            }
            else if (vm.Count() > 250)
            {
                // Visible nodes past the first 250 are kept so that expanded branches the client
                // already shows do not disappear.
                var visibleVm = vm.Where(n => visibleNodeIdSet.Contains(n.id));
                var limitedVm = vm.Take(250).ToList();

                foreach (var visibleObject in visibleVm)
                {
                    if (!limitedVm.Contains(visibleObject))
                    {
                        limitedVm.Add(visibleObject);
                    }
                }

                // The "show more" node uses the negated parent id as its id and key and the parent
                // id as its pId, so the client places it under the expanded node; for node 12 its
                // id is -12.
                limitedVm.Add(new ObjectsTreeViewModel()
                {
                    id = -nodeId,
                    pId = nodeId,
                    key = -nodeId,
                    title = $"{Resources.Localization.ShowMore} {Resources.Localization.Dots}",
                    name = $"{Resources.Localization.ShowMore} {Resources.Localization.Dots}",
                    className = "show-more",
                    click = false,
                    lazy = false,
                    isParent = false,
                    folder = false,
                    tooltip = $"{Resources.Localization.ShowMore} {Resources.Localization.Dots}"
                });
                // The result now holds the limited list instead of the full one.
                vm = limitedVm;
            }

            // Setup runs on every node returned, including the "show more" node.
            foreach (var obj in vm)
            {
                obj.Setup(isTemplatesTree);
                if (obj.className == "show-more")
                {
                    // Assigned after Setup, so this theme-dependent icon is the value sent to the
                    // client.
                    obj.icon = ThemeColor.GetSelectedTheme() == ThemeColor.ThemeId.Dark ? Url.Content("~/img/dropdownDark.svg") : Url.Content("~/img/dropdown.svg");
                }
            }

            return Json(vm);
        }
    }
}
