/*
 * Serves the search page and the autocomplete endpoints for object fields. QuickSearch redirects a
 * typed query to the knowledge base, the objects tree or list, the software page, or this
 * controller's Index page. The suggest actions share one two-mode protocol: Type "suggestion"
 * turns typed text into at most 50 object rows, and Type "value" turns a delimited list of chosen
 * ids back into rows through SearchNodeBySuggestModelAsync. SuggestObjectsSearchItemsAsync instead
 * gathers search tiles from three sources. Apart from that method, each suggest action links the
 * caller's token with HttpContext.RequestAborted, so a lookup stops when either one fires.
 */
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.Global.Performance;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Commands;
using static Mimerex.WebApp.Models.tblNode;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Service.AM.Interfaces;


namespace Mimerex.WebApp.Controllers.Common;

[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
public class SearchController : Mimerex.WebApp.Infrastructure.Controller
{
    private IObjectsService objectsService;
    private ICommandsWrapperService commandsWrapperService;

    public SearchController(IObjectsService objectsService, ICommandsWrapperService commandsWrapperService)
        : base("", Models.AppIds.SD)
    {
        this.objectsService = objectsService;
        this.commandsWrapperService = commandsWrapperService;
    }

    /// <summary>
    /// Picks the target page from searchedType alone. Types other than knowledge, node and
    /// software, including null, fall through to Index.
    /// </summary>
    public ActionResult QuickSearch(string searchedText, string searchedType, bool showTable = false)
    {
        // Blank or whitespace text becomes null, and ASP.NET Core leaves null route values out of
        // the URL, so the target page opens with no search text.
        if (string.IsNullOrWhiteSpace(searchedText))
        {
            searchedText = null;
        }

        if (searchedType == "knowledge")
        {
            return RedirectToAction("Index", "KnowledgeBase", new { searchedText });
        }
        else if (searchedType == "node")
        {
            // showTable picks the list view over the tree view. Both views get the tree and list
            // panes with the default purpose, and search the objects' names as the objects page's
            // own search does.
            return RedirectToAction(showTable ? "Lists" : "SearchTree", "Objects", new { searchedText, searchInNames = true, showTree = true, showList = true, purpose = ObjectTreePurpose.Default });
        }
        else if (searchedType == "software")
        {
            return RedirectToAction("Index", "Software", new { searchedText });
        }
        
        // Sends both values on, so Index can pick its grid and help page from the same type
        // string, for example "request".
        return RedirectToAction("Index", new { searchedText, searchedType });
    }

    /// <summary>
    /// Builds the search page model, then sets the navigation commands and help link by type.
    /// ViewBag.Navigation is set only for "request" and "diary" and stays unset for the other
    /// types.
    /// </summary>
    public ActionResult Index(string searchedText, string searchedType)
    {
        SearchModel searchModel = new SearchModel();
        searchModel.Text = searchedText;
        searchModel.SetGrid(searchedType);

        switch (searchedType)
        {
            case "request":
                // "request" and "diary" both use the tickets index command set, but only "request"
                // also passes the full name of the grid that SetGrid chose.
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.TicketsIndex, searchModel.Grid.FullName);
                ViewBag.HelpUrl = Help.GetUrl("ui/search");
                break;
            case "diary":
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.TicketsIndex);
                ViewBag.HelpUrl = Help.GetUrl("ui/search");
                break;
            case "person":
                // Only "person" gets its own help page. "company" and every other type share the
                // general search page.
                ViewBag.HelpUrl = Help.GetUrl("ui/search/persons");
                break;
            case "company":
                ViewBag.HelpUrl = Help.GetUrl("ui/search");
                break;
            default:
                ViewBag.HelpUrl = Help.GetUrl("ui/search");
                break;
        }
        
        return View(searchModel);
    }

    [HttpPost]
    public async Task<JsonResult> SuggestDevice(SuggestQueryModel model, CancellationToken cancellationToken, bool serviceDeskField = true, string classIds = null,
        bool useTreeRootObject = false, int requesterId = -1, bool showHealth = false, bool templates = false, List<int> excludedObjectIds = null, bool checkPermission = false)
    {
        // Adds the performance headers to the response before any lookup runs, with an empty list
        // of operation data.
        PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model, Array.Empty<AppOperationData>(), this);

        // The linked source is cancelled as soon as either the action's token or the request-abort
        // token fires, and that linked token is the one passed to every lookup.
        CancellationTokenSource combinedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
        if (model.Type == "suggestion")
        {
            List<SuggestNodeModel> suggests = new List<SuggestNodeModel>();
            // serviceDeskField selects the lookup. When true, GetNodeSuggestionAsync gets the
            // requester, class, health, exclusion and permission filters. When false,
            // GetObjectSuggestionAsync gets the template, permission and tree-root flags.
            if (serviceDeskField)
            {
                IEnumerable<SuggestNodeModel> results = await tblNode.GetNodeSuggestionAsync(model.Query, requesterId, classIds, showHealth, combinedCts.Token, excludedObjectIds, checkPermission);

                // Caps the reply at 50 rows whatever the lookup returns.
                foreach (SuggestNodeModel item in results.Take(50))
                {
                    item.IconUrl = Url.DefaultAction("Icon", "Object", new { id = item.IconId, cacheString = CacheParams.ObjectIcons.Value });
                    // Joins the name and path with "; ", so a row named "PC01" with path
                    // "Office/Floor1" shows as "PC01; Office/Floor1".
                    item.NameWithPath = item.Name + "; " + item.Path;
                    // Health is attached only when the caller asks for it, both module checks pass
                    // and the row has a HealthId. Otherwise Health stays unset.
                    if (showHealth && ActivationHelper.IsConfigurationManagementActivated && ActivationHelper.IsSdActivated)
                    {
                        if (item.HealthId.HasValue)
                        {
                            item.Health = new ViewModels.ObjectHealthViewModel(item.HealthId.Value, item.HealthTooltip);
                        }
                    }
                    
                    suggests.Add(item);
                }
            }
            else
            {
                // A blank query returns one NoQuery row when templates is true or
                // useTreeRootObject is false. So only a blank query with useTreeRootObject true
                // and templates false reaches the lookup.
                if (model?.Type != "suggestion" || (string.IsNullOrWhiteSpace(model?.Query) && (templates || !useTreeRootObject)))
                {
                    // This reply is a list of BaseTileModel rows, not SuggestNodeModel rows like
                    // the other replies in this action.
                    return Json(new List<BaseTileModel>()
                    {
                        new BaseTileModel() { RowType = SuggestionRowType.NoQuery }
                    });
                }
                else
                {
                    IEnumerable<MoveObjectSuggestModel> suggestResults = await tblNode.GetObjectSuggestionAsync(model.Query, combinedCts.Token, templates, checkPermission, useTreeRootObject);
                        
                    foreach (MoveObjectSuggestModel suggest in suggestResults.Take(50))
                    {
                        // Copies only the fields the field needs from each result and builds the
                        // icon URL from its ImgId.
                        suggests.Add(new SuggestNodeModel()
                        {
                            Id = suggest.Id,
                            Name = suggest.Name,
                            IconUrl = Url.DefaultAction("Icon", "Object", new { id = suggest.ImgId, cacheString = CacheParams.ObjectIcons.Value }),
                            Path = suggest.Path,
                            IsComputer = suggest.IsComputer,
                            IsDefaultTemplate = suggest.IsDefaultTemplate
                        });
                    }
                }
            }

            return Json(suggests);
        }
        else if (model.Type == "value")
        {
            // Resolves the ids already chosen in the field. Cores are never loaded here, and
            // useTreeRootObject decides whether id 0 may be looked up.
            return await SearchNodeBySuggestModelAsync(model, combinedCts.Token, useTreeRootObject, false, showHealth);
        }

        // Any Type other than "suggestion" or "value" ends as a 400 response that names the type
        // it got.
        throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
    }

    /// <summary>
    /// Follows the same two modes as SuggestDevice. All filters go to SuggestComputersOrUsersAsync,
    /// and it returns at most 50 rows.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> SuggestComputersOrUsers(SuggestQueryModel model, CancellationToken cancellationToken, int? addToSuggestion = 0, bool onlyComputers = false, bool onlyUsers = false, bool usedInLicenses = false,
            bool loadCores = false, int? excludeLicenseId = null)
    {
        CancellationTokenSource combinedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
        if (model.Type == "suggestion")
        {
            List<SuggestNodeModel> suggests = new List<SuggestNodeModel>();
            IEnumerable<MoveObjectSuggestModel> results = await tblNode.SuggestComputersOrUsersAsync(model.Query, addToSuggestion, onlyComputers, onlyUsers, usedInLicenses, loadCores, excludeLicenseId, combinedCts.Token);

            foreach (MoveObjectSuggestModel item in results.Take(50))
            {
                suggests.Add(new SuggestNodeModel()
                {
                    Id = item.Id,
                    Name = item.Name,
                    IconUrl = Url.DefaultAction("Icon", "Object", new { id = item.ImgId, cacheString = CacheParams.ObjectIcons.Value }),
                    Path = item.Path,
                    IsComputer = item.IsComputer,
                    NumberOfCores = loadCores ? item.Cores ?? Resources.Localization.Unknown.ToLower() : string.Empty
                });
            }

            return Json(suggests);
        }
        else if (model.Type == "value")
        {
            // useTreeRootObject is false here, so an id of 0 is skipped when the ids are resolved.
            return await SearchNodeBySuggestModelAsync(model, combinedCts.Token, false, loadCores);
        }

        throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
    }

    /// <summary>
    /// Splits Query on the first character of Delimiter, so Delimiter must be non-empty whenever
    /// Query is. With "12,0,abc,7" and ",", ids 12 and 7 are looked up one at a time in that order.
    /// "abc" is skipped, and 0 is skipped unless useTreeRootObject is set. An empty Query gives an
    /// empty list.
    /// </summary>
    private async Task<JsonResult> SearchNodeBySuggestModelAsync(SuggestQueryModel model, CancellationToken cancellationToken, bool useTreeRootObject, bool loadCores = false, bool showHealth = false)
    {
        List<SuggestNodeModel> suggests = new List<SuggestNodeModel>();

        if (!string.IsNullOrEmpty(model.Query))
        {
            string[] arrayIds = model.Query.Split(model.Delimiter[0]);
            foreach (string strId in arrayIds)
            {
                if (int.TryParse(strId, out int id) && (id > 0 || useTreeRootObject))
                {
                    // The lookup returns a dynamic object, so its property names below are bound
                    // at runtime and aren't checked when the code is compiled. A null result, for
                    // a missing node, adds no row.
                    dynamic suggestItem = await tblNode.GetSpecificNodeSuggestionAsync(id, loadCores, cancellationToken, showHealth);

                    if (suggestItem != null)
                    {
                        SuggestNodeModel device = new SuggestNodeModel();

                        device.Id = suggestItem.DeviceId;
                        device.Name = suggestItem.DeviceName;
                        device.Info = suggestItem.DeviceInfo;
                        device.Path = suggestItem.DevicePath;
                        device.IconUrl = Url.DefaultAction("Icon", "Object", new { id = suggestItem.DeviceIconId, cacheString = CacheParams.ObjectIcons.Value });
                        device.NameWithPath = suggestItem.DeviceName + "; " + suggestItem.DevicePath;

                        // Uses the same cores rule as SuggestComputersOrUsers: a lower-cased
                        // "unknown" when cores are requested and missing, and an empty string when
                        // cores aren't requested.
                        device.NumberOfCores = loadCores ? suggestItem.Cores ?? Resources.Localization.Unknown.ToLower() : string.Empty;
                        device.IsDefaultTemplate = suggestItem.IsDefaultTemplate;
                        // Needs the same conditions as SuggestDevice, but checks the dynamic
                        // HealthId against null rather than through HasValue.
                        if (showHealth && ActivationHelper.IsConfigurationManagementActivated && ActivationHelper.IsSdActivated &&
                            suggestItem.HealthId != null)
                        {
                            device.Health = new ViewModels.ObjectHealthViewModel(suggestItem.HealthId, suggestItem.HealthTooltip);
                        }

                        suggests.Add(device);
                    }
                }
            }
        }

        return Json(suggests);
    }

    public async Task<JsonResult> SuggestAllDevices(SuggestQueryModel model, CancellationToken cancellationToken)
    {
        CancellationTokenSource combinedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
        if (model.Type == "suggestion")
        {
            // Asks the lookup for a top of 20 rows with no filters. Take(50) still caps whatever
            // comes back.
            IEnumerable<dynamic> results = await tblNode.GetNodeSuggestionWithTopAsync(model.Query, 20, combinedCts.Token);

            List<SuggestNodeModel> suggests = new List<SuggestNodeModel>();
            foreach (dynamic item in results.Take(50))
            {
                SuggestNodeModel suggestItem = new SuggestNodeModel();

                suggestItem.Id = item.DeviceId;
                suggestItem.Name = item.DeviceName;
                suggestItem.Info = item.DeviceInfo;
                suggestItem.Path = item.DevicePath;
                suggestItem.IconUrl = Url.DefaultAction("Icon", "Object", new { id = item.DeviceIconId, cacheString = CacheParams.ObjectIcons.Value });
                suggestItem.NameWithPath = item.DeviceName + "; " + item.DevicePath;

                suggests.Add(suggestItem);
            }

            return Json(suggests);
        }
        else if (model.Type == "value")
        {
            // Resolves the chosen ids without cores or health, and with id 0 skipped.
            return await SearchNodeBySuggestModelAsync(model, combinedCts.Token, false);
        }

        throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
    }

    /// <summary>
    /// Only a non-blank "suggestion" query searches. Every other request, including Type "value",
    /// gets an empty list rather than an error.
    /// </summary>
    public async Task<JsonResult> SuggestObjectsSearchItemsAsync(SuggestQueryModel model, CancellationToken cancellationToken)
    {
        if (model.Type == "suggestion" && !string.IsNullOrWhiteSpace(model.Query))
        {
            const int countOfItems = 5;
            List<BaseTileModel> searchItems = new ();

            // The two calls differ only in the boolean flag, and each one asks for up to 5 tiles.
            searchItems.AddRange(RequesterSearchModel.SuggestObjectsOrProperties(model.Query, countOfItems, true, model.ShowTable));
            searchItems.AddRange(RequesterSearchModel.SuggestObjectsOrProperties(model.Query, countOfItems, false, model.ShowTable));

            // objects is the same list as searchItems, not a copy, so the asset tiles are appended
            // after the two earlier batches.
            List<BaseTileModel> objects = searchItems;
            // This lookup takes the action's own token, not a linked one, and adds up to 5
            // similar-asset tiles.
            objects.AddRange(await objectsService.SuggestSimilarAssetsAsync(model.Query, countOfItems, cancellationToken));

            if (objects.Count == 0)
            {
                // When all three sources return nothing, a single NoResults row goes back so the
                // client gets a row to show.
                objects.Add(new BaseTileModel() { RowType = SuggestionRowType.NoResults });
            }

            return Json(objects);
        }

        return Json(new List<BaseTileModel>());
    }
}
