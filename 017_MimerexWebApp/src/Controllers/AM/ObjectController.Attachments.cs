/*
 * Serves the object page's attachment endpoints and a node lookup: one JSON action returns node
 * suggestions either by search text or by a delimited list of ids, others attach staged files or a
 * link to an object, remove attachments, or report whether the current user may edit an object.
 * Each action that changes attachments first checks the current person's Edit right on the object
 * and answers 403 when it is missing, before any service call. File attachment relies on a
 * temporary document store keyed by a GUID, whose entries are read here and then cleared.
 * Successful changes answer with the JSON number 1.
 */
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using static Mimerex.WebApp.Models.tblNode;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Controllers.AM
{

    public partial class ObjectController : Infrastructure.Controller
    {
        /// <summary>
        /// Dispatches on model.Type: "suggestion" treats Query as search text, "value" treats it as
        /// a delimited list of node ids, and any other type yields a 400 error.
        /// </summary>
        [HttpPost]
        public JsonResult SuggestNodeUser(SuggestQueryModel model)
        {
            // A missing model gives an empty list rather than an error.
            if (model == null)
            {
                return Json(new List<SuggestNodeModel>());
            }

            if (model.Type == "suggestion")
            {
                var users = tblNode.GetNodeUserSuggestion(model.Query);
                var suggestions = new List<SuggestNodeModel>();

                // The suggestion list is capped at 50 entries; NameWithPath holds just the name,
                // the same as Name.
                foreach (var user in users.Take(50))
                {
                    suggestions.Add(new SuggestNodeModel
                    {
                        Id = user.intNodeId,
                        Name = user.txtName,
                        Path = user.txtPath,
                        NameWithPath = user.txtName
                    });
                }

                return Json(suggestions);
            }
            else if (model.Type == "value")
            {
                // Only the first character of Delimiter is used, so with Query "12,40" and
                // Delimiter "," the ids 12 and 40 are looked up in that order.
                var nodeIds = model.Query?.Split(model.Delimiter[0]);
                var suggestions = new List<SuggestNodeModel>();

                if (!String.IsNullOrEmpty(model.Query))
                {
                    foreach (var nodeId in nodeIds)
                    {
                        // Each id is parsed as an integer, and ids whose lookup returns null are
                        // skipped rather than reported.
                        var node = tblNode.GetSpecificNodeSuggestionForMoving(Int32.Parse(nodeId)); 
                        if (node != null)
                        {
                            suggestions.Add(new SuggestNodeModel
                            {
                                Id = node.intNodeId,
                                Name = node.txtName,
                                Path = node.txtPath,
                                NameWithPath = node.txtName
                            });
                        }
                    }
                }

                return Json(suggestions);
            }
            else
            {
                throw new Infrastructure.CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
            }
        }

        /// <summary>
        /// Attaches every file staged under uniqueId to object id, then empties that staging entry.
        /// </summary>
        public ActionResult AddFile(int id, Guid uniqueId)
        {
            if (!Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, Mimerex.API.AM.Model.ObjectRight.Right.Edit))
            {
                throw new Infrastructure.CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.CannotBeEdited));
            }

            var temporaryDocumentsStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            var files = temporaryDocumentsStore.ToApiAttachments(uniqueId);
            // The service is called only when something was staged, so an empty upload adds
            // nothing but still clears the store and returns 1.
            if (files.Any())
            {
                objectAttachmentService.AddFiles(id, files);
            }
            // Runs after AddFiles, so the staged files are dropped only once they are attached or
            // when none were found.
            temporaryDocumentsStore.RemoveAll(uniqueId);

            return Json(1);
        }

        /// <summary>
        /// Renders the add-link dialog with its help link; the Edit check runs here too, so users
        /// without the right never see the form.
        /// </summary>
        public ActionResult AddLink(int id)
        {
            if (!Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, Mimerex.API.AM.Model.ObjectRight.Right.Edit))
            {
                throw new Infrastructure.CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.CannotBeEdited));
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/attachments/add-link");
            
            return PartialView("~/Views/AM/Object/_AddLink.cshtml", new AddLinkViewModel(id));
        }

        /// <summary>
        /// Re-checks the right against the posted ObjectId, because the form value arrives from the
        /// client.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddLink(AddLinkViewModel model)
        {
            if (!Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, model.ObjectId, Mimerex.API.AM.Model.ObjectRight.Right.Edit))
            {
                throw new Infrastructure.CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.CannotBeEdited));
            }

            // An empty Url sends the dialog back with a field error and the help link restored,
            // instead of a JSON result.
            if (String.IsNullOrEmpty(model.Url))
            {
                ModelState.AddModelError("Url", Localization.FillInThisField);
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/attachments/add-link");

                return PartialView("~/Views/AM/Object/_AddLink.cshtml", model);
            }

            objectAttachmentService.AddLink(model.ObjectId, model.Url);
            return Json(1);
        }

        /// <summary>
        /// Removes the given attachment ids from objectId once the Edit check passes.
        /// </summary>
        [HttpPost]
        public ActionResult RemoveAttachment(int objectId, IEnumerable<int> attachmentIds)
        {
            if (!Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectId, Mimerex.API.AM.Model.ObjectRight.Right.Edit))
            {
                throw new Infrastructure.CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.CannotBeEdited));
            }

            objectAttachmentService.RemoveAttachment(objectId, attachmentIds);
            return Json(1);
        }

        [HttpGet]
        public ActionResult CanCurrentUserEditObjectProp(int nodeId)
        {
            // An AM administrator gets true without the object right being checked; everyone else
            // needs the Edit right on nodeId.
            var canCurrentUserEditObjectProp = PersonPrincipal.CurrentPerson.IsAMAdmin() || Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, nodeId, Mimerex.API.AM.Model.ObjectRight.Right.Edit);
            return Json(canCurrentUserEditObjectProp);
        }
    }
}
