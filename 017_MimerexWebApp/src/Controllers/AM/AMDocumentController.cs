/*
 * ASP.NET Core MVC controller for documents in the AM module. It creates and edits documents,
 * builds the document detail page from several separate GET calls (header, command bar, tab
 * counts, tab content), and links or unlinks licenses, objects, URL links and uploaded files. It
 * also suggests documents for autocomplete. Most actions first ask the document service whether
 * the current person may read or modify the document. If not, they return 403 or throw a forbidden
 * exception before doing any work. Popup forms answer Json(1) on success, or re-render their
 * partial view carrying model errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;

using Mimerex.Global;

using Mimerex.WebApp;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.AM
{
    /// <summary>
    /// The custom attribute sets the role and module combination for every action here. The
    /// per-document read or modify checks inside the actions come on top of it.
    /// </summary>
    [AccessAuthorize(Roles = "CanReadDocumentFolder", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class AMDocumentController : Mimerex.WebApp.Infrastructure.Controller
    {
        /// <summary>
        /// Dependencies are injected through the constructor and only read afterwards. The document
        /// and object-property repositories are handed to the popup models' Execute methods rather
        /// than used directly.
        /// </summary>
        private readonly IAMDocumentService amDocumentService;
        private readonly IDocumentRepository documentRepository;
        private readonly IObjectPropertyRepository objectPropertyRepository;
        private readonly ITemporaryDocumentsStore temporaryDocumentsStore;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IPrintReportTemplatesService printReportTemplatesService;
        private readonly IDocumentFolderService documentFolderService;
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// The base controller receives the section name "Documents" and the Admin application id.
        /// The constructor itself only stores the services.
        /// </summary>
        public AMDocumentController(
            IAMDocumentService amDocumentService,
            IDocumentRepository documentRepository,
            IObjectPropertyRepository objectPropertyRepository,
            ITemporaryDocumentsStore temporaryDocumentsStore,
            ICurrentPersonService currentPersonService,
            IPrintReportTemplatesService printReportTemplatesService,
            IDocumentFolderService documentFolderService,
            ICommandsWrapperService commandsWrapperService) : base("Documents", Mimerex.WebApp.Models.AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.amDocumentService = amDocumentService;
            this.documentRepository = documentRepository;
            this.objectPropertyRepository = objectPropertyRepository;
            this.temporaryDocumentsStore = temporaryDocumentsStore;
            this.currentPersonService = currentPersonService;
            this.printReportTemplatesService = printReportTemplatesService;
            this.documentFolderService = documentFolderService;
        }

        /// <summary>
        /// Edit form. ids is a comma-separated list: empty means a new document, one id means a
        /// single edit, and several ids mean a bulk edit. For existing documents, every id must be
        /// modifiable, and a single refusal rejects the whole request. For a new document, the
        /// person must instead be able to change at least one document folder.
        /// </summary>
        public ActionResult Edit(string ids, string objectIds = null, int? licenseId = null)
        {
            var idList = ids.ToIntList(',');
            if (idList.Any())
            {
                foreach (int id in idList)
                {
                    if (!this.amDocumentService.CanModify(id, PersonPrincipal.CurrentPersonId))
                    {
                        throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
                    }
                }
            }
            else if (!documentFolderService.CanUserChangeAnyDocumentFolder())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }
            var model = new DocumentEditViewModel(ids, amDocumentService, printReportTemplatesService);
            if (!string.IsNullOrEmpty(objectIds))
            {
                // objectIds arrives as a JSON array and is flattened into a comma-separated string
                // for the view. For example, "[3,7]" becomes "3,7". A value that is not a JSON
                // integer array makes the deserializer throw.
                model.Objects = string.Join(",", Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<int>>(objectIds));
            }
            model.LicenseId = licenseId;
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);
            // The help link points to the edit page when ids were given, and to the new-document
            // page otherwise.
            ViewBag.HelpUrl = idList.Any() ? Help.GetUrl("ui/documents/document/edit") : Help.GetUrl("ui/documents/new-document");
            return View("~/Views/AM/Document/Edit.cshtml", model);
        }
        /// <summary>
        /// The permission checks from the GET action are repeated because the posted Ids field
        /// comes from the client and may differ from what the form was opened with.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(DocumentEditViewModel viewModel)
        {
            var idList = viewModel.Ids.ToIntList(',');
            if (idList.Any())
            {
                foreach (int id in idList)
                {
                    if (!this.amDocumentService.CanModify(id, PersonPrincipal.CurrentPersonId))
                    {
                        throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
                    }
                }
            }
            else if (!documentFolderService.CanUserChangeAnyDocumentFolder())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }

            // Field validation runs only for a new document or a single one. A bulk edit such as
            // Ids "4,9" goes straight to saving without the name and id-number checks.
            if (!idList.Any() || idList.Count() == 1)
            {
                bool isValid = true;
                // With the null-conditional operator a null Name yields a null length, so the
                // comparison is false and a missing name passes this check. The same holds for
                // ExternalIdNumber below.
                if (viewModel.Name?.Length > 255)
                {
                    isValid = false;
                    ModelState.AddModelError("Name", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
                }
                if (viewModel.ExternalIdNumber?.Length > 255)
                {
                    isValid = false;
                    ModelState.AddModelError("ExternalIdNumber", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
                }
                // At least one of IdNumber or Name must be filled, unless the id number is
                // generated automatically. Both fields get the same error so the form highlights
                // each of them.
                if (string.IsNullOrEmpty(viewModel.IdNumber) && string.IsNullOrEmpty(viewModel.Name) && !viewModel.IsIdNumberGenerated)
                {
                    isValid = false;
                    ModelState.AddModelError("IdNumber", Resources.Localization.FillAtLeastOneField);
                    ModelState.AddModelError("Name", Resources.Localization.FillAtLeastOneField);
                }
                // Before redisplaying the form, the action rebuilds the type list, the folder list
                // and, when licenses were posted, their initial values. The view needs these, and
                // they are recomputed from the services here.
                if (!isValid)
                {
                    if (string.IsNullOrEmpty(viewModel.Ids))
                    {
                        ViewBag.HelpUrl = Help.GetUrl("ui/documents/new-document");
                    }
                    else
                    {
                        ViewBag.HelpUrl = Help.GetUrl("ui/documents/document/edit");
                    }

                    viewModel.TypeList = viewModel.GetTypeList(amDocumentService);
                    viewModel.DocumentFolderList = viewModel.GetDocumentFolderList(printReportTemplatesService);
                    if (viewModel.Licenses != null)
                    {
                        viewModel.InitialLicenses = viewModel.GetLicenseInitialValues().ToList();
                    }
                    ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);
                    ViewBag.IsPopup = viewModel.IsPopup;
                    return View("~/Views/AM/Document/Edit.cshtml", viewModel);
                }

            }            
            // The view model is converted to the API model and saved. CreateOrUpdate returns the
            // document id used in both redirects below.
            var model = viewModel.GetFromViewModel();
            int id1 = AMDocument.CreateOrUpdate(model);
            if (viewModel.IsPopup)
            {
                // An empty Ids list on the saved model means a new document was created. The popup
                // target receives that as createNode, along with the id of the saved node.
                bool isNodeCreation = model.Ids.ToIntList(',').Count == 0;
                return RedirectToAction("Index", "PopupEmpty", new { nodeId = id1, popup = "documentsHelper", createNode = isNodeCreation });
            }
            else
            {
                return RedirectToAction("Index", "AMDocument", new { id = id1 });
            }
        }        
        /// <summary>
        /// Returns the link form with an empty string as its model. Apart from the class attribute,
        /// no per-document check applies here.
        /// </summary>
        public ActionResult AddLink()
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/documents/document/add-link");
            return PartialView("~/Views/AM/Document/_AddLink.cshtml", string.Empty);
        }
        /// <summary>
        /// id may be null, and the read check runs only when an id is present. AJAX requests get
        /// just the detail fragment, while normal requests get the full page layout.
        /// </summary>
        public ActionResult Index(int? id, string tab = "general")
        {
            if (id != null && !this.amDocumentService.CanRead(id.Value, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedToNode, id));
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/documents/document");
            var model = new AMDocumentDetailModel(id, tab, this.amDocumentService);
             
            if (IsAjaxRequest)
                return PartialView("~/Views/Shared/Detail/_Detail.cshtml", model);
            else
                return View("~/Views/Shared/Detail/Index.cshtml", model);
        }
        
          /// <summary>
          /// Builds the command bar for the current tab. The DocumentsHelper is loaded from the
          /// document's detail info and marked as selected so the commands can act on it.
          /// </summary>
          [HttpGet]
        public ActionResult GetDetailCommands(int id, string tab = "general")
        {
            if (!this.amDocumentService.CanRead(id, PersonPrincipal.CurrentPersonId))
            {
                return StatusCode(403);
            }
            var helper = new DocumentsHelper { Selected = true };
            helper.LoadFromModel(new AMDocumentDetailInfoModel(id, this.amDocumentService, true));
            var model = new AMDocumentHeaderDetailModel(this.amDocumentService);
            model.LoadHeader(id, tab);
            // The header model decides the active tab after loading, and that resolved value, not
            // the requested one, chooses the command set.
            tab = model.ActiveTab;

            CommandsWrapper commands;
            switch (tab)
            {
                case "attachments":
                    commands = this.commandsWrapperService.SetCommands(CommandsForPage.DocumentsDetailAttachments, helper);
                    break;

                case "objects":
                    commands = this.commandsWrapperService.SetCommands(CommandsForPage.DocumentsDetailObjects, helper);
                    break;

                case "licenses":
                    commands = this.commandsWrapperService.SetCommands(CommandsForPage.DocumentsDetailLicenses, helper);
                    break;
                // "general" and any unrecognised tab name fall back to the plain document detail
                // commands.
                case "general":
                default:
                    commands = this.commandsWrapperService.SetCommands(CommandsForPage.DocumentDetail, helper);
                    break;
            }
            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", commands);
        }
        
        /// <summary>
        /// Returns only the header fragment. Unlike Index, a denied read here returns a bare 403
        /// status instead of throwing.
        /// </summary>
        [HttpGet]
        public ActionResult GetDetailHeader(int id, string tab = "general")
        {
            if (!this.amDocumentService.CanRead(id, PersonPrincipal.CurrentPersonId))
            {
                return StatusCode(403);
            }
            var model = new AMDocumentHeaderDetailModel(this.amDocumentService);
            model.LoadHeader(id, tab);

            return PartialView("~/Views/Shared/Detail/_DetailHeader.cshtml", model);
        }

        /// <summary>
        /// Returns tab badge counts as a JSON object keyed by tab name. With tab null all three
        /// counts are computed; with "objects" only that key is present; any other tab name yields
        /// an empty object. The awaits run one after another.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> GetTabCountsAsync(int id, string tab = null)
        {
            if (!this.amDocumentService.CanRead(id, PersonPrincipal.CurrentPersonId))
            {
                return StatusCode(403);
            }

            var counts = new Dictionary<string, int>();

            if (tab == null || tab == "attachments")
            {
                counts["attachments"] = await this.amDocumentService.GetAttachmentCountForDocumentAsync(id);
            }
            if (tab == null || tab == "objects")
            {
                counts["objects"] = await this.amDocumentService.GetObjectCountForDocumentAsync(id);
            }
            if (tab == null || tab == "licenses")
            {
                // The license count is the only count that also receives the current person's id.
                counts["licenses"] = await this.amDocumentService.GetLicenseCountForDocumentAsync(id, PersonPrincipal.CurrentPersonId);
            }

            return Json(counts);
        }

        /// <summary>
        /// Loads the content of one tab. The model picks both the partial view path and the model
        /// the view renders.
        /// </summary>
        [HttpGet]
        public ActionResult GetDetailContent(int id, string tab = "general")
        {
            if (!this.amDocumentService.CanRead(id, PersonPrincipal.CurrentPersonId))
            {
                // AJAX callers get an inline placeholder so the tab area shows a message instead
                // of failing. Direct requests get the forbidden exception.
                if (IsAjaxRequest)
                    return Content($"<div class=\"detail-no-content\">{Resources.Localization.AccessDeniedToViewDocument}</div>");
                else
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedToNode, id));
            }

            var model = new AMDocumentDetailContentModel();
            model.LoadDetail(id, tab, amDocumentService, printReportTemplatesService);

            return PartialView(model.TabDetail.Path, model.TabDetail);
        }

        /// <summary>
        /// Opens the add-license popup for document id. The caller must be allowed to modify that
        /// document.
        /// </summary>
        public ActionResult AddLicense(int id)
        {
            if (!this.amDocumentService.CanModify(id, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/documents/document/add-license");
            var model = new AMDocumentAddLicenseModel(id);
            return PartialView("~/Views/AM/Document/Detail/_AddLicense.cshtml", model);
        }
        /// <summary>
        /// The submitted Licenses value must be non-empty. When it is valid, Execute links the
        /// licenses through the repositories and the popup receives Json(1). Any exception from
        /// Execute is shown as a form-level error, and the partial view is re-rendered so the popup
        /// stays open.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddLicense(AMDocumentAddLicenseModel model)
        {
            if (!this.amDocumentService.CanModify(model.Id, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }
            
            ViewBag.HelpUrl = Help.GetUrl("ui/documents/document/add-license");
            try
            {
                if (string.IsNullOrEmpty(model.Licenses))
                {
                    ModelState.AddModelError("Licenses", Resources.Localization.FillInThisField);
                }
                if (ModelState.IsValid)
                {
                    model.Execute(documentRepository, objectPropertyRepository);
                    return Json(1);
                }
                else
                {
                    return PartialView("~/Views/AM/Document/Detail/_AddLicense.cshtml", model);
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                return PartialView("~/Views/AM/Document/Detail/_AddLicense.cshtml", model);
            }
        }

        /// <summary>
        /// Opens the add-object popup for document id under the same modify check as the other add
        /// actions.
        /// </summary>
        public ActionResult AddObject(int id)
        {
            if (!this.amDocumentService.CanModify(id, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/documents/document/add-object");
            var model = new AMDocumentAddObjectModel(id);
            return PartialView("~/Views/AM/Document/Detail/_AddObject.cshtml", model);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddObject(AMDocumentAddObjectModel model)
        {
            if (!this.amDocumentService.CanModify(model.Id, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/documents/document/add-object");
            try
            {
                if (string.IsNullOrEmpty(model.Objects))
                {
                    // The error key is "Objects.ObjectId" rather than "Objects", so the message
                    // attaches to the object field inside the partial view.
                    ModelState.AddModelError("Objects.ObjectId", Resources.Localization.FillInThisField);
                }
                if (ModelState.IsValid)
                {
                    model.Execute(documentRepository, objectPropertyRepository);
                    return Json(1);
                }
                else
                {
                    return PartialView("~/Views/AM/Document/Detail/_AddObject.cshtml", model);
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                return PartialView("~/Views/AM/Document/Detail/_AddObject.cshtml", model);
            }
        }
        
        /// <summary>
        /// Removes the given object links from the document. A denied modify check throws with the
        /// removal message instead of the edit message.
        /// </summary>
        [HttpPost]

        public ActionResult DeleteObject(int id, IEnumerable<int> objectIds)
        {
            if (!this.amDocumentService.CanModify(id, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeRemoved));
            }
            this.amDocumentService.RemoveObjectLinks(id, objectIds, PersonPrincipal.CurrentPersonId);
            return Json(1);
        }
        [HttpPost]

        public ActionResult DeleteLicense(int id, IEnumerable<int> licenseIds)
        {
            if (!this.amDocumentService.CanModify(id, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeRemoved));
            }
            this.amDocumentService.RemoveLicenseLinks(id, licenseIds);
            return Json(1);
        }
        /// <summary>
        /// Opens the popup for adding a URL link attachment to document id.
        /// </summary>
        public ActionResult AddLinkDetail(int id)
        {
            if (!this.amDocumentService.CanModify(id, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/documents/document/add-link");
            var model = new AMDocumentAddLinkAttachmentModel(id);
            return PartialView("~/Views/AM/Document/Detail/_AddLink.cshtml", model);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddLinkDetail(AMDocumentAddLinkAttachmentModel model)
        {
            // URLs are limited to 255 characters. An empty URL only triggers the required-field
            // error, because its length 0 does not exceed the limit, and a null URL skips the
            // length check entirely.
            int maxLengthURL = 255;
            if (!this.amDocumentService.CanModify(model.Id, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/documents/document/add-link");
            try
            {
                if (string.IsNullOrEmpty(model.URL))
                {
                    ModelState.AddModelError("URL", Resources.Localization.FillInThisField);
                }
                if (model.URL?.Length > maxLengthURL)
                {
                    ModelState.AddModelError("URL", Resources.Localization.LinkAttachmentIsTooBig);
                }

                if (ModelState.IsValid)
                {
                    model.Execute(documentRepository);
                    return Json(1);
                }
                else
                {
                    return PartialView("~/Views/AM/Document/Detail/_AddLink.cshtml", model);
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                return PartialView("~/Views/AM/Document/Detail/_AddLink.cshtml", model);
            }
        }
        /// <summary>
        /// uniqueId identifies a batch of files held in the temporary document store. Those files
        /// are converted to attachments and added to the document. When the batch is empty nothing
        /// is saved, yet the response is still Json(1).
        /// </summary>
        public ActionResult AddFileDetail(int id, Guid uniqueId)
        {
            if (!this.amDocumentService.CanModify(id, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }
            IEnumerable<IAttachment> attachments = temporaryDocumentsStore.ToApiAttachments(uniqueId);
            if (attachments.Any())
            {
                AMDocumentAddFileAttachmentModel.Execute(id, attachments, documentRepository, objectPropertyRepository);
            }
            return Json(1);
        }

        /// <summary>
        /// Autocomplete endpoint. A "suggestion" request returns at most 50 matches, each mapped
        /// from a dynamic item's Id, Name and Type. A "value" request returns an empty list, and
        /// any other Type is answered with 400 Bad Request.
        /// </summary>
        [HttpPost]
        public JsonResult Suggest(SuggestQueryModel model, AddDocumentType addDocumentType)
        {
            if (model.Type == "suggestion")
            {
                var documents = amDocumentService.SuggestDocument(model.Query, addDocumentType);
                var vm = new List<SuggestDocumentModel>();
                foreach (dynamic item in documents.Take(50))
                {
                    vm.Add(new SuggestDocumentModel(item.Id, item.Name, item.Type));
                }
                return Json(vm);
            }
            else if (model.Type == "value")
            {
                return Json(new List<SuggestDocumentModel>());
            }
            else
            {
                throw new Mimerex.WebApp.Infrastructure.CustomHttpException(System.Net.HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
            }
        }
      
        /// <summary>
        /// Opens the dialog for linking an existing document. A non-empty objectIds list selects
        /// object mode, and otherwise license mode is used with licenseId. Whether the person can
        /// change any folder is passed to the view, and the help link follows the chosen mode.
        /// </summary>
        [HttpPost]        
        public ActionResult LinkDocumentPost(IEnumerable<int> objectIds, int? licenseId)
        {
            LinkDocumentViewModel model;
            bool canUserChangeFolder = documentFolderService.CanUserChangeAnyDocumentFolder();
            if (objectIds != null && objectIds.Any())
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/attachments/add-document");
                model = new LinkDocumentViewModel(objectIds, null, ViewModels.AddDocumentType.Object, canUserChangeFolder);
            }
            else
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/add-document");
                model = new LinkDocumentViewModel(null, licenseId, ViewModels.AddDocumentType.License, canUserChangeFolder);
            }
            

            return PartialView("~/Views/AM/Document/_AddDocument.cshtml", model); 
        }

        /// <summary>
        /// Links the chosen document to objects or to one license. A missing DocumentId redisplays
        /// the dialog with an error and the help link for its mode. Once a document is chosen, the
        /// person must be able to modify it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LinkDocument(LinkDocumentViewModel model)
        {
            if (!model.DocumentId.HasValue)
            {
                ModelState.AddModelError("DocumentId", Resources.Localization.FillInThisField);

                if (model.AddDocumentType == ViewModels.AddDocumentType.Object)
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/attachments/add-document");
                }
                else
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/software/software-licenses/software-license/add-document");
                }

                
                return PartialView("~/Views/AM/Document/_AddDocument.cshtml", model);
            }

            if (!this.amDocumentService.CanModify(model.DocumentId.Value, PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.CannotBeEdited));
            }

            try
            {
                if (model.AddDocumentType == ViewModels.AddDocumentType.Object)
                {
                    // In object mode the object ids arrive as a JSON string in ObjectIdsJson and
                    // are deserialized before linking.
                    model.ObjectIds = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<int>>(model.ObjectIdsJson);

                    AMDocument
                     .LinkObjects(model.DocumentId.Value, model.ObjectIds);
                }
                else
                {
                    AMDocument
                     .LinkLicenses(model.DocumentId.Value, new List<int>() { model.LicenseId.Value });
                }

                // Success and failure here are both JSON objects with an error flag. This differs
                // from the Json(1) used by the popup actions above. An InvalidOperationException
                // is returned as a message instead of propagating.
                return Json(new { error = false });
            }
            catch (InvalidOperationException ex)
            {
                return Json(new { error = true, message = ex.Message });
            }
        }
    }
}
