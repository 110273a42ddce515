/*
 * Serves HTTP endpoints for document attachments. It uploads files into a temporary store keyed by
 * a batch GUID, downloads and removes those temporary files, and reads, removes and thumbnails
 * stored tDocument records. Uploads are buffered in memory streams and added to
 * ITemporaryDocumentsStore. The response holds URLs that point back at the Temporary and
 * RemoveTemporary actions, so a client later fetches or discards each file by batch id and handle.
 * Template uploads also inspect .rep and .htm/.html content through IPrintReportTemplateService to
 * infer a template type and page settings; UploadPrintReportTemplates then inserts a
 * PrintReportTemplate and saves the batch's files as its attachments inside one transaction.
 * Actions on stored documents load a tDocument, answer 404 both when it is missing and when
 * HaveAccess fails, and read the bytes from the file path when none are held in memory.
 */
using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static Mimerex.WebApp.Infrastructure.UrlHelper;

namespace Mimerex.WebApp.Controllers.Common
{
    /// <summary>
    /// Every action here requires the SDorAM module combination; GetLogo overrides authorization
    /// and then applies the same requirement again on itself.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class DocumentController : Infrastructure.Controller
    {
        /// <summary>
        /// Holds uploaded files between requests, grouped by a batch GUID (uniqueId) and addressed
        /// inside a batch by the per-file GUID handle that Add returns.
        /// </summary>
        private readonly ITemporaryDocumentsStore temporaryDocumentsStore;
        private readonly ITenantLogService tenantLogService;
        /// <summary>
        /// Reads template file contents, infers template types and validates asset-label HTML for
        /// the two template-upload actions.
        /// </summary>
        private readonly IPrintReportTemplateService printReportTemplateService;

        public DocumentController(ITemporaryDocumentsStore temporaryDocumentsStore, ITenantLogService tenantLogService, IPrintReportTemplateService printReportTemplateService) : base("tickets", AppIds.SD)
        {
            this.temporaryDocumentsStore = temporaryDocumentsStore;
            this.tenantLogService = tenantLogService;
            this.printReportTemplateService = printReportTemplateService;
        }

        /// <summary>
        /// Accepts a multipart form of attachments for batch uniqueId and answers with JSON holding
        /// two URLs per stored file, plus any template type and page settings inferred from .rep or
        /// .htm/.html files among them.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> Upload(Guid uniqueId)
        {
            var files = Request.Form.Files;
            var urls = new List<string>();
            int? printReportTemplateTypeId = null;
            PrintPageSettings pageSettings = null;

            // An empty form skips the loop and still returns the JSON shape below, with an empty
            // URL list and a null template type.
            if (files.Any())
            {
                foreach (IFormFile file in files)
                {

                    // Validation is per file, and the first prohibited file ends the whole request
                    // with errProhibited; files accepted before it stay in the temporary store,
                    // but no URLs for them are returned.
                    if (AttachmentHelper.IsAttachmentTypeValid(file.FileName))
                    {

                        // The limit is GetMaxFileSize() times 1024 bytes, so a setting of 500
                        // rejects anything above 512000 bytes; an oversized file returns an empty
                        // JSON object and the remaining files are not processed.
                        if (file.Length > GetMaxFileSize() * 1024)
                        {
                            return Json(new { });
                        }

                        using (var stream = new MemoryStream())
                        {
                            await file.CopyToAsync(stream);

                            // The file is stored before its content is inspected, so a template
                            // rejected below as an invalid asset label has already been added to
                            // the batch.
                            Guid removeHandle = temporaryDocumentsStore.Add(uniqueId, new tDocument(file), stream);

                            switch (Path.GetExtension(file.FileName).ToLower())
                            {
                                // A .rep file sets the template type unconditionally, so it wins
                                // over a type inferred from HTML whatever order the files arrive
                                // in; page settings are replaced only when LoadFromREP succeeds.
                                case ".rep":
                                    {
                                        var content = await printReportTemplateService.GetFileContent(stream);
                                        printReportTemplateTypeId = Mimerex.API.AM.PrintReportTemplate.GetPrintReportTemplateTypeId(content, false, true);
                                        var newPageSettings = new PrintPageSettings();
                                        if (newPageSettings.LoadFromREP(content))
                                        {
                                            pageSettings = newPageSettings;
                                        }
                                        break;
                                    }
                                case ".htm":
                                case ".html":
                                    {
                                        string content = await printReportTemplateService.GetFileContent(stream);
                                        // HTML supplies the type only when no .rep file has set it
                                        // yet; if the HTML file comes first and a .rep follows,
                                        // the .rep value overwrites it.
                                        if (printReportTemplateTypeId is null)
                                        {
                                            printReportTemplateTypeId = Mimerex.API.AM.PrintReportTemplate.GetPrintReportTemplateTypeId(content, true, false);
                                        }

                                        // Only asset-label templates are validated and may take
                                        // page settings from HTML; for any other type the HTML
                                        // content is read only to detect the type.
                                        if (printReportTemplateTypeId == (int)ObjectsPrintModel.PrintTemplateType.AssetLabel)
                                        {
                                            if (!printReportTemplateService.IsAssetLabelValid(content))
                                            {
                                                return Json(new { error = Resources.Localization.AssetLabelTemplateInvalid });
                                            }
                                            var newPageSettings = new PrintPageSettings();
                                            if (newPageSettings.LoadFromHTML(content))
                                            {
                                                pageSettings = newPageSettings;
                                            }
                                        }

                                        break;
                                    }
                            }
                            // URLs are appended in pairs, download then remove, so index 2k holds
                            // the Temporary link and 2k+1 the RemoveTemporary link of the k-th
                            // accepted file.
                            urls.Add(UrlHelper.Action("Temporary", "Document", new { uniqueId, id = removeHandle.ToString() }));
                            urls.Add(UrlHelper.Action("RemoveTemporary", "Document", new { uniqueId, id = removeHandle.ToString() }));
                        }
                    }
                    else
                    {
                        return Json(new { urls = new List<string>() { }, error = "errProhibited", message = AttachmentHelper.MakeForbiddentAttachmentsErrorMessage() });
                    }
                }
            }

            // This template object is not saved; it only converts the inferred page settings into
            // the millimetre, orientation and page-number fields echoed in the response.
            var printReportTemplate = new PrintReportTemplate { PrintReportTemplateTypeId = printReportTemplateTypeId };
            printReportTemplate.StorePageSettings(pageSettings);

            // Content type is regular multipart form post, although we need to pass it as JSON.
            Response.Headers.ContentType = "application/json";

            var anonymousResult = new
            {
                urls = urls,
                printReportTemplateTypeId = printReportTemplate.PrintReportTemplateTypeId,
                widthMm = printReportTemplate.WidthMm,
                heightMm = printReportTemplate.HeightMm,
                marginBottomMm = printReportTemplate.MarginBottomMm,
                marginLeftMm = printReportTemplate.MarginLeftMm,
                marginTopMm = printReportTemplate.MarginTopMm,
                marginRightMm = printReportTemplate.MarginRightMm,
                pageOrientation = printReportTemplate.PageOrientation,
                showPageNumbers = printReportTemplate.ShowPageNumbers
            };
            return Json(anonymousResult);
        }

        /// <summary>
        /// Builds a new print report template from the uploaded files in one request: the files go
        /// into a fresh temporary batch, the file mix is checked, and then the template row and its
        /// attachments are written in one transaction.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> UploadPrintReportTemplates()
        {
            var files = Request.Form.Files;
            int repCount = 0, htmCount = 0, xslCount = 0;
            string prtName = string.Empty, htmlFileName = string.Empty;

            // A new batch id keeps these files apart from any other upload, so the attachments
            // saved below are exactly this request's files.
            Guid uniqueId = Guid.NewGuid();
            int? printReportTemplateTypeId = null;
            PrintPageSettings pageSettings = null;

            foreach (var file in files)
            {
                if (AttachmentHelper.IsAttachmentTypeValid(file.FileName))
                {

                    // Unlike Upload, an oversized file here answers with the AttachmentIsTooBig
                    // message.
                    if (file.Length > GetMaxFileSize() * 1024)
                    {
                        return Json(new { error = Resources.Localization.AttachmentIsTooBig });
                    }

                    using (var stream = new MemoryStream())
                    {
                        await file.CopyToAsync(stream);

                        this.temporaryDocumentsStore.Add(uniqueId, new tDocument(file), stream);

                        // The counters are updated by reference for every accepted file and
                        // checked after the loop, before anything is written to the database.
                        PrintReportTemplate.CountRequiredFiles(file.FileName, ref repCount, ref htmCount, ref xslCount);
                        switch (Path.GetExtension(file.FileName).ToLower())
                        {
                            case ".rep":
                                {
                                    // The template name comes from the .rep file name without its
                                    // extension.
                                    prtName = Path.GetFileNameWithoutExtension(file.FileName);

                                    var repContent = await printReportTemplateService.GetFileContent(stream);
                                    printReportTemplateTypeId = printReportTemplateService.GetPrintReportTemplateTypeId(repContent, false, true);
                                    var newPageSettings = new PrintPageSettings();
                                    if (newPageSettings.LoadFromREP(repContent))
                                    {
                                        pageSettings = newPageSettings;
                                    }
                                    break;
                                }
                            case ".htm":
                            case ".html":
                                {
                                    htmlFileName = Path.GetFileNameWithoutExtension(file.FileName);

                                    var htmlContent = await printReportTemplateService.GetFileContent(stream);
                                    // As in Upload, the .rep type takes precedence and HTML fills
                                    // in the type only while it is still null.
                                    if (printReportTemplateTypeId is null)
                                    {
                                        printReportTemplateTypeId = printReportTemplateService.GetPrintReportTemplateTypeId(htmlContent, true, false);
                                    }

                                    if (printReportTemplateTypeId == (int)ObjectsPrintModel.PrintTemplateType.AssetLabel)
                                    {
                                        if (!printReportTemplateService.IsAssetLabelValid(htmlContent))
                                        {
                                            return Json(new { error = Resources.Localization.AssetLabelTemplateInvalid });
                                        }
                                        var newPageSettings = new PrintPageSettings();
                                        if (newPageSettings.LoadFromHTML(htmlContent))
                                        {
                                            pageSettings = newPageSettings;
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }
                else
                {
                    return Json(new { error = AttachmentHelper.MakeForbiddentAttachmentsErrorMessage() });
                }
            }

            // When no .rep name was taken, the HTML file name becomes the name, so "Invoice.html"
            // gives "Invoice".
            if (string.IsNullOrEmpty(prtName))
            {
                prtName = htmlFileName;
            }

            // Two combinations of the rep, htm and xsl counters are accepted: each equal to 1, or
            // htm equal to 1 with the other two at 0; for example rep=1, htm=1, xsl=0 is rejected.
            if (repCount != 1 || htmCount != 1 || xslCount != 1)
            {
                if (!(repCount == 0 && htmCount == 1 && xslCount == 0))
                {
                    return Json(new { error = Resources.Localization.CantCreatePrintReportTemplateBecauseOfFiles });
                }
            }

            int printReportTemplateId = 0;
            using (ScopeInfo SI = ConnectionScope.Get())
            {
                try
                {
                    // The name check and the insert run inside this transaction, and the commit
                    // waits until every attachment save has returned; any exception rolls back and
                    // is rethrown.
                    SI.BeginTransaction();
                    var printReportTemplate = new PrintReportTemplate
                    {
                        Name = prtName,
                        LastModified = DateTime.UtcNow,
                        LastModifiedByPersonId = PersonPrincipal.CurrentPersonId,
                        PrintReportTemplateTypeId = printReportTemplateTypeId,
                        AssetCodeTypeId = (byte)ObjectsPrintModel.AssetCodeType.Barcode,
                    };
                    printReportTemplate.StorePageSettings(pageSettings);

                    // A name collision gets a numeric suffix starting at 2: if "Invoice" is taken
                    // the loop tries "Invoice 2", then "Invoice 3", always building on the base
                    // name rather than on the last attempt.
                    int i = 2;
                    while (printReportTemplate.IsAnotherTemplateUsingMyName())
                    {
                        printReportTemplate.Name = $"{prtName} {i}";
                        i++;
                    }

                    SI.Connection.Insert(printReportTemplate, SI.Transaction);
                    // The id read here after the insert links the attachments and is returned to
                    // the client.
                    printReportTemplateId = printReportTemplate.id;
                    // Every file in the batch is saved as an attachment of the PrintTemplate
                    // object type, not only those counted by the file-mix rules.
                    var docs = temporaryDocumentsStore.GetFiles(uniqueId);
                    foreach (var doc in docs.Values)
                    {
                        doc.SaveAttachments(tAct.HtmlObjectType.PrintTemplate, printReportTemplate.id);
                    }
                    SI.CommitTransaction();
                }
                catch (Exception)
                {
                    SI.RollbackTransaction();
                    throw;
                }
            }

            // The client is sent to the new template's edit page.
            return Json(new { goToURL = UrlHelper.Action("Edit", "PrintReportTemplate", new { id = printReportTemplateId }), createdPrintReportTemplateId = printReportTemplateId });
        }

        /// <summary>
        /// Streams one temporary file as a download; any failure while looking it up or building
        /// the response becomes a 404 that names the handle.
        /// </summary>
        public ActionResult Temporary(Guid id, Guid uniqueId)
        {
            try
            {
                var file = temporaryDocumentsStore.Get(uniqueId, id);
                Response.Headers.ContentDisposition = "attachment; " + HttpUtil.HttpHeaderFilename(file.sDocument, Request);
                // FileStreamResult disposes the stream after writing it to the response.
                return new FileStreamResult(file.GetStream(), file.sDocumentContentType);
            }
            catch (Exception)
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.NotFound,
                    string.Format(Resources.Localization.DocumentDoesntExist, id));
            }
        }

        /// <summary>
        /// Drops one file from a batch: it returns EmptyResult when the store reports a removal,
        /// null when it reports none, and a 404 if the store throws.
        /// </summary>
        public ActionResult RemoveTemporary(Guid id, Guid uniqueId)
        {
            try
            {
                if (temporaryDocumentsStore.Remove(uniqueId, id))
                    return new EmptyResult();
                return null;
            }
            catch (Exception)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, string.Format(Resources.Localization.DocumentDoesntExist, id));
            }
        }

        /// <summary>
        /// Serves a stored document by id; a tenantId above 0 reads it through GetFromTenant, and
        /// the default of -1 or any other value uses tDocument.Get.
        /// </summary>
        public ActionResult Get(int id, int tenantId = -1, bool download = true)
        {
            var file = (tenantId > 0) ? tDocument.GetFromTenant(id, tenantId) : tDocument.Get(id);

            // A missing document and one the caller may not access both give the same 404, so the
            // response does not reveal whether the id exists.
            if (file == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, string.Format(Resources.Localization.DocumentDoesntExist, id));
            }
            else if (!file.HaveAccess())
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, string.Format(Resources.Localization.DocumentDoesntExist, id));
            }

            // With download true, Content-Disposition is attachment so browsers save the file;
            // with false it is inline, so they may display it.
            if (download)
            {
                Response.Headers.ContentDisposition = "attachment; " + HttpUtil.HttpHeaderFilename(file.sDocument, Request);
            }
            else
            {
                Response.Headers.ContentDisposition = "inline;" + HttpUtil.HttpHeaderFilename(file.sDocument, Request);
            }

            // A document whose bytes are not held in memory is read from the path in Url on each
            // request.
            if (file.oDocument == null)
            {
                file.oDocument = System.IO.File.ReadAllBytes(file.Url);
            }

            // The content type falls back from the stored value to one guessed from the file name,
            // and finally to application/octet-stream at the return.
            if (string.IsNullOrEmpty(file.sDocumentContentType))
            {
                file.sDocumentContentType = AttachmentHelper.GetMimeType(file.sDocument);
            }

            return new FileContentResult(file.oDocument, (string.IsNullOrEmpty(file.sDocumentContentType)) ? "application/octet-stream" : file.sDocumentContentType);
        }

        /// <summary>
        /// The client may cache the response for int.MaxValue seconds, and the cache varies by
        /// every query key, so only a different query string makes the browser fetch the logo
        /// again.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        [ResponseCache(Location = ResponseCacheLocation.Client, Duration = int.MaxValue, VaryByQueryKeys = new string[] { "*" })]
        public ActionResult GetLogo()
        {
            // The logo is the document whose id is kept in a database setting; no HaveAccess check
            // is made, only the module requirement above.
            int id = DbProperty.WebApp_CompanyLogo_BackgroundImageDocumentId;
            var file = tDocument.Get(id);
            if (file == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, string.Format(Resources.Localization.DocumentDoesntExist, id));
            }

            if (file.oDocument == null)
            {
                file.oDocument = System.IO.File.ReadAllBytes(file.Url);
            }

            return new FileContentResult(file.oDocument, (string.IsNullOrEmpty(file.sDocumentContentType)) ? "application/octet-stream" : file.sDocumentContentType);
        }

        /// <summary>
        /// Deletes a stored document after the same 404 checks as Get.
        /// </summary>
        public ActionResult Remove(int id)
        {
            var file = tDocument.Get(id);

            if (file == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, string.Format(Resources.Localization.DocumentDoesntExist, id));
            }
            else if (!file.HaveAccess())
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, string.Format(Resources.Localization.DocumentDoesntExist, id));
            }

            tDocument.Remove(file);
            return new EmptyResult();
        }

        /// <summary>
        /// Copies a knowledge-base article's documents into batch uniqueId and lists them;
        /// picturesAsAttachment is passed straight to the store.
        /// </summary>
        public ActionResult CopyFromKBArticle(Guid uniqueId, int articleId, bool picturesAsAttachment)
        {
            var documents = this.temporaryDocumentsStore.CopyFromArticle(uniqueId, articleId, picturesAsAttachment);
            // length reads oDocument.Length, so each copied entry must carry its bytes in memory;
            // isLink is true whenever the entry has a Url.
            var returnDocuments = documents.Select(sd => new
            {
                name = sd.Value.sDocument,
                isLink = !string.IsNullOrEmpty(sd.Value.Url),
                linkUrl = sd.Value.Url,
                length = sd.Value.oDocument.Length,
                url = UrlHelper.Action("Temporary", "Document", new { uniqueId, id = sd.Key.ToString() }),
                removeUrl = UrlHelper.Action("RemoveTemporary", "Document", new { uniqueId, id = sd.Key.ToString() })
            });
            // Prohibited file types are filtered out of the list only after copying, so they
            // remain in the temporary batch but no URLs for them reach the client.
            returnDocuments = returnDocuments.Where(a => AttachmentHelper.IsAttachmentTypeValid(a.name));
            return Json(returnDocuments);
        }

        /// <summary>
        /// Reports whether any file of the article has a prohibited type by querying the article's
        /// file names directly, with articleId passed as a Dapper parameter.
        /// </summary>
        public ActionResult HasKBArticleProhibitedAttachment(Guid uniqueId, int articleId)
        {
            using (ScopeInfo SI = ConnectionScope.Get())
            {
                string queryString = "SELECT sDocument FROM tDocument WHERE liDocumentArticleId=@articleId";
                var filenames = SI.Connection.Query<string>(queryString, new { articleId }, transaction: SI.Transaction);
                if (AttachmentHelper.AreAllAttachmentsValid(filenames))
                {
                    return Json(new { hasProhibitedAttachment = false, message = "" });
                }
                return Json(new { hasProhibitedAttachment = true, message = AttachmentHelper.MakeForbiddentAttachmentsErrorMessage() });
            }
        }

        /// <summary>
        /// Accepts a single image for the batch and answers in the { result: { url } } shape on
        /// success, or with { error: { message } } and status 400 on failure.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> UploadImage(Guid uniqueId)
        {
            var files = Request.Form.Files;
            var urls = new List<string>();

            // Only the first form file is handled; any others are ignored.
            var file = files.FirstOrDefault();
            if (file == null)
            {
                SetStatusCode(HttpStatusCode.BadRequest);
                return Json(new { error = new { message = "An image has not been attached." } });
            }

            // A name without a dot is validated as if it ended in .png, so "image" is checked as
            // "image.png", and the stored name gets the same suffix below.
            if (AttachmentHelper.IsAttachmentTypeValid(file.FileName.LastIndexOf(".") == -1 ? file.FileName + ".png" : file.FileName))
            {
                // Same size limit as Upload; an oversized image returns an empty JSON object with
                // the default status rather than 400.
                if (file.Length > GetMaxFileSize() * 1024)
                {
                    return Json(new { });
                }

                tDocument imageDocument = new tDocument(file);
                if (imageDocument.sDocument.LastIndexOf(".") == -1)
                {
                    imageDocument.sDocument += ".png";
                }

                using (var stream = new MemoryStream())
                {
                    await file.CopyToAsync(stream);

                    try
                    {
                        stream.Position = 0;
                        // GetBuffer exposes the underlying array without copying it; the read-only
                        // wrapper is limited to stream.Length because the buffer can be larger
                        // than the written data.
                        using (MemoryStream wrappingStream = new MemoryStream(stream.GetBuffer(), 0, (int)stream.Length, false))
                        {
                            SKCodecResult result;
                            // Creating a codec serves as the image check: any result other than
                            // Success is turned into an exception and reported as "not an image".
                            using (SKCodec codec = SKCodec.Create(wrappingStream, out result))
                            {
                                if(result != SKCodecResult.Success)
                                {
                                    throw new Exception(result.ToString());
                                }
                                // The original stream is rewound so the store receives the image
                                // from its first byte.
                                stream.Position = 0;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        tenantLogService.GetDiagnosticsLogger().Error(ex, "Exception thrown while uploading image.");
                        SetStatusCode(HttpStatusCode.BadRequest);
                        return Json(new { error = new { message = "The uploaded file is not an image." } });
                    }

                    // Only the download URL is returned for images; no remove URL is built.
                    var removeHandle = temporaryDocumentsStore.Add(uniqueId, imageDocument, stream);
                    urls.Add(UrlHelper.Action("Temporary", "Document", new { id = removeHandle.ToString(), uniqueId }));
                }
            }
            else
            {
                SetStatusCode(HttpStatusCode.BadRequest);
                return Json(new { error = new { message = AttachmentHelper.MakeForbiddentAttachmentsErrorMessage() } });
            }

            if (urls.Any())
            {
                return Json(new { result = new { url = urls.First() } });
            }

            SetStatusCode(HttpStatusCode.BadRequest);
            return Json(new { error = new { message = "An image has not been attached." } });
        }

        /// <summary>
        /// Copies existing stored documents into an upload batch and sums their sizes; with
        /// onlyReturnSize true nothing is copied and only totalSize is computed.
        /// </summary>
        [HttpPost]
        public ActionResult InsertExistingDocuments(Guid uniqueUploadId, int[] documentIds, bool onlyReturnSize = false)
        {
            var urls = new Dictionary<int, string>();
            long totalSize = 0;
            foreach (var docId in documentIds)
            {
                var doc = tDocument.Get(docId);
                // One inaccessible document ends the request with 401, and copies of any earlier
                // documents in the list have already been made.
                if (!doc.HaveAccess())
                {
                    return new UnauthorizedResult();
                }
                KeyValuePair<Guid, StreamedDocument> documentCopy = new KeyValuePair<Guid, StreamedDocument>();
                if (!onlyReturnSize)
                {
                    // The first entry that Copy returns supplies the handle; urls is keyed by
                    // document id, so a repeated id in documentIds makes Dictionary.Add throw.
                    documentCopy = this.temporaryDocumentsStore.Copy(uniqueUploadId, docId).FirstOrDefault();
                    urls.Add(docId, UrlHelper.Action("Temporary", "Document", new { id = documentCopy.Key.ToString(), uniqueId = uniqueUploadId }));
                }
                // The size comes from the in-memory bytes or, when there are none, from the file
                // at Url; one 1000-byte stored document and one 2500-byte file on disk give a
                // totalSize of 3500.
                totalSize += doc.oDocument?.Length ?? new FileInfo(doc.Url).Length;
            }
            return Json(new { urls = urls.ToList(), totalSize = totalSize });
        }

        /// <summary>
        /// Copies one temporary file from batch tempUniqueId into batch uniqueUploadId; with
        /// onlyReturnSize true nothing is added and the URL carries Guid.Empty as its id.
        /// </summary>
        [HttpPost]
        public ActionResult CopyTempDocument(Guid uniqueUploadId, Guid tempDocumentId, Guid tempUniqueId, bool onlyReturnSize = false)
        {
            var document = this.temporaryDocumentsStore.Get(tempUniqueId, tempDocumentId);
            var stream = this.temporaryDocumentsStore.GetStream(document);
            var id = Guid.Empty;
            if (!onlyReturnSize)
            {
                id = this.temporaryDocumentsStore.Add(uniqueUploadId, document, stream);
            }

            // fileSize is the length of the source stream, so the same value is reported whether
            // or not a copy was made.
            return Json(new { url = UrlHelper.Action("Temporary", "Document", new { id = id.ToString(), uniqueId = uniqueUploadId }), fileSize = stream.Length });
        }

        /// <summary>
        /// Renders the _ModalImage partial for a stored document, or, when portalDefaultBackground
        /// is set, for an unsaved tDocument that points at the bundled default portal background.
        /// </summary>
        public ActionResult ModalImage(int DocumentId, bool portalDefaultBackground = false)
        {
            tDocument doc;
            if (portalDefaultBackground)
            {
                doc = new tDocument();
                doc.Url = Url.Content("~/img/mimerex_portal_default_background.jpg");
            }
            else
            {
                doc = tDocument.Get(DocumentId);
                if (doc == null)
                {
                    throw new CustomHttpException(System.Net.HttpStatusCode.NotFound,
                        string.Format(Resources.Localization.DocumentDoesntExist, DocumentId));
                }
                if (!doc.HaveAccess())
                {
                    throw new CustomHttpException(System.Net.HttpStatusCode.NotFound,
                        string.Format(Resources.Localization.DocumentDoesntExist, DocumentId));
                }
            }
            return this.PartialView("_ModalImage", doc);
        }

        /// <summary>
        /// Produces a width x height thumbnail by center-cropping the image to the requested aspect
        /// ratio and scaling the crop into the target size.
        /// </summary>
        public FileResult GetImageThumbnail(int id, uint width, uint height)
        {
            var doc = tDocument.Get(id);

            if (doc == null || !doc.HaveAccess())
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.NotFound, string.Format(Resources.Localization.DocumentDoesntExist, id));
            }

            double reqAspectRatio = ((double) width) / height;

            Stream sourceStream;
#pragma warning disable CA1416 // Warning only for apple systems
            // The bytes come from the file at Url when none are held in memory; the MemoryStream
            // over held bytes is read-only.
            if (doc.oDocument == null)
            {
                sourceStream = System.IO.File.OpenRead(doc.Url);
            }
            else
            {
                sourceStream = new MemoryStream(doc.oDocument, false);
            }
#pragma warning restore

            using (sourceStream)
            using (SKCodec codec = SKCodec.Create(sourceStream))
            {
                // The thumbnail keeps the source's encoded format, and uses Png when no codec
                // could be created.
                SKEncodedImageFormat foramt = codec?.EncodedFormat ?? SKEncodedImageFormat.Png;
                using (var bitmap = SKBitmap.Decode(codec))
                {
                    double docAspectRatio = ((double) codec.Info.Width) / ((double) codec.Info.Height);

                    SKRectI src;
                    // Example: a 500x1000 source (ratio 0.5) for a 100x100 request (ratio 1.0)
                    // keeps the full width and a band 500 pixels high, with cropDown = (1000 -
                    // 500) / 2 = 250, so rows 250 to 750 are used.
                    if (docAspectRatio < reqAspectRatio) //wide spot => grab on top and bottom
                    {
                        int newSrcHeight = (int)(((double) bitmap.Width) / reqAspectRatio);
                        int cropDown = (bitmap.Height - newSrcHeight) / 2;
                        src = new SKRectI(0, cropDown, bitmap.Width, cropDown + newSrcHeight);
                    }
                    else if (docAspectRatio > reqAspectRatio) //tall spot => grab on sides
                    {
                        // Example: a 1000x500 source (ratio 2.0) for a 100x100 request keeps the
                        // full height and a band 500 pixels wide, from column 250 to 750.
                        int newSrcWidth = (int)(reqAspectRatio * bitmap.Height);
                        int cropDown = (bitmap.Width - newSrcWidth) / 2;
                        src = new SKRectI(cropDown, 0, cropDown + newSrcWidth, bitmap.Height);
                    }
                    else //aspect ratios are equal => no grab
                    {
                        src = new SKRectI(0, 0, bitmap.Width, bitmap.Height);
                    }

                    using (var resizedBitmap = new SKBitmap((int)width, (int)height))
                    using (var cv = new SKCanvas(resizedBitmap))
                    {
                        // DrawBitmap scales the cropped rectangle to fill the whole new bitmap.
                        cv.DrawBitmap(bitmap, src, new SKRect(0, 0, width, height));
                        // Encoding uses quality 100; when Encode returns null for the source
                        // format, the thumbnail is encoded as PNG instead and labelled image/png
                        // rather than with the stored type.
                        var encoded = resizedBitmap.Encode(foramt, 100);
                        string contentType = doc.sDocumentContentType;
                        if (encoded == null)
                        {
                            encoded = resizedBitmap.Encode(SKEncodedImageFormat.Png, 100);
                            contentType = "image/png";
                        }
                        // Otherwise the stored content type is kept, falling back to a guess from
                        // the file name and then to application/octet-stream.
                        if (string.IsNullOrEmpty(contentType))
                        {
                            contentType = AttachmentHelper.GetMimeType(doc.sDocument);
                        }
                        using (var memData = encoded)
                        {
                            return new FileContentResult(memData.ToArray(), string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the store's combined size for the given batches.
        /// </summary>
        public int GetTotalSize(IEnumerable<Guid> uniqueIds)
        {
            return temporaryDocumentsStore.GetTotalSize(uniqueIds);
        }
    }
}
