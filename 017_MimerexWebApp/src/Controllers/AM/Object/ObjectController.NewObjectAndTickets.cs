/*
 * These are object actions of the asset controller. They create objects from a template under a
 * parent, optionally copying relations from another object, and remember that parent in a user
 * setting. They add or remove links between tickets and objects, and open the diary attachments of
 * a document or note in a form that suits their file type. They also return encoded object details
 * as JSON, build tree tooltips and answer property-value suggestion queries. Most read actions
 * check the current person's read right on the node before loading anything and throw a Forbidden
 * error otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using System.Web;

using Mimerex.Global;

using Mimerex.API.SD;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.SD;
using Mimerex.WebApp.ViewModels;

using Mimerex.WebApp.Resources;

using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Common.Enums;
using Mimerex.WebApp.Models.Database;

using Mimerex.WebApp.Service;
using Microsoft.Extensions.Localization;
using Mimerex.API.Utils;
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Infrastructure.FilesStorage;
using Mimerex.WebApp.Models.AM.Property;
using HtmlAgilityPack;
using Mimerex.WebApp.ExportImport.Object;
using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    using static Infrastructure.PersonPrincipal;
    using static Infrastructure.Help;
    using static Infrastructure.CurrentUserSettings;
    using _ = Mimerex.WebApp.Resources.Localization;
    using AM = Mimerex.API.AM;

    public partial class ObjectController : Infrastructure.Controller
    {
        [HttpPost]
        public async Task<ActionResult> NewObjectAsync(NewObjectViewModel model, CancellationToken cancellationToken)
        {
            try
            {
                ViewBag.HelpUrl = GetUrl("ui/objects/new-object");

                // Without configuration management, relation copying is forced off, so the
                // required-field check below cannot fail on it and no copy is attempted.
                if (!ActivationHelper.IsConfigurationManagementActivated)
                {
                    model.CopyRelations = false;
                    model.CopyRelationsFromId = null;
                }

                if (!model.TemplateId.HasValue)
                    ModelState.AddModelError("TemplateId", _.FillInThisField);

                if (!model.ParentId.HasValue)
                    ModelState.AddModelError("ParentId", _.FillInThisField);

                if (model.CopyRelations && !model.CopyRelationsFromId.HasValue)
                    ModelState.AddModelError("CopyRelationsFromId", _.FillInThisField);

                // Missing template, parent or copy source sends the form back with its field
                // errors instead of creating anything.
                if (!ModelState.IsValid)
                    return PartialView("~/Views/AM/Objects/_New.cshtml", model);

                if (model.IsFromTemplate && !model.ParentId.HasValue)
                    model.ParentId = Mimerex.API.AM.Object.GetSpecialObject(ObjectClass.Code.ImplementationRoot).intNodeId;

                // The template id becomes the object to copy, and Count copies are made under the
                // parent; the Value reads cannot throw because validation above required both ids.
                ObjectCreationModel creationModel = new ObjectCreationModel
                {
                    ObjectId = model.TemplateId.Value,
                    ParentObjectId = model.ParentId.Value,
                    Count = model.Count,
                    NewObjectType = model.CommandType,
                    TicketId = model.TicketId
                };

                var createdObjectIds = await AM.Object.CreateAsync(creationModel);

                // When no relation copy is requested, success stays true; otherwise it is the
                // result of copying the source object's relations onto every created id.
                bool success = true;
                if (model.CopyRelations)
                    success = objectRelationService.Copy(model.CopyRelationsFromId.Value, createdObjectIds);

                // The parent is stored as the user's last creation location; GetValueOrDefault
                // yields 0 if the id were null.
                AMLastCreatedObjectIn.Value = creationModel.ParentObjectId.GetValueOrDefault();

                // The client gets the requested count, the first created id (the type's default if
                // none came back), the parent and the copy outcome.
                return Json(new
                {
                    count = model.Count,
                    firstObject = createdObjectIds.FirstOrDefault(),
                    parentId = model.ParentId.Value,
                    success
                });
            }
            catch (Exception ex)
            {
                // Any failure, including one from creation itself, redisplays the form with the
                // message as a model-wide error.
                ModelState.AddModelError("", ex.Message);
                return PartialView("~/Views/AM/Objects/_New.cshtml", model);
            }
        }

        public ActionResult AddTicketRelation(string objectId)
        {
            RelatedTicketsViewModel Model = new RelatedTicketsViewModel(objectId);
            ViewBag.HelpUrl = GetUrl("ui/objects/object/related-tickets/add-request");
            return PartialView("~/Views/AM/Object/_AddTicketRelation.cshtml", Model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddTicketRelation(RelatedTicketsViewModel model)
        {
            try
            {
                // A TicketId of 0 means no ticket was chosen, which fails validation.
                if (model.TicketId == 0) { ModelState.AddModelError("TicketId", _.FillInThisField); }

                if (this.ModelState.IsValid)
                {
                    // ObjectIds is a comma-separated list, so "12,15" links the ticket to objects
                    // 12 and 15 with one relation each.
                    var objectIds = model.ObjectIds.ToIntList(',');

                    foreach (var id in objectIds)
                    {
                        // Non-positive ids are skipped silently rather than rejected.
                        if (model.TicketId > 0 && id > 0)
                        {
                            Relation.CreateWithObject(model.TicketId, id, PersonPrincipal.CurrentPersonId, true);
                        }
                    }

                    // The value 1 tells the client the links were made; any other outcome returns
                    // the partial view.
                    return Json(1);
                }
                ViewBag.HelpUrl = GetUrl("ui/objects/object/related-tickets/add-request");
                return PartialView("~/Views/AM/Object/_AddTicketRelation.cshtml", model);
            }
            catch (Exception e)
            {
                this.ModelState.AddModelError("", e.Message);
                ViewBag.HelpUrl = GetUrl("ui/objects/object/related-tickets/add-request");
                return PartialView("~/Views/AM/Object/_AddTicketRelation.cshtml", model);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveTicketRelation(int objectId, string ticketIds)
        {
            // The read right is checked before the try block, so a Forbidden error is not turned
            // into a 500 by the catch below.
            if (!currentPersonService.HaveNodeReadRightAsync(objectId, CancellationToken.None).GetAwaiter().GetResult())
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(_.AccessDeniedToNode, objectId));

            try
            {
                // ticketIds is comma-separated; all listed tickets are unlinked from this one
                // object in a single call.
                var ticketIdList = ticketIds.ToIntList(',');
                Relation.RemoveMultipleWithObject(ticketIdList, objectId, PersonPrincipal.CurrentPersonId, true);
                return new EmptyResult();
            }
            catch (Exception e)
            {
                // Any failure while removing is reported as a 500 carrying the original message.
                throw new CustomHttpException(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// amDocumentId wins over noticeId; with both at 0 the client gets a zero document count
        /// and no content.
        /// </summary>
        public ActionResult OpenDiaryAttachments(int amDocumentId = 0, int noticeId = 0, bool isResearch = false)
        {
            IDocumentService documentService = new DocumentService();
            List<Models.Database.tDocument> docList;
            if (amDocumentId > 0)
            {
                // Each source has its own access check, document access for a document and node
                // read right for the note's object.
                if (!wDocument.HaveAmDocumentsAccess(amDocumentId))
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(_.AccessDeniedToNode, amDocumentId));
                docList = documentService.GetDocumentsByColumnName("AMDocumentId", amDocumentId).ToList();
            }
            else if (noticeId > 0)
            {
                var objectId = noticeService.GetNoticeObjectId(noticeId);
                if (!currentPersonService.HaveNodeReadRightAsync(objectId, CancellationToken.None).GetAwaiter().GetResult())
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(_.AccessDeniedToNode, objectId));
                docList = documentService.GetDocumentsByColumnName("AMNoticeId", noticeId).ToList();
            }
            else
                return Json(new { DocCount = 0, Image = false, URL = false });

            if (docList.Any())
            {
                // A single attachment is handled by the first matching kind in this order: image
                // extension, stored URL, PDF, then plain download.
                if (docList.Count == 1)
                {
                    // Image extensions are matched without regard to case, while the PDF test
                    // further down is case-sensitive, so "scan.PDF" falls through to the download
                    // branch.
                    var imgExt = new[] { ".jpg", ".gif", ".png", ".bmp", ".jpeg" };
                    if (docList[0].sDocument.EndsWithAnyIgnoreCase(imgExt))
                    {
                        // In research mode the client receives only a description of the
                        // attachment, not its content.
                        if (isResearch)
                            return Json(new { DocCount = 1, Image = true, URL = false });
                        else
                            return PartialView("_ModalImage", docList[0]);
                    }
                    else if (!string.IsNullOrEmpty(docList[0].Url))
                    {
                        return Json(new { DocCount = 1, Image = false, URL = true, url = docList[0].Url });
                    }
                    else if (docList[0].sDocument.EndsWith(".pdf"))
                    {
                        // For a PDF only the document id is returned so the client can open it
                        // itself.
                        return Json(new { AttachmentIsPDF = true, DocId = docList[0].iDocumentId });
                    }
                    else
                    {
                        if (isResearch)
                            return Json(new { DocCount = 1, Image = false, URL = false, url = docList[0].sDocument });

                        // The attachment disposition makes the browser download the file, with its
                        // name formatted by HttpHeaderFilename for this request.
                        Response.Headers["Content-Disposition"] = "attachment; " + HttpUtil.HttpHeaderFilename(docList[0].sDocument, Request);
                        // A missing stored content type falls back to the generic binary type.
                        return new FileContentResult(docList[0].oDocument, String.IsNullOrEmpty(docList[0].sDocumentContentType) ? "application/octet-stream" : docList[0].sDocumentContentType);
                    }
                }
                else
                {
                    // DocCount 2 here means "more than one", so five attachments are also reported
                    // as 2.
                    if (isResearch)
                        return Json(new { DocCount = 2, Image = false, URL = false });

                    return PartialView("~/Views/AM/Object/_DiaryMultipleAttachments.cshtml", docList);
                }
            }
            return Json(new { DocCount = 0, URL = false });
        }

        public async Task<ActionResult> GetObjectInfoAsync(int objectId, CancellationToken cancellationToken)
        {
            // A non-positive id skips all checks and returns 0.
            if (objectId > 0)
            {
                var allowed = await currentPersonService.HaveNodeReadRightAsync(objectId, cancellationToken);
                if (!allowed)
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(_.AccessDeniedToNode, objectId));

                ObjectInfo objInfo = objectService.GetObjectDetailInfo(objectId);

                // Names are HTML-encoded before serializing, so the client can place them into
                // markup as they are.
                objInfo.ObjectName = HttpUtility.HtmlEncode(objInfo.ObjectName);
                objInfo.ClassName = HttpUtility.HtmlEncode(objInfo.ClassName);

                // The object is serialized to a string first, so the response body is a JSON
                // string that itself contains JSON.
                return Json(Newtonsoft.Json.JsonConvert.SerializeObject(objInfo));
            }
            return Json(0);
        }

        public async Task<ActionResult> GetObjectInfoForDeleteAsync(int objectId, CancellationToken cancellationToken)
        {
            if (objectId > 0)
            {
                var allowed = await currentPersonService.HaveNodeReadRightAsync(objectId, cancellationToken);
                if (!allowed)
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(_.AccessDeniedToNode, objectId));

                // Delete right is checked only after read right; lacking it returns an error
                // object instead of throwing.
                if (!AM.ObjectRight.CheckForUser(currentPersonService.GetCurrentPersonId(), objectId, ObjectRight.Right.Delete))
                    return Json(Newtonsoft.Json.JsonConvert.SerializeObject(new { error = true, errorString = _.DontHavePermissionToDeleteObjects }));

                ObjectInfo objInfo = objectService.GetObjectDetailInfoForDelete(objectId);

                objInfo.ObjectName = HttpUtility.HtmlEncode(objInfo.ObjectName);
                objInfo.ClassName = HttpUtility.HtmlEncode(objInfo.ClassName);

                return Json(Newtonsoft.Json.JsonConvert.SerializeObject(objInfo));
            }
            return Json(0);
        }

        /// <summary>
        /// These attributes replace the controller-wide rules for this action and require only the
        /// AM module.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public JsonResult GetObjectTreeTooltip(int nodeId)
        {
            // The tooltip text depends on the current person, their locale and whether they are an
            // AM administrator.
            string result = objectService.GetObjectTreeTooltip(nodeId, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), PersonPrincipal.CurrentPerson.IsAMAdmin());
            return Json(Global.StringLib.HtmlEncode2(result, true));
        }

        [HttpPost]
        public JsonResult SuggestProperty(NodeEditPropertySuggestQuery model)
        {
            // "suggestion" searches values, "value" echoes back a chosen value, and any other type
            // is a bad request.
            if (model.Type == "suggestion")
            {
                var kindResult = propertyDefinitionService.GetById(model.KindId, 0);
                // A kind marked unique gets no suggestions at all.
                if (kindResult.bolUnique)
                {
                    return Json(new List<string>());
                }

                // Suggestions are scoped to classes, taken from the selected objects if any, else
                // from the single node's class, else left empty.
                var uniqueClasses = new List<int>();
                if (!string.IsNullOrEmpty(model.SelectedObjectIds))
                {
                    uniqueClasses.AddRange(objectService.GetUniqueClasses(model.SelectedObjectIds));
                }
                else if (model.NodeId > 0)
                {
                    var node = objectService.GetByIdOrNotExists(model.NodeId);
                    if (node != null)
                    {
                        uniqueClasses.Add(node.lintClassId);
                    }
                }

                // The query is cut to its first 255 characters, so a 300-character query searches
                // on 255.
                if (model.Query != null && model.Query.Length > 255)
                {
                    model.Query = model.Query.Substring(0, 255);
                }

                var suggestions = NodeEditProperty.SuggestProperty(model.Query, model.NodeId, model.ValueKindId, model.GlobalScope, model.KindId, uniqueClasses);
                return Json(suggestions);
            }
            else if (model.Type == "value")
            {
                // The value branch returns the query as a one-item list, or an empty list when
                // there is no query.
                var result = new List<string>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    result.Add(model.Query);
                }

                return Json(result);
            }
            throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
        }
    }
}
