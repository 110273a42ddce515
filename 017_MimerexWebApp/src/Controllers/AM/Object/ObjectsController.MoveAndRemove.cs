/*
 * Moves and removes objects for the UI. Move checks the form, calls the objects service and turns
 * each known failure exception into JSON. That JSON tells the client whether to resubmit with a
 * confirmation flag set, or it re-renders the _Move partial with errors. RemoveAsync deletes in
 * bulk and reports failures as JSON in the same way. CheckRightsAndSort keeps only the ids the
 * current person may delete and splits them into sorted and skipped lists. The last two actions
 * only build models for partial views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.Context.AM;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.AM.Object.FilterList;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Common.DataLoading;
using Mimerex.WebApp.Models.Common.DataTable;
using Mimerex.WebApp.Models.IOTable;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MimerexObject = Mimerex.API.AM.Object;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    public partial class ObjectsController : Infrastructure.Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Move(MoveObjectViewModel model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/move");

            // Computed before the try block so that the success payload and the retry payloads can
            // all return the destination's node path for the current person.
            IEnumerable<int>? sourceContext = null;
            if (model.DestId.HasValue)
            {
                sourceContext = MimerexObject.GetNodePath(PersonPrincipal.CurrentPersonId, model.DestId.Value);
            }

            try
            {
                if (string.IsNullOrWhiteSpace(model.Objects))
                {
                    ModelState.AddModelError("Objects", Resources.Localization.FillInThisField);
                    return PartialView("~/Views/AM/Objects/_Move.cshtml", model);
                }

                if (!model.DestId.HasValue)
                {
                    ModelState.AddModelError("DestId", Resources.Localization.FillInThisField);
                    return PartialView("~/Views/AM/Objects/_Move.cshtml", model);
                }

                // Objects is a comma-separated id list, so "4,7" yields 4 and 7. Select is lazy,
                // so the parsing runs again each time Ids is enumerated, including when the catch
                // blocks serialize it.
                model.Ids = model.Objects.Split(',').Select(int.Parse);
                objectsService.Move(model.Ids, model.DestId.Value, model.ForceCheck,
                    model.ShowCommentForRecipientField, model.CommentForRecipient, model.TicketId, model.RulesConfirmed);
                // The last destination is remembered only after the service call returns without
                // throwing.
                CurrentUserSettings.ObjectLastMoveDestination.Value = model.DestId.Value;
                return Json(new { Error = false, SourceContext = sourceContext });
            }
            catch (InvalidBulkMoveException ex)
            {
                // retry is always false here, so the client is offered no flag to resubmit with;
                // it only receives the ids that failed.
                return Json(new
                {
                    error = true,
                    retry = false,
                    message = ex.Message.Replace("\r\n", "<br />"),
                    sourceContext,
                    failedObjectIds = ex.FailedObjectIds
                });
            }
            catch (ObjectsUsedInRulesException ex)
            {
                // The client may resubmit with RulesConfirmed set to true. If this exception comes
                // back on that resubmission, retry is false, which stops the confirmation loop.
                return Json(new
                {
                    error = true,
                    retry = !model.RulesConfirmed,
                    message = ex.Message.ReplaceNewLinesWithBr(),
                    retryFieldName = "RulesConfirmed",
                    sourceContext,
                    objectIds = model.Ids
                });
            }
            catch (ObjectsWillLoseResponsibilityException ex)
            {
                // Same confirm-and-resubmit pattern as above, but it uses ForceCheck.
                return Json(new
                {
                    error = true,
                    retry = !model.ForceCheck,
                    message = ex.Message.ReplaceNewLinesWithBr(),
                    retryFieldName = "ForceCheck",
                    sourceContext,
                    objectIds = model.Ids
                });
            }
            catch (ObjectsHaveResponsibilityIssuesException ex)
            {
                // Also gated by ForceCheck, but this payload adds a confirmation title. It reports
                // only the affected ids when the exception supplies them and falls back to every
                // submitted id otherwise.
                return Json(new
                {
                    error = true,
                    retry = !model.ForceCheck,
                    message = ex.Message.ReplaceNewLinesWithBr(),
                    retryConfirmText = Resources.Localization.RemoveResponsibilityAssignmentsTitle,
                    retryFieldName = "ForceCheck",
                    sourceContext,
                    objectIds = ex.AffectedObjectIds ?? model.Ids
                });
            }
            catch (InvalidOperationException ex)
            {
                // fatal tells the client that resubmitting will not help, unlike the retry
                // payloads.
                return Json(new
                {
                    error = true,
                    fatal = true,
                    message = ex.Message.ReplaceNewLinesWithBr(),
                    objectIds = model.Ids
                });
            }
            catch (ObjectMoveAutoActionException ex)
            {
                // This failure is not returned as JSON. The message is stored on the model, and
                // control falls through to re-render the form.
                model.AutoActionErrorMessage = ex.Message;
            }
            catch (InvalidMoveException ex)
            {
                // Attached to DestId so the move form shows the message beside the destination
                // field.
                ModelState.AddModelError("DestId", ex.Message);
            }

            return PartialView("~/Views/AM/Objects/_Move.cshtml", model);
        }

        /// <summary>
        /// Deletion failures come back as JSON, so the caller always gets a response body.
        /// Exceptions other than the two specific types reach the final catch and are reported by
        /// their message alone.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> RemoveAsync(IEnumerable<int> ids, bool forceCheck = false, CancellationToken cancellationToken = default)
        {
            try
            {
                await objectsService.RemoveBulkAsync(ids, forceCheck, cancellationToken);
                return Json(new { Error = false });
            }
            catch (InvalidBulkRemoveException ex)
            {
                return Json(new
                {
                    error = true,
                    message = ex.Message,
                    failedObjectIds = ex.FailedObjectIds
                });
            }
            catch (ObjectsHaveResponsibilityIssuesException ex)
            {
                // confirm is true only when forceCheck was false, which lets the client ask the
                // user and call again with forceCheck true.
                return Json(new
                {
                    error = true,
                    confirm = !forceCheck,
                    message = ex.Message,
                    confirmText = Resources.Localization.DeleteResponsibilitiesTitle
                });
            }
            catch (Exception ex)
            {
                return Json(new
                {
                    error = true,
                    message = ex.Message
                });
            }
        }

        [HttpPost]
        public ActionResult CheckRightsAndSort(IEnumerable<int> ids)
        {
            try
            {
                List<int> idList = ids.ToList();

                // Rights are checked one id at a time, so a partly permitted selection still keeps
                // its permitted ids. The current person id is fetched again for each id.
                var permittedIds = idList.Where(id => apiObjectRightService.HasUserObjectsRight(
                    currentPersonService.GetCurrentPersonId(), new[] { id },
                    ObjectRight.Right.Delete)
                ).ToList();

                // The request is rejected as fatal only when none of the ids may be deleted.
                if (!permittedIds.Any())
                {
                    return Json(new { error = true, fatal = true, message = Resources.Localization.DontHavePermissionToDeleteObjects});
                }

                IEnumerable<int> sortedIds = MimerexObject.FilterDescendantsOf(permittedIds, 2);

                // skippedIds are the permitted ids that FilterDescendantsOf dropped. For example,
                // permitted {1, 2} and sorted {1} give skipped {2}.
                return Json(new {
                    sortedIds,
                    skippedIds = permittedIds.Except(sortedIds)
                });
            }
            catch (Exception ex)
            {
                return Json(new { error = true, message = ex.Message });
            }
        }

        /// <summary>
        /// OverrideAuthorization replaces the authorization filters from higher scopes, so this
        /// action needs only access to the AM module.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult ObjectsSelectionTable(ObjectsSelectionTablePurpose purpose = ObjectsSelectionTablePurpose.Default, int? excludeLicenseId = null)
        {
            var model = new ObjectsTableSelectorModel(purpose, excludeLicenseId);
            return PartialView("~/Views/AM/Objects/_ObjectsTableSelector.cshtml", model);
        }

        [HttpPost]
        public ActionResult ChangeTypePost(IEnumerable<int> ids)
        {
            // The action only wraps the submitted ids in a model; no change is applied here.
            var model = new ChangeObjectTypeModel(ids);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/change-object-type");
            return PartialView("~/Views/AM/Objects/_ChangeObjectType.cshtml", model);
        }
    }
}
