/*
 * Builds the Service Desk portal for the signed-in person and serves its pieces, including the
 * full page, the blocks reloaded by AJAX, the catalog forms and ticket creation. Index gathers the
 * service catalog, asset-confirmation flags and either one service's news and knowledge or the
 * person's tickets, assets, news and articles into a PortalViewModel. The Get*BlockAsync actions
 * rebuild single blocks as partial views or JSON-wrapped HTML. Most actions that take a service id
 * first check that the person has an SLA for it, directly or as a target service. CreateTicket
 * validates a catalog form and returns either the new ticket's reference or the re-rendered form
 * through ReturnAndPrepareViewModelNewTicket.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.Apps;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.AssetConfirmation;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Models.SD.Portal;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.ViewModels.SD;
using Mimerex.WebApp.ViewModels.SD.Portal;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Person = Mimerex.WebApp.Infrastructure.Person;

namespace Mimerex.WebApp.Controllers.SD;

/// <summary>
/// Every action requires the SD module. The base controller is built with "main" and AppIds.SD.
/// </summary>
[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
public class PortalController(ISectionService sectionService, INewsService newsService, IKnowledgeBaseService knowledgeBaseService, ITicketService ticketService, ITicketsService ticketsService, IObjectsService objectsService, IAssetConfirmationService assetConfirmationService, INewTicketSectionFormService sectionFormService, ICurrentPersonService currentPersonService) : Mimerex.WebApp.Infrastructure.Controller("main", AppIds.SD)
{
    /// <summary>
    /// The primary constructor parameters are copied into readonly fields, and the rest of the
    /// class uses only these fields.
    /// </summary>
    private readonly ISectionService _sectionService = sectionService;
    private readonly INewsService _newsService = newsService;
    private readonly IKnowledgeBaseService _knowledgeBaseService = knowledgeBaseService;
    private readonly ITicketService _ticketService = ticketService;
    private readonly ITicketsService _ticketsService = ticketsService;
    private readonly IObjectsService _objectsService = objectsService;
    private readonly IAssetConfirmationService _assetConfirmationService = assetConfirmationService;
    private readonly INewTicketSectionFormService _sectionFormService = sectionFormService;
    private readonly ICurrentPersonService _currentPersonService = currentPersonService;

    [Route("Main")]
    public ActionResult MainRedirect()
    {
        // The Main route sends the browser to the portal index without any parameters.
        return RedirectToAction(nameof(Index), "Portal");
    }

    [Route("NewTicket/SectionCatalog/{serviceId:int?}")]
    public ActionResult SectionCatalogRedirect(int? serviceId)
    {
        // The catalog path keeps its optional serviceId and forwards it to Index as a route value,
        // so the portal opens on that service.
        return RedirectToAction(nameof(Index), "Portal", new { serviceId });
    }

    /// <summary>
    /// The page depends on the current person and the query, so responses are neither stored nor
    /// cached.
    /// </summary>
    [ResponseCache(Location = ResponseCacheLocation.None, Duration = 0, NoStore = true, VaryByQueryKeys = ["*"])]
    public async Task<ActionResult> Index(
        CancellationToken cancellationToken,
        int? serviceId = null,
        int? objectId = null,
        bool chatbot = false)
    {
        // Cancels when either the caller's token or the request abort fires. The catalog query and
        // everything after it use this linked token.
        var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

        ViewBag.HelpUrl = Help.GetUrl("ui/main");

        int localeId = PersonPrincipal.CurrentPerson.LocaleId();
        int personId = PersonPrincipal.CurrentPersonId;
        int userNodeId = Person.GetUserNodeId(personId);

        // A service the person has no SLA for, either directly or through a target service, sends
        // them back to the plain portal. That redirect drops serviceId, objectId and chatbot.
        if (serviceId.HasValue && !tPerson.HasAnySla(personId, serviceId.Value) && !tPerson.HasAnySlaForTargetService(personId, serviceId.Value))
        {
            return RedirectToAction(nameof(Index));
        }

        // Fork independent asset/document queries in parallel
        var hasUncheckedAssetsTask = ForkHelper.ForkAsync(() => _assetConfirmationService.HasUserUnconfirmedAssetsAsync(userNodeId, cancellationToken));
        // Both checks run against the user's node id from Person.GetUserNodeId, not the person id.
        var hasUnsignedDocumentsTask = ForkHelper.ForkAsync(() => _assetConfirmationService.HasAnyUnsignedDocumentsAsync(userNodeId, cancellationToken));
        // This task is not in the WhenAll below. Its result is awaited when the view model is
        // built.
        var numberOfUnsignedDocumentsTask = ForkHelper.ForkAsync(() => _assetConfirmationService.GetUnsignedDocumentsAsync(userNodeId, cancellationToken));
        // Fork service catalog query run in parallel with other independent queries
        var serviceCatalogTask = ForkHelper.ForkAsync(() => _sectionService.GetServiceCatalogLevelAsync(personId, localeId, 0, true, cancellationSource.Token));

        // The catalog starts at level 0 with true as the fourth argument. GetCatalogBlockAsync
        // asks for nested levels with false.
        await Task.WhenAll(hasUncheckedAssetsTask, hasUnsignedDocumentsTask, serviceCatalogTask);

        // Awaiting tasks that have already finished just returns their values.
        // ShowAssetConfirmationModal is true when either unconfirmed assets or unsigned documents
        // exist.
        var viewModel = new PortalViewModel(serviceId)
        {
            ShowAssetConfirmationModal = await hasUncheckedAssetsTask || await hasUnsignedDocumentsTask,
            HasAnyUnsignedAssets = await hasUncheckedAssetsTask,
            HasAnyUnsignedDocuments = await hasUnsignedDocumentsTask,
            NumberOfUnsignedDocuments = (await numberOfUnsignedDocumentsTask).Count()
        };

        // The top-level catalog tiles are copied into a list so that an entry can be marked as
        // selected below.
        viewModel.ServicesBlock = new ServicesBlockModel(PortalBlockType.Service)
            { Services = [.. await serviceCatalogTask] };

        // Chatbot mode takes precedence over serviceId. It shows only the chatbot breadcrumb and
        // fills no service or home blocks.
        if (chatbot)
        {
            viewModel.ShowChatbot = true;
            viewModel.Breadcrumbs = new ServiceBreadcrumbNavigation { Chatbot = true };
        }
        else if (serviceId.HasValue)
        {
            // The breadcrumbs run from the top-level service down to serviceId. Their first entry
            // identifies which top-level tile to highlight.
            viewModel.Breadcrumbs = await _sectionService.GetBreadcrumbNavigation(serviceId, localeId, personId, cancellationSource.Token);

            // First requires at least one breadcrumb. A top-level id not found among the catalog
            // tiles leaves every tile unselected.
            var serviceToMark = viewModel.ServicesBlock.Services.Find(service => service.Id == viewModel.Breadcrumbs.Breadcrumbs.First().Id);
            if (serviceToMark != null)
            {
                serviceToMark.Selected = true;
            }

            // This is loaded for every selected service. For folders it also decides which level
            // of the catalog is listed beneath.
            viewModel.ServiceDescription = await _sectionService.GetTileByIdAsync(serviceId.Value, personId, localeId, cancellationSource.Token);
            if (viewModel.ServiceDescription.IsFolder)
            {
                // A folder can point at another service. For example, folder 12 with
                // TargetServiceId 40 lists the children of 40, while a folder without a target
                // lists its own children.
                int targetServiceId = viewModel.ServiceDescription.TargetServiceId ?? serviceId.Value;
                viewModel.NestedServices = new ServicesBlockModel(PortalBlockType.Service, targetServiceId)
                    { Services = [.. await _sectionService.GetServiceCatalogLevelAsync(personId, localeId, targetServiceId, false, cancellationSource.Token)] };

                // A folder with nothing visible inside it is not shown. The person lands on the
                // plain portal instead.
                if (viewModel.NestedServices.Services.Count() == 0)
                {
                    return RedirectToAction(nameof(Index));
                }
            }

            // The service's news and combined knowledge articles are independent and are fetched
            // in parallel. Both are rendered as partial-view blocks.
            var serviceNewsTask = ForkHelper.ForkAsync(() => _newsService.GetBySectionIdAsync(serviceId.Value, cancellationSource.Token));
            var serviceKnowledgeTask = ForkHelper.ForkAsync(() => _knowledgeBaseService.GetCombinedArticlesByServiceIdAsync(serviceId.Value, PortalBlockResponse.PartialView, cancellationSource.Token));

            await Task.WhenAll(serviceNewsTask, serviceKnowledgeTask);

            viewModel.ServiceNewsBlock = new BlockModel(PortalBlockType.News, serviceId, PortalBlockResponse.PartialView)
                { Tiles = [.. await serviceNewsTask] };

            viewModel.ServiceKnowledgeBlock = new BlockModel(PortalBlockType.Knowledge, serviceId, PortalBlockResponse.PartialView)
                { Tiles = [.. await serviceKnowledgeTask] };
        }
        else
        {
            viewModel.TicketsBlock = new BlockModel(PortalBlockType.Tickets, serviceId, PortalBlockResponse.PartialView)
                { Tiles = [.. await _ticketsService.SuggestRequestersTicketsAsync(string.Empty, null, 30, 5, true, cancellationSource.Token)] };

            viewModel.AssetsBlock = new AssetBlockModel(viewModel.HasAnyUnsignedAssets, viewModel.HasAnyUnsignedDocuments, viewModel.NumberOfUnsignedDocuments)
                { Tiles = [.. await _objectsService.SuggestMyAssetsAsync(string.Empty, 30, 5, true, cancellationSource.Token)] };

            viewModel.NewsBlock = new BlockModel(PortalBlockType.News, serviceId, PortalBlockResponse.PartialView)
                { Tiles = [.. await _newsService.SuggestNewsAsync(string.Empty, 30, 5, true, cancellationSource.Token)] };

            // Despite their names, serviceKnowledgeTask fetches the requester's tickets and
            // serviceNewsTask fetches the user's assets. They feed TicketsBlock and AssetsBlock
            // below. The suggestion arguments match those used by GetMainBlockAsync, so a block
            // reloaded later shows the same selection.
            var serviceKnowledgeTask = ForkHelper.ForkAsync(() => _ticketsService.SuggestRequestersTicketsAsync(string.Empty, null, 30, 5, true, cancellationSource.Token));
            var serviceNewsTask = ForkHelper.ForkAsync(() => _objectsService.SuggestMyAssetsAsync(string.Empty, 30, 5, true, cancellationSource.Token));
            var newsTask = ForkHelper.ForkAsync(() => _newsService.SuggestNewsAsync(string.Empty, 30, 5, true, cancellationSource.Token));
            var knowledgeTask = ForkHelper.ForkAsync(() => _knowledgeBaseService.SuggestArticlesAsync(string.Empty, 30, 5, true, cancellationSource.Token));
            // All four home-page suggestion queries run concurrently. The block objects built from
            // them are assigned afterwards.
            await Task.WhenAll(serviceKnowledgeTask, serviceNewsTask, newsTask, knowledgeTask);

            viewModel.TicketsBlock = new BlockModel(PortalBlockType.Tickets, serviceId, PortalBlockResponse.PartialView)
                { Tiles = [.. await serviceKnowledgeTask] };

            // The asset block also carries the confirmation flags and the unsigned-document count
            // computed at the top of the action.
            viewModel.AssetsBlock = new AssetBlockModel(viewModel.HasAnyUnsignedAssets, viewModel.HasAnyUnsignedDocuments, viewModel.NumberOfUnsignedDocuments)
                { Tiles = [.. await serviceNewsTask] };

            viewModel.NewsBlock = new BlockModel(PortalBlockType.News, serviceId, PortalBlockResponse.PartialView)
                { Tiles = [.. await newsTask] };

            viewModel.KnowledgeBlock = new BlockModel(PortalBlockType.Knowledge, serviceId, PortalBlockResponse.PartialView)
                { Tiles = [.. await knowledgeTask] };
        }

        // The view path is given in full because the controller lives in the SD sub-namespace.
        return View("~/Views/SD/Portal/Index.cshtml", viewModel);
    }

    /// <summary>
    /// The response may be cached by the client for as long as the cache duration allows, keyed by
    /// all query values. A changed document under the same id can therefore stay stale in the
    /// browser.
    /// </summary>
    [ResponseCache(Location = ResponseCacheLocation.Client, Duration = int.MaxValue, VaryByQueryKeys = ["*"])]
    public ActionResult Background(int Id)
    {
        // The document is looked up by Id. A missing record gives 404, and a record the person may
        // not access gives 401.
        var document = tDocument.Get(Id);

        if (document == null)
        {
            return NotFound();
        }

        if (!document.HaveAccess())
        {
            return new UnauthorizedResult();
        }

        string contentType = AttachmentHelper.GetMimeType(document.sDocument, "image/png");

        // The raw bytes in oDocument are returned with the content type derived from sDocument.
        return new FileContentResult(document.oDocument, contentType);
    }

    /// <summary>
    /// Returns the catalog block for serviceId. It is either the next catalog level or the
    /// new-ticket form, depending on type. Both results are wrapped in JSON as {html, ...}, while
    /// any other type gets the empty entities partial.
    /// </summary>
    public async Task<ActionResult> GetCatalogBlockAsync(int serviceId, PortalBlockType type, int? objectId, int selectedServiceId, CancellationToken cancellationToken)
    {
        int personId = PersonPrincipal.CurrentPersonId;
        // This is the same SLA rule as in Index. Here a denied request becomes a 403 instead of a
        // redirect.
        if (!tPerson.HasAnySla(personId, serviceId) && !tPerson.HasAnySlaForTargetService(personId, serviceId))
        {
            throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessIsDenied);
        }

        var service = await _sectionService.GetTileByIdAsync(serviceId, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), cancellationToken);
        // A folder can only show its children, so a request for the Form type on a folder is
        // turned into a Service listing.
        if (service.IsFolder)
        {
            type = PortalBlockType.Service;
        }

        switch (type)
        {
            case PortalBlockType.Service:
                // The nested level is fetched with false as the fourth argument, unlike the top
                // level in Index.
                var model = new ServicesBlockModel(PortalBlockType.Service, serviceId)
                    { Services = [.. await _sectionService.GetServiceCatalogLevelAsync(PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), serviceId, false, cancellationToken)] };
                return Json(new { html = RenderPartialView("~/Views/SD/Portal/_ServicesBlock.cshtml", model, new ViewDataDictionary(ViewData)) });

            case PortalBlockType.Form:
                int localeId = PersonPrincipal.CurrentPerson.LocaleId();
                // The form model receives both the service being opened and selectedServiceId. Its
                // view model supplies the section id used to load the form sections.
                var formModel = new FormBlockModel(PortalBlockType.Form, serviceId, selectedServiceId)
                {
                    Service = await _sectionService.GetTileByIdAsync(serviceId, PersonPrincipal.CurrentPersonId, localeId, cancellationToken)
                };
                List<NewTicketFormSectionModel> sections = (await _sectionFormService.GetFormSectionsAsync(formModel.ViewModel.liHdTicketHdSectionId, localeId, cancellationToken))?.ToList();
                // The form is prepared with true as the last argument. The re-render after a
                // failed submit passes false.
                await formModel.ViewModel.PrepareFormDataAsync(localeId, sections, cancellationToken, true);
                // The service's own name for the description field replaces the default label when
                // one is configured.
                formModel.ViewModel.CustomDescriptionFieldName = await _sectionService.GetDescriptionFieldNameAsync(new[] { serviceId }, true, cancellationToken);

                // An objectId from the query pre-attaches an asset to the new ticket. The tile
                // appears whenever the object exists, but the id is placed in Objects only when
                // the person can read it.
                if (objectId.HasValue)
                {
                    tblNode objectInfo = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, objectId.Value);

                    if (objectInfo != null)
                    {
                        formModel.Node = new AssetTileModel
                        {
                            Icon = new TileIconModel
                            {
                                ImgId = objectInfo.lintIconId
                            },
                            Name = objectInfo.txtName,
                            Id = objectInfo.intNodeId
                        };
                    }

                    // Read access is granted by either object rights or the current person's node
                    // read right. The second check runs only when the first fails.
                    bool haveRigh = Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectId.Value, Mimerex.API.AM.Model.ObjectRight.Right.Read)
                        || await _currentPersonService.HaveNodeReadRightAsync(objectId.Value, cancellationToken);

                    if (haveRigh)
                    {
                        formModel.ViewModel.Objects = objectId.ToString();
                    }
                    else
                    {
                        // The error goes into ModelState, which the copied ViewDataDictionary
                        // passes on to the rendered form partial.
                        ModelState.AddModelError("Objects", Resources.Localization.DontHavePermissionToReadObject);
                    }
                }

                string html = RenderPartialView("~/Views/SD/Portal/_FormBlock.cshtml", formModel, new ViewDataDictionary(ViewData));
                string javascript = formModel.ViewModel.Javascript;
                // These values are sent to the client next to the HTML. Translation is on only
                // when the feature is activated and also enabled in the database properties, and
                // the HTML style is apostrophe-escaped and then JSON-encoded.
                var additionalVariables = new
                {
                    uploadId = formModel.ViewModel.UniqueUploadId,
                    htmlStyle = JsonConvert.SerializeObject(Global.StringLib.EscapeApostrophes(DbProperty.ServiceDesk_HtmlStyle)),
                    isAutomaticContentTranslationActivated = ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled,
                    translateMessageUrl = Mimerex.WebApp.Infrastructure.UrlHelperExtensions.DefaultAction(Url, "TranslateMessage", "Ticket"),
                    serviceLanguage = formModel.ViewModel.ServiceLanguageAbbr
                };
                // The service tile is returned as well, so the client can use its data together
                // with the form.
                return Json(new { html, javascript, additionalVariables, formModel.Service });
        }

        return PartialView("~/Views/SD/Portal/_EntitiesBlock.cshtml");
    }

    /// <summary>
    /// Reloads one of the home-page blocks that have no service context. No SLA check applies here,
    /// and an unknown type renders an empty BlockModel.
    /// </summary>
    public async Task<ActionResult> GetMainBlockAsync(PortalBlockType type, CancellationToken cancellationToken = default)
    {
        var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

        BlockModel model;
        switch (type)
        {
            case PortalBlockType.News:
                model = new BlockModel(type, response: PortalBlockResponse.PartialView)
                    { Tiles = [.. await _newsService.SuggestNewsAsync(string.Empty, 30, 5, true, cancellationSource.Token)] };
                break;

            case PortalBlockType.Knowledge:
                model = new BlockModel(type, response: PortalBlockResponse.PartialView)
                    { Tiles = [.. await _knowledgeBaseService.SuggestArticlesAsync(string.Empty, 30, 5, true, cancellationSource.Token)] };
                break;

            case PortalBlockType.Assets:
                // The assets block repeats Index's three confirmation queries one after another,
                // each with the user's node id. The asset tiles themselves are not filtered by
                // confirmation state.
                bool hasUncheckedAssets = await _assetConfirmationService.HasUserUnconfirmedAssetsAsync((Person.GetUserNodeId(PersonPrincipal.CurrentPersonId)), cancellationSource.Token);
                bool hasUncheckedDocuments = await _assetConfirmationService.HasAnyUnsignedDocumentsAsync((Person.GetUserNodeId(PersonPrincipal.CurrentPersonId)), cancellationSource.Token);

                IEnumerable<DocumentConfirmationModel> documents = await _assetConfirmationService.GetUnsignedDocumentsAsync((Person.GetUserNodeId(PersonPrincipal.CurrentPersonId)), cancellationSource.Token);
                model = new AssetBlockModel(hasUncheckedAssets, hasUncheckedDocuments, documents.Count())
                    { Tiles = [.. await _objectsService.SuggestMyAssetsAsync(string.Empty, 30, 5, true, cancellationSource.Token)] };

                break;

            case PortalBlockType.Tickets:
                model = new BlockModel(type, response: PortalBlockResponse.PartialView)
                    { Tiles = [.. await _ticketsService.SuggestRequestersTicketsAsync(string.Empty, null, 30, 5, true, cancellationSource.Token)] };
                break;

            default:
                model = new BlockModel();
                break;
        }

        return PartialView("~/Views/SD/Portal/_EntitiesBlock.cshtml", model);
    }

    /// <summary>
    /// Reloads one block of a selected service. News, Knowledge and Service first require an SLA
    /// for serviceId, and a denial is a 403. Breadcrumbs and other types skip the check.
    /// </summary>
    public async Task<ActionResult> GetSectionBlockAsync(int serviceId, PortalBlockType type, PortalBlockResponse response = PortalBlockResponse.PartialView, bool chatbot = false, CancellationToken cancellationToken = default)
    {
        var model = new BlockModel(type, serviceId, response);

        int personId = PersonPrincipal.CurrentPersonId;
        if ((type == PortalBlockType.News || type == PortalBlockType.Knowledge || type == PortalBlockType.Service)
            && !tPerson.HasAnySla(personId, serviceId) && !tPerson.HasAnySlaForTargetService(personId, serviceId))
        {
            throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessIsDenied);
        }

        List<BaseTileModel> tiles = [];
        switch (type)
        {
            case PortalBlockType.News:
                // Tiles replace the initially empty list. The model's own Tiles list is filled
                // only after the switch.
                tiles = [.. await _newsService.GetBySectionIdAsync(serviceId, cancellationToken)];
                break;

            case PortalBlockType.Knowledge:
                tiles = [.. await _knowledgeBaseService.GetCombinedArticlesByServiceIdAsync(serviceId, response, cancellationToken)];
                break;

            case PortalBlockType.Service:
                // The Service and Breadcrumbs cases return their own partials immediately and
                // never reach the entities view.
                var service = await _sectionService.GetTileByIdAsync(serviceId, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), cancellationToken);
                return PartialView("~/Views/SD/Portal/_ServiceDescriptionBlock.cshtml", service);

            case PortalBlockType.Breadcrumbs:
                ServiceBreadcrumbNavigation breadcrumbs;
                // In chatbot mode the breadcrumb ignores serviceId, which matches Index.
                if (chatbot)
                {
                    breadcrumbs = new ServiceBreadcrumbNavigation { Chatbot = true };
                }
                else
                {
                    breadcrumbs = await _sectionService.GetBreadcrumbNavigation(serviceId, PersonPrincipal.CurrentPerson.LocaleId(), PersonPrincipal.CurrentPersonId, cancellationToken);
                }
                return PartialView("~/Views/SD/Portal/_Breadcrumbs.cshtml", breadcrumbs);
        }

        if (tiles != null)
        {
            model.Tiles.AddRange(tiles);
        }

        // The response flag selects the markup. PartialView renders the inline entities block, and
        // any other value renders the same model as a modal.
        return response == PortalBlockResponse.PartialView
            ? PartialView("~/Views/SD/Portal/_EntitiesBlock.cshtml", model)
            : PartialView("~/Views/SD/Portal/_EntitiesModal.cshtml", model);
    }

    /// <summary>
    /// Sends the browser to the section's custom new-ticket URL. The URL is built by
    /// UrlHelper.Content from sHdSectionNewHdTicketUrl, with the section's iHdSectionId as values.
    /// </summary>
    public async Task<ActionResult> CustomUrlRedirect(int serviceId)
    {
        var service = await Section.GetByIdAsync(serviceId);
        return Redirect(UrlHelper.Content(service.sHdSectionNewHdTicketUrl, new { service.iHdSectionId }));
    }

    /// <summary>
    /// Validates a submitted catalog form and creates the ticket. Most validation failures return
    /// the form again as JSON with the errors in ModelState. Success returns JSON with the ticket
    /// id. The three exception types caught below are recorded and handled after the try block.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> CreateTicket(NewTicketFromCatalogViewModel viewModel, CancellationToken cancellationToken)
    {
        var model = new FormBlockModel(viewModel);
        // processState 0 means success. Values 1, 2 and 3 stand for RequiredFieldsException,
        // FormatException and ValidationException, and each is routed to the matching local
        // handler after the try.
        object exception = default;
        int processState = 0;
        int ticketId = 0;

        try
        {
            ViewBag.canUseTemplates = false;

            // A FormatException from custom columns does not stop validation. Its message becomes
            // a general error, except the CustomColumns.ModelErrorException message, which adds
            // nothing.
            try
            {
                model.PrepareCustomColumns(HttpContext, ModelState);
            }
            catch (FormatException ex)
            {
                if (!ex.Message.Equals(CustomColumns.ModelErrorException))
                {
                    ModelState.AddModelError(string.Empty, ex.Message);
                }
            }

            model.CheckRequiredColumns(HttpContext, ModelState);

            // The submitted requester must be the signed-in person, otherwise a 403 is raised.
            // That CustomHttpException is not caught here.
            if (model.ViewModel.liHdTicketUserPersonId != PersonPrincipal.CurrentPersonId)
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessIsDenied);
            }

            // With requested-for enabled, a person must be chosen. The next check requires
            // liHdTicketUserPersonId to hold requester authority.
            if (model.ViewModel.RequestedForEnabled)
            {
                if (!model.ViewModel.RequestedForSuggestionHelper.HasValue)
                {
                    ModelState.AddModelError("RequestedForSuggestionHelper", Resources.Localization.FillInThisField);
                    return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
                }
            }

            if (model.ViewModel.RequestedForEnabled)
            {
                if (model.ViewModel.RequestedForSuggestionHelper.HasValue && !tPerson.IsPersonTicketRequesterAuthority(model.ViewModel.liHdTicketUserPersonId))
                {
                    ModelState.AddModelError("RequestedForSuggestionHelper", Resources.Localization.RequesterIsNotTicketRequestAuthority);
                    return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
                }
            }

            // A request name is needed only when the section has no ticket-name template to
            // generate one.
            if (string.IsNullOrEmpty(model.ViewModel.sHdTicket) && string.IsNullOrEmpty(Ticket.GetTicketNameTemplate(model.ViewModel.liHdTicketHdSectionId)))
            {
                ModelState.AddModelError("sHdTicket", Resources.Localization.EnterRequestName);
                return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
            }

            // SLA ids below 1 count as no SLA chosen.
            if (model.ViewModel.liHdTicketSlaId < 1)
            {
                ModelState.AddModelError("liHdTicketSlaId", Resources.Localization.ChooseSla);
                return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
            }

            if (model.ViewModel.IsRequesterShared && !model.ViewModel.SharedPerson.Validate())
            {
                ModelState.AddModelError("SharedPerson.name", Resources.Localization.EnterNameAndSurname);
                return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
            }

            // Cost is validated only when present and visible. Its ValidationException is handled
            // here and never reaches the outer catch.
            if (model.ViewModel.Cost != null && model.ViewModel.Cost.Visible)
            {
                try
                {
                    model.ViewModel.Cost.TryValidate();
                }
                catch (ValidationException ex)
                {
                    ModelState.AddModelError(ex.Field, ex.Message);
                    return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
                }
            }

            // Objects is a comma-separated id list. Each entry that fails to parse or that the
            // person cannot read adds an error, and the loop keeps going. For "5,x", "x" fails the
            // parse, and 5 adds an error only if both right checks deny it.
            if (model.ViewModel.Objects != null)
            {
                foreach (string objectId in model.ViewModel.Objects.Split(','))
                {
                    // This reads as not-parsed OR (no object right AND no node read right),
                    // because && binds tighter than ||. The asynchronous node check runs only
                    // after a parsed id fails the object right.
                    if (!int.TryParse(objectId, out int id) || !Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, Mimerex.API.AM.Model.ObjectRight.Right.Read) && !await _currentPersonService.HaveNodeReadRightAsync(id, cancellationToken))
                    {
                        ModelState.AddModelError("Objects", Resources.Localization.DontHavePermissionToReadObject);
                    }
                }
            }

            // This gate collects errors left by custom columns, required columns and the object
            // checks, which do not return early themselves.
            if (!ModelState.IsValid)
            {
                return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
            }

            // The service can still reject the ticket by throwing one of the three caught
            // exceptions. ticketId then stays 0 and is not used.
            ticketId = await _ticketService.CreateTicketAsync(model.ViewModel, model.CustomColumns, cancellationToken);
        }
        catch (RequiredFieldsException ex)
        {
            exception = ex;
            processState = 1;
        }
        catch (FormatException ex)
        {
            exception = ex;
            processState = 2;
        }
        catch (ValidationException ex)
        {
            exception = ex;
            processState = 3;
        }

        return processState switch
        {
            1 => await ProcessRequiredFieldsException((RequiredFieldsException)exception),
            2 => await ProcessFormatException((FormatException)exception),
            3 => await ProcessValidationException((ValidationException)exception),
            _ => ProcessSuccessfulCreatedTicket(ticketId)
        };

        // Each missing field is mapped to the ModelState key the form uses. A tHdTicket Objects
        // column maps to "Objects.ObjectId". A custom column such as "Priority" gets both
        // "custom.Priority.Value" and "custom.Priority". Anything else maps to its column name.
        async Task<ActionResult> ProcessRequiredFieldsException(RequiredFieldsException ex)
        {
            if (ex.Fields != null && ex.Fields.Any())
            {
                foreach (var field in ex.Fields)
                {
                    if (field.sTable == "tHdTicket" && field.sColumn == "Objects")
                    {
                        ModelState.AddModelError("Objects.ObjectId", Resources.Localization.FillInThisField);
                    }
                    else if (field.sTable == "tHdTicketCust")
                    {
                        ModelState.AddModelError($"custom.{field.sColumn}.Value", Resources.Localization.FillInThisField);
                        ModelState.AddModelError($"custom.{field.sColumn}", Resources.Localization.FillInThisField);
                    }
                    else
                    {
                        ModelState.AddModelError(field.sColumn, Resources.Localization.FillInThisField);
                    }
                }
            }
            else
            {
                // Without a field list, a single summary message built from the exception is added
                // as a form-wide error.
                ModelState.AddModelError("", RequiredFieldsExtensions.GetNewTicketMessage((ex)));
            }

            return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
        }

        async Task<ActionResult> ProcessFormatException(FormatException ex)
        {
            // Same filter as the early FormatException catch: the
            // CustomColumns.ModelErrorException message is not added.
            if (!ex.Message.Equals(CustomColumns.ModelErrorException))
            {
                ModelState.AddModelError(string.Empty, ex.Message);
            }

            return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
        }

        async Task<ActionResult> ProcessValidationException(ValidationException ex)
        {
            ModelState.AddModelError(ex.Field, ex.Message);
            return await ReturnAndPrepareViewModelNewTicket(model, cancellationToken);
        }

        // Performance headers tagged with the ticket id are added to the response. The JSON
        // carries refreshGrid false, the id as href and a label of sHdTicket and
        // sHdTicketMessageTag separated by a space.
        ActionResult ProcessSuccessfulCreatedTicket(int ticketId)
        {
            PerformanceHelper.AddPerformanceHeaders(Response, Global.Performance.Models.AppOperation.OperationType.CreateTicket, [new("TicketId", ticketId)], this);

            var createdTicket = Ticket.GetById(ticketId);
            var result = new { refreshGrid = false, href = ticketId, hrefLabel = createdTicket.sHdTicket + " " + createdTicket.sHdTicketMessageTag };
            return Json(result);
        }
    }

    /// <summary>
    /// Re-renders the submitted form after a validation failure. It reloads the sections, prepares
    /// the form data with false, loads the section's script and fetches the service tile. ServiceId
    /// must have a value. The isForm flag separates this payload from the success result, which
    /// carries href instead, and it repeats the client variables built in GetCatalogBlockAsync.
    /// </summary>
    async Task<ActionResult> ReturnAndPrepareViewModelNewTicket(FormBlockModel model, CancellationToken cancellationToken)
    {
        int localeId = PersonPrincipal.CurrentPerson.LocaleId();
        List<NewTicketFormSectionModel> sections = (await _sectionFormService.GetFormSectionsAsync(model.ViewModel.liHdTicketHdSectionId, localeId, cancellationToken))?.ToList();
        await model.ViewModel.PrepareFormDataAsync(localeId, sections, cancellationToken, false);
        model.LoadJavascript(model.ViewModel.liHdTicketHdSectionId);
        model.Service = await _sectionService.GetTileByIdAsync(model.ServiceId.Value, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), cancellationToken);
        string html = RenderPartialView("~/Views/SD/Portal/_FormBlock.cshtml", model, new ViewDataDictionary(ViewData));
        string javascript = model.ViewModel.Javascript;
        var additionalVariables = new
        {
            uploadId = model.ViewModel.UniqueUploadId,
            htmlStyle = JsonConvert.SerializeObject(Global.StringLib.EscapeApostrophes(DbProperty.ServiceDesk_HtmlStyle)),
            isAutomaticContentTranslationActivated = ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled,
            translateMessageUrl = Mimerex.WebApp.Infrastructure.UrlHelperExtensions.DefaultAction(Url, "TranslateMessage", "Ticket"),
            serviceLanguage = model.ViewModel.ServiceLanguageAbbr
        };
        return Json(new { isForm = true, html, javascript, additionalVariables });
    }
}
