/*
 * Serves the organization suggestion lookup, the move dialog with its submit action, and bulk
 * removal of objects for the objects controller. SuggestAmOrganizations branches on the query
 * type: "suggestion" searches organizations by text, "value" turns a delimited list of ids back
 * into entries, and any other type is rejected. MovePost builds the move dialog, taking nodes and
 * a default destination from a ticket when those are absent. Move checks the posted form, hands
 * the work to objectsService.Move, and answers with JSON or re-renders the dialog with errors.
 * RemoveAsync deletes in bulk and turns each failure type into its own JSON error shape.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Objects;
using static Mimerex.WebApp.Models.tblNode;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;


namespace Mimerex.WebApp.Controllers.AM
{
    /// <summary>
    /// Objects.
    /// </summary>
    public partial class ObjectsController : Infrastructure.Controller
    {
        /// <summary>
        /// GET: /AM/Objects/SuggestAmOrganizations.
        /// </summary>
        public async Task<JsonResult> SuggestAmOrganizations(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            // The linked token is cancelled when either the caller's token or the client's request
            // abort fires, and both lookups below receive it.
            var linkedCancelToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            if (model.Type == "suggestion")
            {
                // Node rights are applied only when the current person lacks the
                // asset-administrator global role and node rights are in use.
                var useNodeRights = !PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true) && tPerson.UsingNodeRights();
                var amOrganizations = await tblNode.GetAmOrganizationsSuggestionWithTopAsync(model.Query, 20, linkedCancelToken.Token, useNodeRights);
                var suggests = new List<SuggestAmUserModel>();
                // Take(50) caps the number of entries returned, whatever the query yields.
                foreach (var item in amOrganizations.Take(50))
                {
                    // Name and NameWithPath both receive ObjectName, and the organization's
                    // Address is returned as Location.
                    suggests.Add(new()
                    {
                        Id = item.Id,
                        Name = item.ObjectName,
                        NameWithPath = item.ObjectName,
                        Path = item.Path,
                        Location = item.Address
                    });
                }
                return Json(suggests);
            }
            if (model.Type == "value")
                return await SearchAmOrganizationBySugestModelAsync(model, linkedCancelToken.Token);
            // A Type other than "suggestion" or "value" ends in a 400 Bad Request.
            throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
        }

        /// <summary>
        /// Resolves a list of ids into suggestion entries, using only the first character of
        /// Delimiter as the separator. For example, "12;abc;0;7" with ';' looks up 12 and then 7.
        /// Non-numeric and non-positive parts are skipped, ids with no match are dropped, and each
        /// lookup runs in turn with useRights set to false.
        /// </summary>
        async Task<JsonResult> SearchAmOrganizationBySugestModelAsync(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            var suggests = new List<SuggestAmUserModel>();

            // A null or empty query returns an empty JSON array.
            if (!String.IsNullOrEmpty(model.Query))
            {
                var values = model.Query.Split(model.Delimiter[0]);
                foreach (var v in values)
                {
                    int i;
                    if (int.TryParse(v, out i) && i > 0)
                    {
                        var ob = await tblNode.GetSpecificAmOrganizationSuggestionAsync(i, cancellationToken, useRights: false);
                        if (ob != null)
                            suggests.Add(new()
                            {
                                Id = ob.Id,
                                Name = ob.ObjectName,
                                NameWithPath = ob.ObjectName,
                                Path = ob.Path,
                                Location = ob.Address
                            });
                    }
                }
            }
            return Json(suggests);
        }

        /// <summary>
        /// POST: /AM/Objects/MovePost.
        /// </summary>
        /// <param name="nodeIds">Objects identifiers</param>
        /// <param name="destinationId">Destionation identifiers</param>
        /// <param name="templates">Move templates</param>
        /// <param name="detail">Detail</param>
        /// <param name="ticketId">Optional, when move for ticket.</param>
        [HttpPost]
        public ActionResult MovePost(IEnumerable<int> nodeIds, int? destinationId, Boolean templates = false, Boolean detail = false, int? ticketId = null)
        {
            // A ticket that arrives with no node ids supplies its own nodes to move.
            if (ticketId.HasValue && !nodeIds.Any())
                nodeIds = TicketNode.GetNodes(ticketId.Value);

            var model = new MoveObjectModel(nodeIds, destinationId, templates);
            var viewModel = model.MapToViewModel();
            //ticket quick help - default destination action
            if (ticketId.HasValue && !destinationId.HasValue)
            {
                var actualTicket = Ticket.GetById(ticketId.Value);
                // The default destination is the user node of the ticket's requested-for person.
                // If the ticket or that person is missing, 0 is passed instead.
                viewModel.DestId = Person.GetUserNodeId(actualTicket?.RequestedForPersonId ?? 0);
            }
            viewModel.TicketId = ticketId;
            // The ids are joined with commas, and Move later splits them back on the same
            // character.
            viewModel.Objects = string.Join(",", viewModel.Ids);
            viewModel.Templates = templates;
            viewModel.IsDetail = detail;
            // The view receives the ids of the group special object and the user default profile
            // object as destination ids.
            viewModel.DestIdsForUserComputerInfoText = [Mimerex.API.AM.Object.GetSpecialObject(ObjectClass.Code.Group).intNodeId, objectService.GetObjectIdByCode(ObjectClass.Code.UserDefaultProfile)];
            viewModel.MovingComputerOrUser = objectsService.ContainsAnyComputerOrUser(viewModel.Ids);
            viewModel.ShowCommentForRecipientField = objectsService.ShowCommentForRecipientField(viewModel.Ids, destinationId);

            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/move");
            return PartialView("~/Views/AM/Objects/_Move.cshtml", viewModel);
        }

        /// <summary>
        /// POST: /AM/Objects/ShowCommentForRecipientField.
        /// </summary>
        [HttpPost]
        public JsonResult ShowCommentForRecipientField(IEnumerable<int> nodeIds, int? destinationId)
        {
            var result = objectsService.ShowCommentForRecipientField(nodeIds, destinationId);
            return Json(new { result });
        }

        /// <summary>
        /// POST: /AM/Objects/Move.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Move(MoveObjectViewModel model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/move");
            // The node path is resolved before validation so that it can be returned both on
            // success and in the bulk-move error response.
            IEnumerable<int> nodePath = null;
            if (model.DestId != null)
                nodePath = Mimerex.API.AM.Object.GetNodePath(PersonPrincipal.CurrentPersonId, (int)model.DestId);

            try
            {
                if (String.IsNullOrWhiteSpace(model.Objects))
                {
                    ModelState.AddModelError("Objects", Localization.FillInThisField);
                    return PartialView("~/Views/AM/Objects/_Move.cshtml", model);
                }

                if (!model.DestId.HasValue)
                {
                    ModelState.AddModelError("DestId", Localization.FillInThisField);
                    return PartialView("~/Views/AM/Objects/_Move.cshtml", model);
                }

                // Each comma-separated entry is parsed with int.Parse, so only plain integers are
                // accepted.
                model.Ids = model.Objects.Split(',').Select(int.Parse);
                objectsService.Move(model.Ids, (int)model.DestId, model.ForceCheck, model.ShowCommentForRecipientField, model.CommentForRecipient, model.TicketId);
                return Json(new { error = false, nodePath = nodePath });
            }
            catch (InvalidBulkMoveException ex)
            {
                // Line breaks in the message are converted to HTML breaks for display. This
                // failure is flagged as not recoverable and reports the ids that the exception
                // lists.
                return Json(new { error = true, recoverableError = false, message = ex.Message.Replace("\r\n", "<br />"), nodePath = nodePath, failedNodeIds = ex.FailedObjectIds });
            }
            catch (InvalidOperationException ex)
            {
                // This failure is flagged as recoverable and reports every requested id as failed,
                // because the exception carries no per-object list.
                return Json(new { error = true, recoverableError = true, message = ex.Message.Replace("\r\n", "<br />"), failedNodeIds = model.Ids });
            }
            catch (ObjectMoveAutoActionException ex)
            {
                // Auto-action failures and invalid moves do not return JSON. They fall through to
                // re-render the dialog, carrying the message on the model or in ModelState.
                model.AutoActionErrorMessage = ex.Message;
            }
            catch (InvalidMoveException ex)
            {
                ModelState.AddModelError("DestId", ex.Message);
            }

            return PartialView("~/Views/AM/Objects/_Move.cshtml", model);
        }

        [HttpPost]
        public async Task<ActionResult> RemoveAsync(IEnumerable<int> ids, bool forceCheck = false, CancellationToken cancellationToken = default)
        {
            try
            {
                // forceCheck is passed through unchanged to the service.
                await objectsService.RemoveBulkAsync(ids, forceCheck, cancellationToken);
                // A successful removal returns only an error flag set to false.
                return Json(new { Error = false });
            }
            catch (InvalidBulkDeleteException ex)
            {
                // A bulk delete failure returns the exception's list of object ids that could not
                // be removed.
                return Json(new
                {
                    error = true,
                    message = ex.Message,
                    failedObjectIds = ex.FailedObjectIds
                });
            }
            catch (ObjectsHaveResponsibilityIssuesException ex)
            {
                // Responsibility issues ask for confirmation only when forceCheck was false. A
                // request that was already forced gets a plain error with confirm set to false.
                return Json(new
                {
                    error = true,
                    confirm = !forceCheck,
                    message = ex.Message,
                    confirmText = Localization.DeleteResponsibilitiesTitle
                });
            }
            catch (Exception ex)
            {
                // Any other exception is returned as a JSON error message and is not rethrown.
                return Json(new
                {
                    error = true,
                    message = ex.Message
                });
            }
        }
    }
}
