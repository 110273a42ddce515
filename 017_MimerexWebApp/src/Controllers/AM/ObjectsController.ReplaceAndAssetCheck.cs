/*
 * Handles the replace form and a few small object-list actions. The replace path goes from
 * ReplacePost, which renders the form partial, to Replace, which either redisplays the same
 * partial with field errors or answers with JSON carrying IsJsonInsteadOfView and a message in
 * which CRLF becomes <br />. GetTrashInfoAsync, RememberSelected, AddToAssetCheck and
 * ConfirmAssetCheck pass their input to objectsService and reply with small JSON values.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using ModuleAM = Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service;
using Mimerex.API.AM.Exceptions;

using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.ViewModels.AM;
using WebAppService = Mimerex.WebApp.Service;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Service.AM;


namespace Mimerex.WebApp.Controllers.AM
{
    /// <summary>
    /// Implementuje požadavky uživatelského prostředí
    /// v rámci správy objektů.
    /// </summary>
    public partial class ObjectsController : WebApp.Infrastructure.Controller
    {
        [HttpPost]
        public ActionResult ReplacePost(IEnumerable<int> nodeIds)
        {
            var viewModel = new ReplaceObjectViewModel(nodeIds);

            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/replace");

            return PartialView("~/Views/AM/Objects/_Replace.cshtml", viewModel);
        }

        [HttpPost]
        public ActionResult Replace(ReplaceObjectViewModel viewModel)
        {
            // Objects is only checked for null. An empty or non-integer part later fails in
            // Int32.Parse with FormatException, which none of the handlers below catch.
            if (viewModel.Objects == null)
            {
                ModelState.AddModelError("Objects", Localization.FillInThisField);
            }

            if (!viewModel.ReplaceWithId.HasValue)
            {
                ModelState.AddModelError("ReplaceWithId", Localization.FillInThisField);
            }

            // Both checks run before this test, so a form missing both fields shows both errors at
            // once.
            if (!ModelState.IsValid)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/replace");
                return PartialView("~/Views/AM/Objects/_Replace.cshtml", viewModel);
            }

            // ID objektu na presun
            viewModel.Ids = viewModel.Objects.Split(',').Select(Int32.Parse);
            // isSuccess stays false unless Replace returns normally, and it becomes
            // IsJsonInsteadOfView in the final reply.
            bool isSuccess = false;

            try
            {
                // Once Replace has returned, a missing create-subobject right for the current
                // person on the ids yields the insufficient-permissions warning instead of the
                // final reply.
                isSuccess = ModuleAM.Object.Replace(viewModel.Ids, viewModel.ReplaceWithId.Value, viewModel.MoveOriginToId, PersonPrincipal.CurrentPersonId);

                // Kontrola prav
                if (!this.apiObjectRightService.HasUserObjectsRight(PersonPrincipal.CurrentPersonId, viewModel.Ids, ObjectRight.Right.CreateSubObject))
                {
                    string objReplaceWarninMessage = Localization.SomeObjectWereNotReplaced + "\r\n" + Localization.InsufficientPermissions;
                    return Json(new
                    {
                        IsJsonInsteadOfView = true,
                        output = objReplaceWarninMessage.Replace("\r\n", "<br />")
                    });
                }
            }
            catch (InvalidBulkMoveException e)
            {
                // A null failed-id list is treated as empty, so every selected id then counts as
                // replaced.
                IEnumerable<int> deletedObjectIds = e.FailedObjectIds ?? Enumerable.Empty<int>();

                // If the ids are 1,2,3 and only 2 failed, this is true. If all three failed, it is
                // false.
                bool someObjectReplaced = viewModel.Ids.Except(deletedObjectIds).Any();
                // Ids is a lazy Split/Select query, so each Count() parses the string again.
                bool isMultipleObjectReplace = viewModel.Ids.Count() > 1;

                return Json(new
                {
                    IsJsonInsteadOfView = true,
                    output = e.Message.Replace("\r\n", "<br />"),
                    objectIds = deletedObjectIds,
                    someObjectMoved = someObjectReplaced,
                    isMultipleObjectReplace = isMultipleObjectReplace
                });
            }
            catch (UnauthorizedAccessException)
            {
                // This is the same warning text as the rights check above, so the client sees one
                // message for both causes.
                string objReplaceWarninMessage = Localization.SomeObjectWereNotReplaced + "\r\n" + Localization.InsufficientPermissions;
                return Json(new
                {
                    IsJsonInsteadOfView = true,
                    output = objReplaceWarninMessage.Replace("\r\n", "<br />")
                });
            }
            catch (ObjectMoveAutoActionException e)
            {
                // The localized prefix comes first and the exception text goes on the next line.
                var message = Localization.SomeObjectWereNotReplaced + "\r\n" + e.Message;

                return Json(new
                {
                    IsJsonInsteadOfView = true,
                    output = message.Replace("\r\n", "<br />"),
                });
            }

            // On success there is no output message. The client gets the replacement id and
            // whether several objects were involved.
            return Json(new
            {
                IsJsonInsteadOfView = isSuccess,
                isMultipleObjectReplace = viewModel.Ids.Count() > 1,
                replaceWithId = viewModel.ReplaceWithId.Value,
            });
        }

        /// <summary>
        /// Vraci informace o koši
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetTrashInfoAsync()
        {
            // Pozadavek na koš
            int recBinId = await objectsService.GetRecycleBinNodeIdAsync();
            // The client receives the recycle bin node together with whether the current person is
            // an AM administrator.
            bool isUserSrvAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();

            return Json(new { NodeId = recBinId, IsSrvAdmin = isUserSrvAdmin});
        }

        /// <summary>
        /// Uklada identifikátory oznacených uzlů
        /// </summary>
        [HttpPost]
        public IActionResult RememberSelected(IEnumerable<int> ids)
        {
            // Duplicates are dropped before saving, so ids 4,4,7 are stored as 4,7.
            this.objectsService.SaveLastSelectedObjects(ids.Distinct());

            // Zero is the plain success reply. Replies carrying output mean the operation was
            // refused.
            return Json(0);
        }

        /// <summary>
        /// Přidat objekty do auditu
        /// </summary>
        /// <param name="ids">id uzlů</param>
        [HttpPost]
        public ActionResult AddToAssetCheck(IEnumerable<int> ids)
        {
            try
            {
                // Only InvalidOperationException is turned into an output message, and any other
                // exception propagates from the action.
                this.objectsService.AddToAssetCheck(ids);
            }
            catch (InvalidOperationException e)
            {
                return Json(new
                {
                    output = e.Message
                });
            }

            return Json(0);
        }

        /// <summary>
        /// Potvrdí nalezené objekty zodpovědné osoby
        /// </summary>
        [HttpPost]
        public ActionResult ConfirmAssetCheck(IEnumerable<int> ids)
        {
            try
            {
                // The error handling works the same way as in AddToAssetCheck: only
                // InvalidOperationException becomes an output message.
                this.objectsService.ConfirmAssetCheck(ids);
            } catch (InvalidOperationException e)
            {
                return Json(new
                {
                    output = e.Message
                });
            }

            return Json(0);
        }
    }
}
