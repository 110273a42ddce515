/*
 * Runs the asset-management print workflow: the print options page, an HTML preview, PDF
 * generation, and download of stored PDF documents. Index builds the options model through
 * objectPrintService. PrintPreview turns the posted template JSON into a template object, saves
 * profile choices, draws a document number and asks apiObjectPrintService for the report HTML and
 * XML. If that call fails, the options page is shown again. GeneratePdf converts the posted model
 * to PDF and sends a message through electronicHandoverService. CheckRequired lets the client
 * validate a chosen template first.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Mimerex.API.AM.Model.Print;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.AM.Objects;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ObjectsPrintModel = Mimerex.WebApp.Models.AM.Objects.ObjectsPrintModel;
using ApiObjectsPrintModel = Mimerex.API.AM.Model.Print.ObjectsPrintModel;

namespace Mimerex.WebApp.Controllers.AM
{
    [AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class PrintController : Infrastructure.Controller
    {
        private readonly IObjectPrintService objectPrintService;
        private readonly IElectronicHandoverService electronicHandoverService;
        private readonly IDocumentRepository documentRepository;
        /// <summary>
        /// The API-layer print service assembles reports, converts HTML to PDF, stores label HTML
        /// and runs the required-field check. The web-layer objectPrintService above builds the
        /// options model, saves profile choices and hands out sequence numbers.
        /// </summary>
        private readonly API.AM.Service.Interfaces.IObjectPrintService apiObjectPrintService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public PrintController
        (
            IObjectPrintService objectPrintService,
            IElectronicHandoverService electronicHandoverService,
            IDocumentRepository documentRepository,
            API.AM.Service.Interfaces.IObjectPrintService apiObjectPrintService,
            ICommandsWrapperService commandsWrapperService
        ) : base("objects", Models.AppIds.AM)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.objectPrintService = objectPrintService;
            this.electronicHandoverService = electronicHandoverService;
            this.documentRepository = documentRepository;
            this.apiObjectPrintService = apiObjectPrintService;
        }

        public ActionResult Index(string ids, bool isPopup)
        {
            var objectsPrintModel = objectPrintService.GetObjectPrintModel(ids, isPopup);
            ViewBag.IsPopup = isPopup;
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/print");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.PrintPreview);

            return PartialView("~/Views/AM/Print/_Print.cshtml", objectsPrintModel);
        }

        [HttpPost]
        public ActionResult PrintPreview(ObjectsPrintModel printModel)
        {
            // SelectedTemplate arrives as a JSON string. It must be deserialized here, before the
            // profile, sequence and type checks below read SelectedPrintReportTemplate.
            printModel.SelectedPrintReportTemplate = JsonConvert.DeserializeObject<PrintReportTemplateInfo>(printModel.SelectedTemplate);
            // The flag tells the service whether the chosen option is an asset label template.
            objectPrintService.SaveLastSelectedTemplateIdToProfile(printModel, printModel.PrintOption == PrintOption.AssetLabelTemplate);
            objectPrintService.SaveLastSelectedDocumentFolderId(printModel);
            // The sequence is asked for a number with GenerateNewDocument as posted. The flag is
            // only cleared afterwards, so this call still sees the client's value.
            printModel.DocumentNumber = objectPrintService.GetNextSequenceValue(printModel.GenerateNewDocument, printModel.SelectedPrintReportTemplate.SequenceId, printModel.DocumentNumber);

            // Only document, transfer-list-with-signature and e-handover templates keep
            // GenerateNewDocument. For example, an asset label template posted with the flag set
            // ends with it false.
            if (printModel.SelectedPrintReportTemplate.Type != ApiObjectsPrintModel.PrintTemplateType.DocumentTemplate
                && printModel.SelectedPrintReportTemplate.Type != ApiObjectsPrintModel.PrintTemplateType.TransferListWithSignatureTemplate
                && printModel.SelectedPrintReportTemplate.Type != ApiObjectsPrintModel.PrintTemplateType.EHandoverTemplate)
            {
                printModel.GenerateNewDocument = false;
            }

            var viewModel = new PrintObjectPreviewViewModel(printModel);

            // All three conditions must hold: electronic-handover confirm type, one of the three
            // document-producing template types, and at least one activated feature.
            // ElectronicHandover with an EHandoverTemplate and only inventory audits activated
            // gives true. The same with an asset label template gives false.
            var isActiveAspireForPrint = printModel.TransferConfirmTypeId == (int)ApiObjectsPrintModel.TransferConfirmType.ElectronicHandover
                && (printModel.SelectedPrintReportTemplate.Type == ApiObjectsPrintModel.PrintTemplateType.DocumentTemplate
                    || printModel.SelectedPrintReportTemplate.Type == ApiObjectsPrintModel.PrintTemplateType.TransferListWithSignatureTemplate
                    || printModel.SelectedPrintReportTemplate.Type == ApiObjectsPrintModel.PrintTemplateType.EHandoverTemplate)
                && (ActivationHelper.IsElectronicHandoverFormsActivated || ActivationHelper.IsAMAutopilotActivated || ActivationHelper.IsInventoryAuditsActivated);

            try
            {
                (viewModel.Html, viewModel.XmlInfo) = apiObjectPrintService.AssemblePrintReport(printModel.ToApiModel(), isActiveAspireForPrint);
            }
            catch (Exception ex)
            {
                // The exception message becomes a model error. The options partial is then rebuilt
                // from NodeIds, so the user goes back to the options form instead of seeing a
                // half-built preview.
                ModelState.AddModelError(string.Empty, ex.Message);
                var objectsPrintModel = objectPrintService.GetObjectPrintModel(printModel.NodeIds, printModel.IsPopup);
                ViewBag.IsPopup = printModel.IsPopup;
                // Only this error path sets NoBreadcumberNavigation.
                ViewBag.NoBreadcumberNavigation = printModel.IsPopup;
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/print");
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.PrintPreview);
                return PartialView("~/Views/AM/Print/_Print.cshtml", objectsPrintModel);
            }

            // A result of -1 (no closing head tag) or 0 skips the insertion. Otherwise the
            // stylesheet link goes just before "</head>", so it is inside the head of the
            // previewed document.
            int cssLinkIndex = viewModel.Html.IndexOf("</head>");
            if (cssLinkIndex > 0)
            {
                viewModel.Html = viewModel.Html.Insert(cssLinkIndex, " <link href='" + Url.Content("~/css/components/print-preview-iframe.css") + "' rel='stylesheet'> ");
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/print/preview");
            // The preview's navigation commands also depend on the model's transfer confirm type,
            // unlike the options page.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ObjectPrintPreview, viewModel.TransferConfirmType);

            return View("~/Views/AM/Print/PrintPreview.cshtml", viewModel);
        }

        [HttpGet]
        public ActionResult AssetLabelPreview()
        {
            return PartialView("~/Views/AM/Print/AssetLabelPreview.cshtml");
        }

        [HttpPost]
        public ActionResult GeneratePdf(GeneratePdfModel model)
        {
            // CreatorId is always overwritten with the signed-in person, whatever the client
            // posted.
            model.CreatorId = PersonPrincipal.CurrentPersonId;

            // The PDF is produced before the handover message is sent and before any label HTML is
            // saved.
            byte[] fileContent = apiObjectPrintService.HtmlToPdfConverter(model);

            bool messageSent = electronicHandoverService.SendMessage(model);

            if (model.PrintTemplateType == ApiObjectsPrintModel.PrintTemplateType.AssetLabelTemplate)
                apiObjectPrintService.SaveAssetLabelsHtmlToDb(model, model.CreatorId);

            // The id is whatever GeneratedDocumentId holds after the calls above. The PDF bytes
            // travel inside the JSON as a base64 string.
            return Json(new { id = model.GeneratedDocumentId, messageSent, data = Convert.ToBase64String(fileContent) });
        }

        [HttpGet]
        public FileResult GetFile(int documentId)
        {
            // Documents are matched on the AMDocumentId column, and the first one the current user
            // has access to is returned.
            var document = documentRepository
                .GetDocumentsByColumnName("AMDocumentId", documentId)
                .Where(x => x.HaveAccess())
                .FirstOrDefault();

            // A missing document and an inaccessible one give the same 404 response.
            if (document == null)
                throw new CustomHttpException(HttpStatusCode.NotFound, string.Format(Localization.DocumentDoesntExist, documentId));

            string contentType = "application/pdf";

            // Inline disposition lets the browser show the PDF instead of downloading it. The
            // stored name is quoted and encoded into the header.
            var contentDisposition = new Microsoft.Net.Http.Headers.ContentDispositionHeaderValue("inline");
            contentDisposition.SetHttpFileName(document.sDocument);
            Response.Headers.Append("Content-Disposition", contentDisposition.ToString());

            // The content type is fixed to PDF whatever the stored bytes are.
            return File(document.oDocument, contentType);
        }

        public ActionResult GeneratePdfLoadingScreen()
        {
            return PartialView("~/Views/AM/Print/_GeneratePdfLoading.cshtml");
        }

        public ActionResult PrintSuccessful(ApiObjectsPrintModel.TransferConfirmType transferConfirmType, bool messageSent)
        {
            return View("~/Views/AM/Print/PrintSuccessful.cshtml", new PrintSuccessfulViewModel(transferConfirmType, messageSent));
        }

        public ActionResult Signature()
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/print/preview/sign");
            return PartialView("~/Views/AM/Print/_Signature.cshtml");
        }

        [HttpPost]
        public async Task<JsonResult> CheckRequired(ObjectsPrintModel printModel)
        {
            // The template is deserialized only when the binder has not already filled it. With an
            // empty SelectedTemplate and no template, the response is checkResult 0 and a null
            // label text.
            if (!string.IsNullOrEmpty(printModel.SelectedTemplate) && printModel.SelectedPrintReportTemplate == null)
                printModel.SelectedPrintReportTemplate = JsonConvert.DeserializeObject<PrintReportTemplateInfo>(printModel.SelectedTemplate);

            int checkResult = 0;

            if (printModel.SelectedPrintReportTemplate != null
                && printModel.SelectedPrintReportTemplate.Type == ApiObjectsPrintModel.PrintTemplateType.AssetLabelTemplate)
            {
                // Only asset label templates go to the API check, and its result is cast to int.
                // Every other template type reports 0.
                checkResult = (int)await apiObjectPrintService.CheckRequired(printModel.ToApiModel());
            }

            // The null-conditional gives null when no template is selected. The localized name is
            // then fetched only when the template has a barcode source property kind.
            int? sourcePropertyKindId = printModel.SelectedPrintReportTemplate?.BarcodeSourcePropertyKindId;
            string sourcePropertyKindLocalizedText = null;

            if (sourcePropertyKindId != null)
                sourcePropertyKindLocalizedText = objectPrintService.GetPropertyLocalizedName(sourcePropertyKindId);

            return Json(new
            {
                checkResult,
                sourcePropertyKindLocalizedText
            });
        }
    }
}
