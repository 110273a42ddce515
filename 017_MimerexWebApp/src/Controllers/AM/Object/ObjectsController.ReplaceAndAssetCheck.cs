/*
 * Serves the object replace dialog and a few small JSON endpoints for recycle bin info, remembered
 * selections and asset checks. ReplacePost renders the replace partial for the chosen node ids.
 * The form posts back to Replace, which validates the input, parses the ids, calls the API replace
 * and turns each expected failure into a JSON payload that keeps success true and carries an
 * HTML-formatted error message. The asset check and selection actions hand the ids to
 * objectsService and return 0 when no error is raised.
 */
using Mimerex.API;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Pagination;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.AM.Validation;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Kendo;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Mvc;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    public partial class ObjectsController : Infrastructure.Controller
    {
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
        [HttpPost]
        public ActionResult ReplacePost(IEnumerable<int> nodeIds)
        {
            ReplaceObjectViewModel result = new ReplaceObjectViewModel(nodeIds);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/replace");
            return PartialView("~/Views/AM/Objects/_Replace.cshtml", result);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
        [HttpPost]
        public ActionResult Replace(ReplaceObjectViewModel viewModel)
        {
            // Both fields are required; any error here makes the action re-render the partial with
            // messages instead of replacing.
            if (viewModel.Objects == null)
            {
                ModelState.AddModelError("Objects", Localization.FillInThisField);
            }
            if (viewModel.ReplaceWithId == null)
            {
                ModelState.AddModelError("ReplaceWithId", Localization.FillInThisField);
            }
            if (!ModelState.IsValid)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/replace");
                return PartialView("~/Views/AM/Objects/_Replace.cshtml", viewModel);
            }

            // Objects is a comma-separated id list, so "4,7" becomes 4 and 7; a non-numeric entry
            // makes int.Parse throw.
            viewModel.Ids = viewModel.Objects.Split(',').Select(int.Parse);
            bool reload = false;

            try
            {
                reload = API.AM.Object.Replace(viewModel.Ids, viewModel.ReplaceWithId.Value, viewModel.MoveOriginToId, PersonPrincipal.CurrentPersonId);

                // The write-right check runs after the API replace; if it fails, the client gets
                // the not-replaced message instead of the redirect payload.
                if (!apiObjectRightService.HasUserObjectsRight(PersonPrincipal.CurrentPersonId, viewModel.Ids, API.AM.Model.ObjectRight.Right.Write))
                {
                    var errorMessage = $"{Localization.SomeObjectWereNotReplaced}\r\n{Localization.InsufficientPermissions}";
                    // Line breaks become <br /> so the client shows each message on its own line.
                    return Json(new { success = true, errorMessage = errorMessage.Replace("\r\n", "<br />") });
                }
            }
            catch (InvalidBulkMoveException ex)
            {
                // A null FailedObjectIds counts as no failed objects.
                var ignoredObjIds = ex.FailedObjectIds ?? Enumerable.Empty<int>();
                // For ids {1,2,3}, failed {2} gives true because 1 and 3 remain, while failed
                // {1,2,3} gives false.
                var partialSuccess = viewModel.Ids.Except(ignoredObjIds).Any();
                // Sent as objects, this tells the client whether more than one id was submitted.
                var hasMultipleIds = viewModel.Ids.Count() > 1;

                return Json(new
                {
                    success = true,
                    errorMessage = ex.Message.Replace("\r\n", "<br />"),
                    ignoredIds = ignoredObjIds,
                    partialSuccess,
                    objects = hasMultipleIds
                });
            }
            catch (UnauthorizedAccessException)
            {
                var errorMessage = $"{Localization.SomeObjectWereNotReplaced}\r\n{Localization.InsufficientPermissions}";
                return Json(new { success = true, errorMessage = errorMessage.Replace("\r\n", "<br />") });
            }
            catch (ObjectMoveAutoActionException ex)
            {
                var errorMessage = $"{Localization.SomeObjectWereNotReplaced}\r\n{ex.Message}";
                return Json(new { success = true, errorMessage = errorMessage.Replace("\r\n", "<br />") });
            }

            // success is the API's return value, and the client redirects to the object list when
            // several ids were replaced, otherwise to the replacement node.
            return Json(new { success = reload, redirectAsObjects = viewModel.Ids.Count() > 1, redirectObjectNodeId = viewModel.ReplaceWithId.Value });
        }

        [HttpGet]
        public async Task<IActionResult> GetTrashInfoAsync()
        {
            var nodeIdRecycleBin = await objectsService.GetRecycleBinNodeIdAsync();
            // The client gets the recycle bin node id together with the current user's AM admin
            // flag.
            return Json(new { nodeIdRecycleBin, isAMAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin() });
        }

        [HttpPost]
        public IActionResult RememberSelected(IEnumerable<int> ids)
        {
            // Duplicate ids are dropped, and a null list is saved as empty.
            objectsService.SaveLastSelectedObjects(ids?.Distinct() ?? Array.Empty<int>());
            return Json(0);
        }

        [HttpPost]
        public ActionResult AddToAssetCheck(IEnumerable<int> ids)
        {
            try
            {
                objectsService.AddToAssetCheck(ids);
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is turned into an errorMessage payload; any other
                // exception propagates.
                return Json(new { errorMessage = ex.Message });
            }
            return Json(0);
        }

        [HttpPost]
        public ActionResult ConfirmAssetCheck(IEnumerable<int> ids)
        {
            try
            {
                objectsService.ConfirmAssetCheck(ids);
            }
            catch (InvalidOperationException ex)
            {
                // Same error mapping as AddToAssetCheck.
                return Json(new { errorMessage = ex.Message });
            }
            return Json(0);
        }
    }
}
