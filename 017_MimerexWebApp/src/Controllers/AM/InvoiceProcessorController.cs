/*
 * Creates objects from an uploaded invoice by way of AI document analysis. InvoiceAsync renders
 * the dialog for the files in a temporary store directory. LoadPreview sends the first stored
 * document to DocumentIntelligence and turns the recognised invoice lines and document info into
 * grid data. ProcessInvoice converts the edited view model into an ObjectCreationModel, creates
 * the objects and can attach the stored files. The StoreDirectoryId carried in the view model ties
 * these three calls together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AI;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Azure.AI.DocumentIntelligence;
using Microsoft.AspNetCore.Mvc;
using Azure;
using ObjectApi = Mimerex.API.AM.Object;

namespace Mimerex.WebApp.Controllers.AM
{
    /// <summary>
    /// Requires the module combination of AM and Intelligence AI.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandIntelligenceAI)]
    public class InvoiceProcessorController : Infrastructure.Controller
    {
        private readonly IObjectService objectService;
        private readonly ITemporaryDocumentsStore temporaryDocumentsStore;
        public InvoiceProcessorController(IObjectService objectService, ITemporaryDocumentsStore temporaryDocumentsStore) : base("InvoiceProcessor", AppIds.AM)
        {
            this.objectService = objectService;
            this.temporaryDocumentsStore = temporaryDocumentsStore;
        }

        public async Task<ActionResult> InvoiceAsync(Guid directoryId, int? parentObjectId, int? ticketId, System.Threading.CancellationToken cancellationToken)
        {
            // Links the action's token with the request-aborted token, so a client disconnect also
            // cancels the awaited calls.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            // The first attachment gives the file name shown in the dialog. That name is null when
            // there are no files.
            IEnumerable<IAttachment> files = temporaryDocumentsStore.ToApiAttachments(directoryId);
            InvoiceViewModel model = new InvoiceViewModel
            {
                StoreDirectoryId = directoryId,
                ParentId = parentObjectId,
                TicketId = ticketId.GetValueOrDefault(),
                FileName = files?.FirstOrDefault()?.Name
            };

            // The parent id passed in is replaced by the one the object service chooses for a new
            // object.
            model.ParentId = await objectService.GetNewObjectParentIdAsync(parentObjectId, cancellationSource.Token);

            ViewBag.HelpUrl = Help.GetUrl("ui/objects/from-document");

            return PartialView("~/Views/AM/InvoiceProcessor/_Invoice.cshtml", model);
        }

        [HttpPost]
        public async Task<ActionResult> LoadPreview(InvoiceViewModel model, System.Threading.CancellationToken cancellationToken)
        {
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            // A null model and an empty directory id both get the same "no files" reply.
            if (model == null || model.StoreDirectoryId == Guid.Empty)
            {
                return Json(new GridDataResult()
                {
                    Message = "No files found in the temporary store.",
                    Success = false
                });
            }

            Dictionary<Guid, StreamedDocument> tempDocuments = temporaryDocumentsStore.GetFiles(model.StoreDirectoryId);

            if (tempDocuments.Count <= 0)
            {
                return Json(new GridDataResult()
                {
                    Message = "No files found in the temporary store.",
                    Success = false
                });
            }

            try
            {
                // Checked before any analysis. Either an unusable service or a reached daily limit
                // gives the quota message.
                if (!DocumentIntelligence.CanBeUsed() || Assistant.IsDailyLimitExceeded())
                {
                    return Json(new GridDataResult()
                    {
                        Message = Resources.Localization.AIServiceQuotaExceeded,
                        Success = false
                    });
                }
                // Only the bytes of the first stored document are analysed.
                BinaryData binaryData = new BinaryData(tempDocuments.FirstOrDefault().Value.oDocument);
                AnalyzedDocument analyzedDocument = await DocumentIntelligence.ProcessAsync(binaryData, cancellationSource.Token);
                // A null analysis result is reported as a document that could not be loaded.
                if (analyzedDocument == null)
                {
                    return Json(new GridDataResult()
                    {
                        Message = Resources.Localization.DocumentCouldNotBeLoaded,
                        Success = false
                    });
                }

                // The recognised invoice lines and the document-level info are combined into a
                // single grid result.
                IEnumerable<InvoiceTemplate> model1 = await InvoiceProcessor.ProcessFileAsync(analyzedDocument, cancellationSource.Token);
                AMDocumentsModel model2 = InvoiceProcessor.LoadDocumentInfo(analyzedDocument);
                var resultModel = GridDataResult.GetModelFromInvoiceModel(model1, model2);
                return Json(resultModel);
            }
            catch (Exception ex)
            {
                return Json(new GridDataResult()
                {
                    Message = ex.Message ?? "",
                    Success = false
                });
            }
        }

        /// <summary>
        /// Takes the model from the JSON body, not from form fields.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> ProcessInvoice([FromBody] InvoiceViewModel model, System.Threading.CancellationToken cancellationToken)
        {
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            if (model == null || model.StoreDirectoryId == Guid.Empty)
            {
                return Json(new { success = false, message = "Invalid model or directory ID." });
            }

            try
            {
                ObjectsToCreateFromInvoice ObjectsToCreateFromInvoice = model.ToProcessModel();
                ObjectCreationModel objectCreation = new ObjectCreationModel
                {
                    NewObjectType = NewObjectType.FromInvoice,
                    ParentObjectId = model.ParentId,
                    TicketId = model.TicketId,
                    InvoiceCreationModel = ObjectsToCreateFromInvoice
                };

                // With LoadDocument set, every stored file is attached to the document info. An
                // empty store stops the creation before any object is made.
                if (model.LoadDocument)
                {
                    var tempDocuments = temporaryDocumentsStore.ToApiAttachments(model.StoreDirectoryId);
                    if (tempDocuments.Count() == 0)
                    {
                        return Json(new { success = false, message = "No files found in the temporary store." });
                    }

                    objectCreation.InvoiceCreationModel.DocumentInfo.AttachmentsList = tempDocuments.Select(file => new AttachmentModel(file));
                }

                // Creation uses the parent and ticket from the posted model.
                var objectIds = await ObjectApi.CreateAsync(objectCreation, cancellationSource.Token);
                // Records the parent as the person's last creation target, or 0 when there is no
                // parent.
                CurrentUserSettings.AMLastCreatedObjectIn.Value = model.ParentId ?? 0;
                // Reports how many ids were returned and the first of them. Both values are null
                // when the API returns null.
                return Json(new { success = true, createdObjectsCount = objectIds?.Count(), createdObjectId = objectIds?.FirstOrDefault() });
            }
            catch (Exception ex)
            {
                // Any failure is returned as JSON with the exception's message after a fixed
                // prefix.
                return Json(new { success = false, message = "Error processing invoice: " + ex.Message });
            }
        }

    }
}
