/*
 * Serves the object screens' property editing, name and path lookups, icons, new-object creation,
 * ticket relations, diary attachments, info and tooltips, and property value suggestions. Each
 * action reads its input, calls the injected services or the static API classes, and answers with
 * JSON or a partial view. Form actions come in pairs: one renders the form, and its POST validates
 * into ModelState and renders the same partial again on error. ViewBag.HelpUrl is set on each
 * render path that needs it, because the view reads it on every render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Exceptions;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using static Mimerex.WebApp.Models.AM.Property.PropertyModel;
using Controller = Mimerex.WebApp.Infrastructure.Controller;
using Object = Mimerex.API.AM.Object;
using Mimerex.WebApp.Service.Common;

namespace Mimerex.WebApp.Controllers.AM
{
    public partial class ObjectController : Controller
    {
        /// <summary>
        /// Fills NodeId and Value on the given view model from a comma-separated id string. With
        /// "5" it reads object 5's stored value; with "5,9" NodeId is 5, but the value comes from
        /// what the two objects share. With no ids NodeId is 0, neither branch runs, and Value
        /// keeps whatever it already held.
        /// </summary>
        private void GetPropertyValue(string selectedObjectIds, tblKindLoc kind, EditPropertyValueViewModel viewModel)
        {
            List<int> selectedObjectIdList = selectedObjectIds.ToIntList();
            viewModel.NodeId = selectedObjectIdList.FirstOrDefault();

            if (selectedObjectIdList.Count == 1)
            {
                // When no stored property comes back, the ?. leaves Value null.
                viewModel.Value = propertyService.Get(viewModel.NodeId, kind.intKindId, kind.ColumnName)?.Value;
            }            
                
            if(selectedObjectIdList.Count > 1)
            {
                // Presence is checked against the raw id string, while the common value is looked
                // up with the parsed list.
                viewModel.IsPresentOnAllObjects = propertyDefinitionService.IsPropertyCommon(kind.intKindId, selectedObjectIds);
                string value = propertyDefinitionService.GetCommonPropertyValue(kind.intKindId, selectedObjectIdList);

                // An empty or null common value leaves Value as it was, so the field is not
                // overwritten with an empty string.
                if (!String.IsNullOrEmpty(value))
                {
                    // Date kinds are passed through InitCommonPropertyDateValue; all other data
                    // types keep the string as returned.
                    if (kind.KindDataTypeId == (int)KindDataType.DataTypeId.Date)
                        viewModel.Value = propertyDefinitionService.InitCommonPropertyDateValue(value);
                    else
                        viewModel.Value = value;
                }
            }          
        }

        [HttpPost]
        public ActionResult EditProperty(IEnumerable<int> nodeIds, string propertyString = null, bool isEdit = false)
        {
            // nodeIds is enumerated several times below. A null argument throws at Count, and an
            // empty one throws at First, so callers must send at least one id.
            bool isMultiSelect = nodeIds.Count() > 1;

            EditPropertyValueViewModel viewModel;

            tblNode specialObject = Object.GetSpecialObject(ObjectClass.Code.Template); 

            // Whether the selection counts as a template is decided from the first id only.
            bool isTemplate = objectService.IsChildOfParent(nodeIds.First(), specialObject.intNodeId);

            // Without propertyString a blank add or edit model is built from the flags. With one,
            // the model is parsed from the string and forced into edit mode, whatever isEdit says.
            if (propertyString == null)
                viewModel = new EditPropertyValueViewModel {IsEdit = isEdit, IsMultiselect = isMultiSelect};
            else
            {
                viewModel = propertyModel.ToEditPropertyValue(propertyString);
                viewModel.IsEdit = true;
            }

            viewModel.ObjectIds = string.Join(",", nodeIds);
            viewModel.IsTemplate = isTemplate;

            // The recipient comment field is shown only for that one kind code, and only when the
            // service reports it in use for these nodes.
            viewModel.ShowCommentForRecipient = viewModel.KindCode == CommentForRecipientKindCode && objectsService.IsCommentForRecipientUsed(nodeIds);

            // This equals isTemplate || !isEdit, and it reads the isEdit argument rather than
            // viewModel.IsEdit. A non-template request with propertyString but isEdit false still
            // gets the template help link.
            ViewBag.HelpUrl = (isTemplate || (!isTemplate && !isEdit))
                ? Help.GetUrl("ui/administration/asset-management/object-templates/detail/add-property")
                : Help.GetUrl("ui/objects/object/properties");

            return PartialView("~/Views/AM/Object/_EditProperty.cshtml", viewModel);
        }

        [HttpPost]
        public ActionResult EditPropertyPost(EditPropertyValueViewModel model)
        {
            try
            {
                // EditPropertyValue may add errors to ModelState and set CybersecurityErrorMessage
                // on the model. The checks below are ordered: the cybersecurity message first,
                // then warnings, then ModelState, and success last.
                EditResult result = propertyModel.EditPropertyValue(model, ModelState);

                if (!String.IsNullOrEmpty(model.CybersecurityErrorMessage))
                    return Json(new { CybersecurityErrorMessage = model.CybersecurityErrorMessage });
                
                // When warnings exist, the errors travel with them as JSON data, even if
                // ModelState is invalid; the form is not rendered again.
                if (result.Warnings.Any())
                    return Json(new { Errors = result.Errors, Warnings = result.Warnings });
                
                if (!ModelState.IsValid)
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/detail/manage-property");

                    return PartialView("~/Views/AM/Object/_EditProperty.cshtml", model);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by EditPropertyValue, is shown as a
                // model-level error in the partial.
                ModelState.AddModelError("", e.Message);

                return PartialView("~/Views/AM/Object/_EditProperty.cshtml", model);
            }

            return Json(1);
        }

        public ActionResult RemoveProperty(int objectId, int kindId, bool forceRemove)
        {
            bool inUse;

            try
            {
                // After a successful removal, the required-property alert is recalculated for
                // every object of the same class as objectId, with their ids passed as one
                // comma-joined string.
                propertyService.Remove(objectId, kindId, forceRemove);

                IEnumerable<int> nodeIds = objectsService.GetObjectIdsByClassIds([objectsService.GetObjectClassId(objectId)]);
                objectPropertyService.CalculateRequiredPropertyAlert(String.Join(',', nodeIds));
            }
            catch (PropertyInUseException)
            {
                // Only PropertyInUseException becomes true, meaning the property is still in use.
                // Other exceptions propagate, and success answers false.
                inUse = true;
                return Json(inUse);
            }

            inUse = false;
            return Json(inUse);
        }

        public ActionResult GetObjectName(int nodeId)
        {
            // The lookup runs as the current person. A null node gives a null name, which is still
            // passed to EncodeName.
            tblNode node = Object.GetById(PersonPrincipal.CurrentPersonId, nodeId);
            var isDefaultTemplate = false;

            if (node != null && node.IsTemplate)
            {
                // Only template nodes are checked for being the default template; for every other
                // node the flag stays false.
                isDefaultTemplate = objectTypeRepository.IsDefaultTemplate(nodeId);
            }

            return Json(new { name = node?.txtName, encodedName = ObjectsTreeViewModel.EncodeName(node?.txtName, isDefaultTemplate) });
        }

        public ActionResult GetParentName(int nodeId)
        {
            // The path ids are looked up one by one, in the order GetNodePath returns them. The
            // node itself and ids that resolve to null are left out, so only ancestors remain.
            IEnumerable<int> nodes = Object.GetNodePath(PersonPrincipal.CurrentPersonId, nodeId);
            var parent = new List<object>();

            foreach (int id in nodes)
            {
                tblNode node = Object.GetById(PersonPrincipal.CurrentPersonId, id);

                if (node != null && (node.intNodeId != nodeId))
                {
                    // Each name is HTML-encoded before it goes into the JSON, and each entry
                    // carries a link to that node's Index page.
                    parent.Add(new { id = node.intNodeId, name = HttpUtility.HtmlEncode(node.txtName), url = Url.DefaultAction("Index", "Object", new { id = node.intNodeId }) });
                }
            }

            return Json(parent);
        }

        /// <summary>
        /// The client may cache the response for int.MaxValue seconds, keyed on every query value,
        /// so each icon id is cached separately.
        /// </summary>
        [ResponseCache(Location = ResponseCacheLocation.Client, Duration = int.MaxValue, VaryByQueryKeys = new[] { "*" })]
        [OverrideAuthorization] //kvoli tomu, aby mohol button stale fungovat a pri vypnutom SRM module, kedze je na jednom layout-e, aj v SRM module
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult Icon(int? Id)
        {
            // An id of 0 is treated like a missing one. Both paths skip the lookup and end at the
            // default SVG file.
            Id = Id == 0 ? null : Id;

            tblIcon item = Id is null
                ? null
                : iconService.GetById((int)Id);

            // A stored icon without SVG bytes also falls back to the default image.
            if (item != null && item.Svg != null)
                return new FileContentResult(item.Svg, "image/svg+xml");
            else
                return File("~/img/defaultObjectIcon.svg", "image/svg+xml");
        }

        //novy objekt z ikonky pluska v asset tree
        public async Task<ActionResult> NewObject(NewObjectType type, int? parentId, int? targetId, int? ticketId, CancellationToken cancellationToken)
        {
            // The linked token is cancelled when either the action's token or the request's abort
            // token fires.
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);

            NewObjectViewModel model = new NewObjectViewModel(type, parentId, targetId, ticketId)
            {
                ParentId = await this.objectService.GetNewObjectParentIdAsync(parentId, cts.Token)
            };

            ViewBag.HelpUrl = Help.GetUrl("ui/objects/new-object");

            return PartialView("~/Views/AM/Objects/_New.cshtml", model);
        }

        //save  noveho objektu
        [HttpPost]
        public async Task<ActionResult> NewObjectAsync(NewObjectViewModel model, CancellationToken cancellationToken)
        {
            try
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/new-object");

                // Each missing required field gets its own error, and all of them show together on
                // the re-rendered form.
                if (!model.TemplateId.HasValue)
                    ModelState.AddModelError("TemplateId", Localization.FillInThisField);
                if (!model.ParentId.HasValue)
                    ModelState.AddModelError("ParentId", Localization.FillInThisField);

                // A relation source is required only when CopyRelations is ticked.
                if (model.CopyRelations)
                    if (!model.CopyRelationsFromId.HasValue)
                        ModelState.AddModelError("CopyRelationsFromId", Localization.FillInThisField);

                if (!ModelState.IsValid)
                {
                    return PartialView("~/Views/AM/Objects/_New.cshtml", model);
                }

                if (model.IsFromTemplate)
                {
                    if (!model.ParentId.HasValue)
                    {
                        tblNode specialObject = Object.GetSpecialObject(ObjectClass.Code.Template);

                        model.ParentId = specialObject.intNodeId;
                    }
                }

                // The validation above returns early when TemplateId or ParentId is missing, so
                // .Value is reached only when both have values.
                ObjectCreationModel creationModel = new ObjectCreationModel
                {
                    Count = model.Count,
                    TicketId = model.TicketId,
                    ObjectId = model.TemplateId.Value,
                    ParentObjectId = model.ParentId.Value,
                    NewObjectType = model.CommandType
                };

                IEnumerable<int> objectIds;
                bool success = true;

                // The created ids come back from the API. The response reports the first of them,
                // or 0 when the list is empty.
                objectIds = await Object.CreateAsync(creationModel);

                if (model.CopyRelations)
                {
                    // success stays true when no copy was asked for, so relationsCopied is then
                    // true as well.
                    success = objectRelationService.Copy(model.CopyRelationsFromId.Value, objectIds);
                }

                // The parent that was used is stored in the current user's settings as the last
                // place an object was created.
                CurrentUserSettings.AMLastCreatedObjectIn.Value = creationModel.ParentObjectId.GetValueOrDefault();

                return Json(new { model.Count, objectId = objectIds.FirstOrDefault(), model.ParentId, relationsCopied = success });
            }
            catch (Exception e)
            {
                // Any failure renders the form again with its message. Objects already made by
                // CreateAsync are not removed here.
                ModelState.AddModelError("", e.Message);

                return PartialView("~/Views/AM/Objects/_New.cshtml", model);
            }
        }

        public ActionResult AddTicketRelation(string objectId)
        {
            RelatedTicketsViewModel viewModel = new RelatedTicketsViewModel(objectId);

            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/related-tickets/add-request");

            return PartialView("~/Views/AM/Object/_AddTicketRelation.cshtml", viewModel);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AddTicketRelation(RelatedTicketsViewModel model)
        {
            try
            {
                // A TicketId of 0 counts as not filled in. A negative id passes this check but is
                // skipped in the loop below.
                if (model.TicketId == 0)
                    ModelState.AddModelError("TicketId", Localization.FillInThisField);

                if (ModelState.IsValid)
                {
                    IEnumerable<int> nodeIds = model.ObjectIds.ToIntList();

                    foreach (int nodeId in nodeIds)
                    {
                        // Non-positive ids are skipped one at a time: with ObjectIds "3,0,7",
                        // relations are created for 3 and 7 only.
                        if (model.TicketId > 0 && nodeId > 0)
                            Mimerex.API.SD.Relation.CreateWithObject(model.TicketId, nodeId, PersonPrincipal.CurrentPersonId, true);
                    }

                    return Json(1);
                }
                else
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/related-tickets/add-request");

                    return PartialView("~/Views/AM/Object/_AddTicketRelation.cshtml", model);
                }
            }
            catch (Exception e)
            {
                // An exception partway through the loop leaves the relations already created in
                // place.
                ModelState.AddModelError("", e.Message);
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/related-tickets/add-request");

                return PartialView("~/Views/AM/Object/_AddTicketRelation.cshtml", model);
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult RemoveTicketRelation(int objectId, string ticketIds)
        {
            // Only read access to the object is checked before the relations are removed. This
            // check sits outside the try, so it still answers 403.
            if (!PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(objectId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.AccessDeniedToNode, objectId));
            }

            try
            {
                List<int> ids = ticketIds.ToIntList();

                Mimerex.API.SD.Relation.RemoveMultipleWithObject(ids, objectId, PersonPrincipal.CurrentPersonId, true);
                return new EmptyResult();
            }
            catch (Exception e)
            {
                // Any failure during parsing or removal becomes a 500 response carrying the
                // exception message.
                throw new CustomHttpException(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        //Otvorenie priloh v notiems modale
        public ActionResult OpenDiaryAttachments(int amDocumentId = 0, int noticeId = 0, bool isResearch = false)
        {
            Service.Common.Interfaces.IDocumentService documentService = new DocumentService();
            List<tDocument> documents;

            // When both ids are positive, amDocumentId wins and noticeId is ignored. Each path
            // checks access on its own before loading documents.
            if (amDocumentId > 0)
            {
                if (!wDocument.HaveAmDocumentsAccess(amDocumentId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.AccessDeniedToNode, amDocumentId));
                }
                documents = documentService.GetDocumentsByColumnName("AMDocumentId", amDocumentId).ToList();
            }
            else if (noticeId > 0)
            {
                int objectId = noticeService.GetNoticeObjectId(noticeId);
                if (!PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(objectId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.AccessDeniedToNode, objectId));
                }
                documents = documentService.GetDocumentsByColumnName("AMNoticeId", noticeId).ToList();
            }
            else
            {
                // With neither id positive, the caller gets Action 0 and nothing is loaded.
                return Json(new { Action = 0, OpenImg = false, OpenFile = false });
            }

            // The response depends on the count. One document is handled by type; several give
            // Action 2 in research mode or a list partial otherwise; none gives Action 0.
            if (documents.Any())
            {
                if (documents.Count == 1)
                {
                    string[] imageExtensions = [".jpg", ".gif", ".png", ".bmp", ".jpeg"];

                    // The image check ignores case, so "photo.JPG" counts as an image. In research
                    // mode the client is told to open it; otherwise the modal image partial is
                    // returned.
                    if (documents[0].sDocument.EndsWithAnyIgnoreCase(imageExtensions))
                    {
                        if (isResearch)
                        {
                            return Json(new { Action = 1, OpenImg = true, OpenFile = false });
                        }
                        else
                        {
                            return PartialView("_ModalImage", documents[0]);
                        }
                    }
                    else if (!string.IsNullOrEmpty(documents[0].Url))
                    {
                        // A document with a Url is sent back as that Url, ahead of the pdf check.
                        return Json(new { Action = 1, OpenImg = false, OpenFile = true, Url = documents[0].Url });
                    }
                    else if (documents[0].sDocument.EndsWith(".pdf"))
                    {
                        return Json(new { OpenPDF = true, DocId = documents[0].iDocumentId });
                    }
                    else
                    {
                        if (isResearch)
                        {
                            return Json(new { Action = 1, OpenImg = false, OpenFile = false, FileName = documents[0].sDocument });
                        }
                        else
                        {
                            // The header is set before the file result so the download uses the
                            // stored document name. A missing content type falls back to
                            // application/octet-stream.
                            Response.Headers["Content-Disposition"] = "attachment; " + HttpUtil.HttpHeaderFilename(documents[0].sDocument, Request);

                            return File(documents[0].oDocument, string.IsNullOrEmpty(documents[0].sDocumentContentType) ? "application/octet-stream" : documents[0].sDocumentContentType);
                        }
                    }
                }
                else
                {
                    if (isResearch)
                    {
                        return Json(new { Action = 2, OpenImg = false, OpenFile = false });
                    }
                    else
                    {
                        return PartialView("~/Views/AM/Object/_DiaryMultipleAttachments.cshtml", documents);
                    }
                }
            }
            else
            {
                return Json(new { Action = 0, OpenImg = false });
            }
        }

        public ActionResult GetObjectInfo(int objectId)
        {
            // An objectId of zero or less answers 0 with no rights check and no lookup.
            if (objectId > 0)
            {
                if (!PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(objectId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.AccessDeniedToNode, objectId));
                }
                ObjectInfo objectInfo = objectService.GetObjectDetailInfo(objectId);

                // Names are HTML-encoded before serialising.
                objectInfo.ObjectName = HttpUtility.HtmlEncode(objectInfo.ObjectName);
                objectInfo.ClassName = HttpUtility.HtmlEncode(objectInfo.ClassName);

                // The object is serialised with Newtonsoft first, so the client receives a JSON
                // string that itself holds JSON.
                return Json(Newtonsoft.Json.JsonConvert.SerializeObject(objectInfo));
            }
            return Json(0);
        }

        public ActionResult GetObjectInfoForDelete(int objectId)
        {
            if (objectId > 0)
            {
                if (!PersonPrincipal.Current.LocalIdentity.HaveNodeReadRight(objectId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.AccessDeniedToNode, objectId));
                }
                // This works like GetObjectInfo, but the details come from the delete variant of
                // the service call.
                ObjectInfo objectInfo = objectService.GetObjectDetailInfoForDelete(objectId);

                objectInfo.ObjectName = HttpUtility.HtmlEncode(objectInfo.ObjectName);
                objectInfo.ClassName = HttpUtility.HtmlEncode(objectInfo.ClassName);

                return Json(Newtonsoft.Json.JsonConvert.SerializeObject(objectInfo));
            }
            return Json(0);
        }

        [OverrideAuthorization] //kvoli tomu, aby mohol button stale fungovat a pri vypnutom SRM module, kedze je na jednom layout-e, aj v SRM module
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public JsonResult GetObjectTreeTooltip(int nodeId)
        {
            // The tooltip is built for the current person's id, locale and admin flag, and it
            // passes through HtmlEncode2 before it is returned.
            string tooltipText = this.objectService.GetObjectTreeTooltip(nodeId, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), PersonPrincipal.CurrentPerson.IsAMAdmin());

            return Json(tooltipText.HtmlEncode2(true));
        }

        [HttpPost]
        public JsonResult SuggestProperty(NodeEditPropertySuggestQuery model)
        {
            if (model.Type == "suggestion")
            {
                var property = propertyDefinitionService.GetById(model.KindId);

                // Properties marked unique get no suggestions at all.
                if (property.bolUnique)
                {
                    return Json(new List<string>());
                }

                List<int> schemaTypeIds = new List<int>();

                // Class ids come from the selected objects when any are given, otherwise from the
                // single node's class. When both are absent or the node is missing, the list stays
                // empty.
                if (!string.IsNullOrEmpty(model.SelectedObjectIds))
                {
                    schemaTypeIds.AddRange(objectService.GetUniqueClasses(model.SelectedObjectIds));
                }
                else if (model.NodeId > 0)
                {
                    var node = objectService.GetByIdOrNotExists(model.NodeId);

                    if (node != null)
                    {
                        schemaTypeIds.Add(node.lintClassId);
                    }
                }
                
                // Queries longer than 255 characters are cut to their first 255 before the lookup.
                if (model.Query != null && model.Query.Length > 255)
                {
                    model.Query = model.Query.Substring(0, 255);
                }

                var result = NodeEditProperty.SuggestProperty(model.Query, model.NodeId, model.ValueKindId, model.GlobalScope, model.KindId, schemaTypeIds);
                return Json(result);
            }

            // In value mode the query is echoed back as the only value, or an empty list is
            // returned when the query is empty.
            if (model.Type == "value")
            {
                var values = new List<string>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    values.Add(model.Query);
                }
                return Json(values);
            }

            // Any Type other than "suggestion" or "value" gets a 400 response.
            throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
        }
    }
}
