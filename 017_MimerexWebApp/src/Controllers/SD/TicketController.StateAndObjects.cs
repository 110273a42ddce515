/*
 * Handles a service-desk ticket's state transitions, linked objects, template columns, signature
 * text, notification previews and replies to the requester, as one part of the ticket controller.
 * A state change runs in three steps: the GET action builds an empty model, the POST action fills
 * it from the status-change service cache, validates it and applies it, and then clears the cached
 * data. Errors from the POST come back either as a re-rendered view with model errors or as a
 * small JSON object, depending on popup, detail and AJAX flags. The remaining actions each stand
 * alone and return views, partial views, JSON or redirects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using Mimerex.API;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Dapper;
using Newtonsoft.Json;
using ActionResult = Microsoft.AspNetCore.Mvc.ActionResult;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Infrastructure.Controller
    {
        
        /// <summary>
        /// Posted form for moving a ticket to another state; the same view is shown again whenever
        /// validation or a known exception stops the change.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult ChangeTicketState(ChangeTicketStateModel model)
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/transit-to-state");

            try
            {
                var statusChangeService = DIContainerAccessor.Get<ITicketStatusChangeService>();
                // Order matters: the model loads its data, then cached service data is merged in,
                // and only then are required columns checked, so the check sees the full state.
                model.LoadStuff();
                statusChangeService.GetDataFromCache(model);
                model.CheckRequiredColumns(ModelState);
                
                // Always fetch custom columns values from post data for selected state
                model.CustomCols.FetchValues(ControllerContext.HttpContext, "customCols", ModelState);
                
                // A model error from the required-column check or from the custom-column fetch
                // stops the change before the service is called.
                if (!ModelState.IsValid)
                {
                    return View(model);
                }

                statusChangeService.ChangeTicketState(model);
                
                // The cache for this ticket is cleared only after a successful change, so a failed
                // attempt keeps its cached data for the next post.
                statusChangeService.ClearCacheData(model.TicketId);

                // Popups get an empty view, ordinary requests are redirected to the ticket page,
                // and AJAX calls get an empty body.
                if (model.Popup)
                    return View("PopupEmpty");

                if (!IsAjaxRequest)
                    return RedirectToAction("Index", new { id = model.TicketId });
                else
                    return new EmptyResult();
            }
            catch (Exception ex) when (ex is Mimerex.WebApp.Models.Exceptions.RequiredFieldsException || ex is Mimerex.API.SD.Exceptions.RequiredFieldsException)
            {
                // Both required-field exception types carry a message and a list of fields; the
                // web-model type supplies its message without a link, while the API type supplies
                // its plain message.
                string errorMessage = ex is Mimerex.WebApp.Models.Exceptions.RequiredFieldsException ? ((Mimerex.WebApp.Models.Exceptions.RequiredFieldsException)ex).MessageNoLink : ex.Message;
                IEnumerable<StateRequiredColumnModel> fields = ex is Mimerex.WebApp.Models.Exceptions.RequiredFieldsException ? ((Mimerex.WebApp.Models.Exceptions.RequiredFieldsException)ex).Fields : ((Mimerex.API.SD.Exceptions.RequiredFieldsException)ex).Fields;
                if (ex is Mimerex.API.SD.Exceptions.RequiredFieldsException)
                {
                    errorMessage = ((Mimerex.API.SD.Exceptions.RequiredFieldsException)ex).Message;
                }
                if (ex is Mimerex.API.SD.Exceptions.RequiredFieldsException)
                {
                    fields = ((Mimerex.API.SD.Exceptions.RequiredFieldsException)ex).Fields;
                }

                // Full-page, popup and detail requests can show field errors inline; only other
                // AJAX calls fall through to the JSON reply.
                if (model.Popup || model.IsDetail || IsAjaxRequest == false)
                {
                    foreach (StateRequiredColumnModel col in fields)
                    {
                        // Each missing column is flagged under two keys, the column itself and its
                        // Value member, so the view can mark whichever input it renders for that
                        // column.
                        ModelState.AddModelError("customCols." + col.sColumn, Resources.Localization.FillInThisField);
                        ModelState.AddModelError("customCols." + col.sColumn + ".Value", Resources.Localization.FillInThisField);
                    }

                    return View(model);
                }
                else
                {
                    // The client-side script reads the Vyjimka flag to tell an error reply apart
                    // from a successful result, and then shows Message.
                    return Json(new
                    {
                        Vyjimka = true,
                        Message = errorMessage
                    }
                    );
                }
            }
            catch (Mimerex.API.SD.Exceptions.ValidationException ex)
            {
                // Validation failures follow the same split as the required-field case, but the
                // message goes in as a model-wide error rather than a per-field one.
                if (model.Popup || model.IsDetail || IsAjaxRequest == false)
                {
                    ModelState.AddModelError(string.Empty, ex.Message);

                    return View(model);
                }
                else
                {
                    return Json(new
                    {
                        Vyjimka = true,
                        Message = ex.Message
                    }
                    );
                }
            }
            catch (ApprovalInProgressException ex)
            {
                // An approval still in progress always re-renders the view with its message,
                // whatever the request type.
                ModelState.AddModelError(string.Empty, ex.Message);

                return View(model);
            }
            catch (FormatException)
            {
                // A format error re-renders the form with no extra message; any errors already in
                // ModelState stay visible.
                return View(model);
            }
        }

        /// <summary>
        /// Opens the transition form for ticket id and target state; changeSolver is passed
        /// straight into the model.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public ActionResult ChangeTicketState(int id, int state, bool changeSolver = false)
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/transit-to-state");

            var model = new ChangeTicketStateModel(id, state);

            model.ChangeSolver = changeSolver;

            return View(model);
        }

        /// <summary>
        /// Renders the add-object dialog; ticketId may be null, and the model is built from it as
        /// given.
        /// </summary>
        public ActionResult AddObject(int? ticketId)
        {
            AddTicketObjectModel model = new AddTicketObjectModel(ticketId);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/add-object");

            return PartialView("_AddObject", model);
        }

        /// <summary>
        /// Saves a new object link for the ticket and answers with JSON 1 on success, or with the
        /// dialog re-rendered otherwise.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.HttpPost, Microsoft.AspNetCore.Mvc.ValidateAntiForgeryToken]
        public ActionResult AddObject(AddTicketObjectModel model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/add-object");

            try
            {

                // ObjectId is checked by hand here, so an empty selection adds a field error
                // before the ModelState check below.
                if (!model.ObjectId.HasValue)
                {
                    ModelState.AddModelError("ObjectId", Resources.Localization.FillInThisField);
                }

                if (ModelState.IsValid)
                {
                    model.Create();

                    return Json(1); //OK
                }

                return PartialView("_AddObject", model);
            }
            catch (Exception ex)
            {
                // Any failure in Create is shown as a model-wide error inside the same dialog
                // instead of escaping as a server error.
                ModelState.AddModelError("", ex.Message);
                return PartialView("_AddObject", model);
            }
        }

        /// <summary>
        /// Unlinks objects from a ticket on behalf of the current person; ids is a comma-separated
        /// list such as "4,17,22".
        /// </summary>
        [Microsoft.AspNetCore.Mvc.HttpPost, Microsoft.AspNetCore.Mvc.ValidateAntiForgeryToken]
        public ActionResult RemoveObjects(int ticketId, string ids)
        {
            try
            {
                List<int> objectIds = ids.ToIntList(',');
                Mimerex.API.SD.Relation.RemoveWithObjectsByIds(ticketId, objectIds, Infrastructure.PersonPrincipal.CurrentPersonId);
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                // Every failure, including a bad ids string, is turned into an HTTP 500 that
                // carries the original message.
                throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Returns the template's column map, plus one HTML snippet per attachment copied from the
        /// template into the temporary upload area named by attachmentsUniqueUploadId.
        /// </summary>
        public JsonResult GetTicketTemplateColumns(int ticketTemplateId, string attachmentsUniqueUploadId)
        {
            Dictionary<string, string> map = tHdTicket.GetTicketTemplateColumnsMap(ticketTemplateId);

            ITemporaryDocumentsStore tempStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();

            // Files are copied into the temporary store under the caller's upload id, so the
            // remove links built below point at these copies and not at the template's own
            // documents.
            IDictionary<Guid, StreamedDocument> retrievedFiles = tempStore.CopyFromTemplate(new Guid(attachmentsUniqueUploadId), ticketTemplateId);

            foreach (var item in retrievedFiles)
            {
                if (string.IsNullOrEmpty(item.Value.Url))
                {
                    // Size label uses integer division: 500 bytes gives "(500 B)", 2048 gives "(2
                    // kB)", 3,000,000 gives "(2 MB)"; a null document or a negative length gives
                    // an empty label.
                    string len = item.Value.oDocument == null ? "" : ((item.Value.oDocument.Length < 0) ? "" : (item.Value.oDocument.Length < 1024 ? "(" + item.Value.oDocument.Length + " B)" :
                            (item.Value.oDocument.Length < (1024 * 1024) ? "(" + item.Value.oDocument.Length / 1024 + " kB)" :
                             "(" + item.Value.oDocument.Length / (1024 * 1024) + " MB)")));

                    string val = "<span ><a tabindex=\"1\" class=\"download\" href=\"" + UrlHelper.DefaultAction("Temporary", "Document", new { id = item.Key.ToString(), uniqueId = attachmentsUniqueUploadId }) + "" + "\">";
                    val = val + WebUtility.HtmlEncode(item.Value.sDocument) + "</a>" + len;

                    val = val + "<a href=\"#\" tabindex=\"1\" class=\"delete\" data-rmhref=\"" + UrlHelper.DefaultAction("RemoveTemporary", "Document", new { id = item.Key.ToString(), uniqueId = attachmentsUniqueUploadId });
                    val = val + "\" onclick=\"removeTemp(this); return false;\"><div class=\"icon-after-text dismiss_20_regular\"></div></a><br /></span>";

                    // Keys look like "$Attachment-File" followed by the original document id, so a
                    // second entry with the same OriginalId overwrites the first.
                    map["$Attachment-File" + item.Value.OriginalId.ToString()] = val;
                }
                else
                {
                    // A link attachment has a URL and no stored file, so the URL is shown as the
                    // link text, followed by the localized link marker and no size.
                    string val = "<span><a tabindex=\"1\" class=\"download\" href=\"" + WebUtility.HtmlEncode(item.Value.Url) + "" + "\">" + WebUtility.HtmlEncode(item.Value.Url) + "</a>" + Resources.Localization.LinkAttachment;

                    val = val + "<a href=\"#\" tabindex=\"1\" class=\"delete\" data-rmhref=\"" + UrlHelper.DefaultAction("RemoveTemporary", "Document", new { id = item.Key.ToString(), uniqueId = attachmentsUniqueUploadId });
                    val = val + "\"onclick=\"removeTemp(this); return false; \"><div class=\"icon-after-text dismiss_20_regular\"></div></a><br /></span>";

                    map["$Attachment-File" + item.Value.OriginalId.ToString()] = val;
                }
            }

            // The map is serialized to text first, so the response body is a JSON string whose
            // content is itself JSON, and the client must parse it twice.
            return Json(JsonConvert.SerializeObject(map));
        }

        /// <summary>
        /// Builds the starting description for a new ticket from the current person's default email
        /// signature, or returns an empty string when there is none.
        /// </summary>
        public JsonResult GetTicketDescriptionWithSignature(string uniqueUploadId)
        {
            string signature = Infrastructure.PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml();
            string strippedDesc = string.Empty;

            if (!string.IsNullOrEmpty(signature))
            {
                // The signature is placed after a line break and an empty paragraph, leaving room
                // above it for the user's own text.
                strippedDesc = "<br /> <p />" + signature;

                string idToCIDmap;
                // The text produced by the out parameter replaces the description outright; it is
                // then passed on to the in-text image step.
                tAct.GetAttachmentsNotImagesWithCID(strippedDesc, strippedDesc, new List<tDocument>(), out idToCIDmap);
                strippedDesc = idToCIDmap;

                // Images in the signature are tied to the temporary upload id; new Guid throws a
                // FormatException if uniqueUploadId is not a valid GUID.
                strippedDesc = AttachmentHelper.InsertIntextImageTemporaryToHtml(strippedDesc, new Guid(uniqueUploadId));
            }

            return Json(JsonConvert.SerializeObject(strippedDesc));
        }

        /// <summary>
        /// Shows how the state-change notification would look, with a marked placeholder standing
        /// in for the comment the requester will receive.
        /// </summary>
        public ActionResult ShowTicketStateChangeNotificationPreview(int ticketId, int stateId)
        {
            // The lowercased localized label is wrapped in escaped angle brackets, so the preview
            // shows it as literal text in angle brackets, styled by the span's class.
            HtmlTextModel data = new HtmlTextModel("<span class=\"MimerexApprovalCommentForApproverPreview\">&lt;" + Resources.Localization.CommentForRequester.ToLower() + "&gt;</span>", null);
            string text = Mimerex.API.SD.Ticket.GetChangeStateTemplate(ticketId, stateId
                , Infrastructure.PersonPrincipal.CurrentPerson.LocaleId(), true, data, false);

            // Embedded image markers such as [$cid:123$] are rewritten to the URL of
            // Document/Get/123, so the images load in the browser preview.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\[\$cid:([0-9]+)\$\]", UrlHelper.Content("Document/Get/$1"));

            return PartialView("_StateChangeNotificationPreview", text);
        }

        /// <summary>
        /// Redirects to a new email act that replies to all on the most recent act involving the
        /// requester, or falls back to the ticket's starting act.
        /// </summary>
        public ActionResult ReplyToRequester(int ticketId, bool? popup)
        {
            int? sourceActId = null;
            string replyTo = null;

            // select most recent outgoing act
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Picks the newest act that has a sender and whose sender or recipients match
                // either of the ticket's two requester emails, leaving out acts of kind 9.
                string sql = @"
            select top 1 ta.iActId 
                    from tHdTicket hdt
            inner join tAct ta on ta.liActHdTicketId = hdt.iHdTicketId
                    where hdt.iHdTicketId = @ticketId
            and (ta.sActFrom is not null
                or ta.sActFromEmail is not null)
                and (ta.sActFromEmail = hdt.sHdTicketUserEmail 
                or ta.sActTo like '%'+hdt.sHdTicketUserEmail+'%'
                or ta.sActToEmail like '%'+hdt.sHdTicketUserEmail+'%' 
                or ta.sActCc like '%'+hdt.sHdTicketUserEmail+'%'
                or ta.sActFromEmail = hdt.UserEmail2
                or ta.sActTo like '%'+hdt.UserEmail2+'%'
                or ta.sActToEmail like '%'+hdt.UserEmail2+'%' 
                or ta.sActCc like '%'+hdt.UserEmail2+'%')
                and ta.liActKindId != 9
            order by ta.dAct desc";
                // With no matching row, FirstOrDefault on int? yields null, which triggers the
                // fallback below.
                sourceActId = scope.Connection.Query<int?>(sql, new { ticketId }, scope.Transaction).FirstOrDefault();
            }

            // nie je kam odpovedat - pouzime prvy relevantna akt
            if (sourceActId == null)
            {
                // Fallback: reply to the starting act and fill replyTo by hand, since no earlier
                // correspondence gives an address to use.
                tAct startingAct = tHdTicket.GetStartingAct(ticketId);

                sourceActId = startingAct.iActId;

                tHdTicket ticket = tHdTicket.Get(ticketId);

                tPerson ticketUser = tPerson.Get(ticket.liHdTicketUserPersonId);

                // Prefers the requester person's main email, then their second email; if both are
                // empty, replyTo stays null.
                if (!string.IsNullOrEmpty(ticketUser.sPersonEmail))
                {
                    replyTo = $"{ticketUser.sPerson} <{ticketUser.sPersonEmail}>;";
                }
                else if (!string.IsNullOrEmpty(ticketUser.Email2))
                {
                    replyTo = $"{ticketUser.sPerson} <{ticketUser.Email2}>;";
                }

                // When someone else created the starting act, the ticket's stored requester email
                // wins over the creator's email; if neither is set, the address chosen above is
                // kept.
                if (startingAct.CreatedByPersonId.HasValue && startingAct.CreatedByPersonId != ticketUser.iPersonId)
                {
                    var person = tPerson.Get(startingAct.CreatedByPersonId.Value);
                    if (!string.IsNullOrEmpty(ticket.sHdTicketUserEmail))
                    {
                        replyTo = $"{ticket.sHdTicketUser} <{ticket.sHdTicketUserEmail}>;";
                    }
                    else if (!string.IsNullOrEmpty(person.sPersonEmail))
                    {
                        replyTo = $"{person.sPerson} <{person.sPersonEmail}>;";
                    }
                }

            }

            // The reply is always opened as an email act sent as reply-to-all; replyTo is null
            // whenever the query above found an act.
            return RedirectToAction("New", "Act", new { id = sourceActId, actKindId = tActKind.ActKind.Email, replyAction = "ReplyToAll", popup, replyTo, sendAsReply = true });
        }
    }
}
