/*
 * Serves the object detail page with JSON suggestions for picking a node user and with attachment
 * handling for one object. Each action that changes attachments first checks that the current
 * person has the Modify right on the object and otherwise throws a Forbidden error. Changes go
 * through objectAttachmentService. AddFile moves uploads held in the temporary documents store
 * under a uniqueId onto the object and then empties that store. Successful changes answer with the
 * constant JSON 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Mimerex.API.AM;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using static Mimerex.WebApp.Models.tblNode;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.AM;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    public partial class ObjectController : Mimerex.WebApp.Infrastructure.Controller
    {
        /// <summary>
        /// Type picks the mode: "suggestion" searches by text, while "value" turns a delimited id
        /// list back into entries. For example, Query "12;40" with Delimiter ";" looks up nodes 12
        /// and 40. A null model yields an empty list.
        /// </summary>
        [HttpPost]
        public JsonResult SuggestNodeUser(SuggestQueryModel model)
        {
            if (model == null)
                return Json(new List<SuggestNodeModel>());

            if (model.Type == "suggestion")
            {
                var rows = GetNodeUserSuggestion(model.Query);
                var toReturn = new List<SuggestNodeModel>();
                // At most 50 rows are returned, and NameWithPath carries only the name, not the
                // path.
                foreach (var r in rows.Take(50))
                {
                    toReturn.Add(new SuggestNodeModel()
                    {
                        Id = r.intNodeId,
                        Name = r.txtName,
                        Path = r.txtPath,
                        NameWithPath = r.txtName,
                    });
                }

                return Json(toReturn);
            }
            else if (model.Type == "value")
            {
                // Delimiter's first character is read whenever Query is not null, so Delimiter
                // must then be non-empty. int.Parse throws on a part that is not a number.
                var idParts = model.Query?.Split(model.Delimiter[0]);
                var toReturn = new List<SuggestNodeModel>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    foreach (var part in idParts)
                    {
                        var r = Mimerex.WebApp.Models.tblNode.GetSpecificNodeSuggestionForMoving(int.Parse(part));
                        // An id that resolves to no node is dropped without error.
                        if (r != null)
                        {
                            toReturn.Add(new SuggestNodeModel()
                            {
                                Id = r.intNodeId,
                                Name = r.txtName,
                                Path = r.txtPath,
                                NameWithPath = r.txtName,
                            });
                        }
                    }
                }
                return Json(toReturn);
            }

            // Any other Type is answered with a 400 status.
            throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
        }


        public ActionResult AddFile(int id, Guid uniqueId)
        {
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, Mimerex.API.AM.Model.ObjectRight.Right.Modify))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            ITemporaryDocumentsStore temporaryDocumentsStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            // Only the uploads stored under this uniqueId are attached, so one form's uploads stay
            // apart from another's.
            var newFiles = temporaryDocumentsStore.ToApiAttachments(uniqueId);

            if (newFiles.Any())
            {
                objectAttachmentService.AddFiles(id, newFiles);
            }

            // The store is emptied even when nothing was attached, so repeating the call adds no
            // duplicate files.
            temporaryDocumentsStore.RemoveAll(uniqueId);

            return Json(1);
        }

        public ActionResult AddLink(int id)
        {
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, Mimerex.API.AM.Model.ObjectRight.Right.Modify))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }
			ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/attachments/add-link");
            return PartialView("~/Views/AM/Object/_AddLink.cshtml", new AddLinkViewModel(id));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddLink(AddLinkViewModel model)
        {
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, model.ObjectId, Mimerex.API.AM.Model.ObjectRight.Right.Modify))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            // An empty Url re-renders the partial form with a field error; only a filled Url is
            // stored.
            if (string.IsNullOrEmpty(model.Url))
            {
                ModelState.AddModelError("Url", Localization.FillInThisField);
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/attachments/add-link");
                return PartialView("~/Views/AM/Object/_AddLink.cshtml", model);
            }

            objectAttachmentService.AddLink(model.ObjectId, model.Url);

            return Json(1);
        }

        [HttpPost]
        public ActionResult RemoveAttachment(int objectId, IEnumerable<int> attachmentIds)
        {
            // Only the object's right is checked; the attachment ids are passed on unchanged.
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectId, Mimerex.API.AM.Model.ObjectRight.Right.Modify))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            objectAttachmentService.RemoveAttachment(objectId, attachmentIds);
            return Json(1);
        }

        [HttpGet]
        public ActionResult CanCurrentUserEditObjectProp(int nodeId)
        {
            // An AM admin passes without the per-object check. Unlike the other actions, a missing
            // right yields false instead of an exception.
            var result = PersonPrincipal.CurrentPerson.IsAMAdmin() ||
                         ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, nodeId, Mimerex.API.AM.Model.ObjectRight.Right.Modify);

            return Json(result);
        }

    }
}
