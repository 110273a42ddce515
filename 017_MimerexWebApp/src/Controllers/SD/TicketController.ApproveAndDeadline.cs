/*
 * Serves the ticket screens for approving or rejecting a request, changing its deadline and
 * opening the solver-assignment form. Each GET action loads a model by id. It throws
 * CustomHttpException with NotFound when no ticket is found and Forbidden when the current person
 * lacks the needed right. Otherwise it renders a view with navigation commands and a help URL in
 * ViewBag. The approval POST turns the pressed submit button into an ApprovalResult and hands the
 * model to ApprovalDone. The deadline POST clears a cached ticket error that the deadline GET
 * reads back, validates, executes the change, then shows PopupEmpty or redirects to Index.
 */
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using System;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Infrastructure.Controller
    {
        public ActionResult Approve(int approvalItemId, bool Popup = false)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/approve-or-reject");
            var model = new TicketApprovalModel();
            try
            {
                // Any exception thrown while loading by approval item id is reported as 404, so an
                // unknown or unloadable item never reaches the user as a server error.
                model.SetByApprovalItemId(approvalItemId);
            }
            catch
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            // Loading can succeed without finding a ticket; that case is treated like an unknown
            // id.
            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            // When the ticket's result is NA, rights are checked against the whole ticket and a
            // custom approval page may take over; otherwise rights are checked on the single
            // approval item in the else branch.
            if (model.ApprovalResultTicket == Mimerex.WebApp.Shared.Enums.ApprovalResult.NA)
            {
                if (!model.Ticket.isTicketApprovalAuthority(PersonPrincipal.CurrentPersonId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, model.TicketId));
                }

                //if authority has set urlApproval, redirect to custom approval action
                var currentItem = DIContainerAccessor.Get<Mimerex.API.SD.Service.Interfaces.IApprovalService>().GetCurrentApprovalItems(model.TicketId)
                    .FirstOrDefault(item => item.liHdTicketApprovalItemApprovalSchemaItemId != null);
                // Only the first current item that carries a schema item id is used; with no such
                // item approvalStep stays null and the standard view is rendered.
                var approvalStep = currentItem == null ? null : DIContainerAccessor.Get<Mimerex.API.SD.Service.Interfaces.IApprovalItemService>()
                    .GetApprovalSchemaItemById(currentItem.liHdTicketApprovalItemApprovalSchemaItemId.Value);
                if (approvalStep != null && !String.IsNullOrEmpty(approvalStep.sApprovalSchemaItemCustomUrl))
                {
                    // The step's custom URL gets "/Approve" appended and receives the same
                    // approvalItemId and Popup values, so the custom page works on the same item.
                    return Redirect(UrlHelper.Content(approvalStep.sApprovalSchemaItemCustomUrl + "/Approve", new
                    {
                        approvalItemId = approvalItemId,
                        Popup = Popup
                    }));
                }

                // Navigation commands are set only in the NA branch; the else branch renders the
                // view without them.
                ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.ApproveOrReject);
            }
            else if (!tPerson.IsApprovalItemApprovalAuthority(PersonPrincipal.CurrentPersonId, approvalItemId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, model.TicketId));
            }

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Approve(TicketApprovalModel model)
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.ApproveOrReject);
            // Only the presence of the button's form key matters, not its value. If both keys are
            // present, approve wins. If neither is present, ApprovalResultTicket keeps whatever
            // value model binding gave it.
            if (Request.Form.TryGetValue("approve", out StringValues _))
            {
                model.ApprovalResultTicket = Mimerex.WebApp.Shared.Enums.ApprovalResult.Accepted;
            }
            else if (Request.Form.TryGetValue("reject", out _))
            {
                model.ApprovalResultTicket = Mimerex.WebApp.Shared.Enums.ApprovalResult.Rejected;
            }
            return ApprovalDone(model);
        }

        public ActionResult Deadline(int id)
        {
            // Zero and negative ids are rejected before any model is built.
            if (id <= 0)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, Localization.NotFound);
            }
            
            TicketDeadlineModel model = new TicketDeadlineModel(id);
            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, id));
            }


            //It was necessary to this that error in pupup
            string error;
            // A message that a previous request cached under the ticket-errors key is shown as a
            // form-level error; the deadline POST removes that entry at its start.
            CacheUtil.TryGetFromCache(CacheIdUtils.TicketErrors(), out error);
            if (error != null)
            {
                this.ModelState.AddModelError("", error);
            }


            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/deadline");
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Deadline(TicketDeadlineModel model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/deadline");
            try
            {
                //Clear error if it exists
                CacheUtil.RemoveItem(CacheIdUtils.TicketErrors());
                // Rights are checked again because the posted model comes from the request, not
                // from the earlier GET.
                if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, model.TicketId));
                };

                var isValid = true;
                // An unparsable deadline is reported on the Deadline field but does not stop the
                // cost check, so both errors can appear together.
                if (!model.Deadline.Validate())
                {
                    ModelState.AddModelError("Deadline", Resources.Localization.InvalidFormat);
                    isValid = false;
                }

                // Cost is validated only when it exists and is visible; TryValidate reports
                // failure by throwing ValidationException, whose Field names the input to mark.
                if (model.Cost != null && model.Cost.Visible)
                {
                    try
                    {
                        model.Cost.TryValidate();
                    }
                    catch (ValidationException ex)
                    {
                        ModelState.AddModelError(ex.Field, ex.Message);
                        isValid = false;
                    }
                }

                ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
                // This first exit returns format and cost errors, along with any binding errors
                // already in ModelState, before the change and reason checks run.
                if (!ModelState.IsValid)
                {
                    return View(model);
                }

                // The deadline counts as unchanged when both old and new are empty or both hold
                // equal values. Clearing an existing deadline, or setting one where there was
                // none, counts as a change.
                if ((!model.Ticket.dHdTicketDeadline.HasValue && !model.Deadline.HasValue)
                    || (model.Ticket.dHdTicketDeadline.HasValue && model.Deadline.HasValue && model.Ticket.dHdTicketDeadline.Value == model.Deadline.Value))
                {
                    ModelState.AddModelError("", Resources.Localization.DeadlineWasntChanged);
                    isValid = false;
                }

                if (string.IsNullOrEmpty(model.Message))
                {
                    ModelState.AddModelError("Message", Resources.Localization.EnterReasonOfOperation);
                    isValid = false;
                }

                // These later checks use isValid instead of ModelState.IsValid, so the
                // unchanged-deadline and missing-reason messages are collected together before
                // returning.
                if (!isValid)
                {
                    return View(model);
                }

                // A ValidationException thrown by Execute is caught below and shown on the form as
                // a model-level error.
                model.Execute();
                if (model.Popup)
                {
                    return View("PopupEmpty");
                }

                return RedirectToAction("Index", new
                {
                    id = model.TicketId
                });
            }
            catch (ValidationException ex)
            {
                // The empty key attaches the message to the whole form instead of one field.
                this.ModelState.AddModelError(String.Empty, ex.Message);
                return View(model);
            }
        }

        public ActionResult Assign(int id, int CheckLastSolverId = -1, bool returnToMainSolver = false)
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/assign-to-solver");
            if (id <= 0)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, Resources.Localization.NotFound);
            }

            // The ticket is loaded by id; a missing ticket leads to 404 below.
            TicketAssignModel model = new TicketAssignModel(id, -1);
            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            var person = PersonPrincipal.CurrentPerson;
            // The roles are combined flags; holding any one of the five lets the person open the
            // form.
            if (!person.HaveTicketRole(model.TicketId, roles: tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, model.TicketId));
            }
            // Controlled changes of current solver
            if (model.Ticket.liHdTicketSolverPersonId > 0)
            {
                // A warning is added when the ticket already has a solver and the person is a
                // section solver without operator, manager or ticket-solver roles. The warning
                // names the current solver.
                if (person.HaveTicketRole(model.TicketId, roles: tPerson.TicketRoles.SectionSolver))
                {
                    if (!person.HaveTicketRole(model.TicketId, roles: tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver))
                    {
                        model.WarningText.Add(string.Format(Resources.Localization.ChangeSolverWarning, model.Ticket.SolverPerson.sPerson));
                    }
                }
            }

            if (CheckLastSolverId != -1)
            {
                // A ticket with no solver compares as 0. For example, CheckLastSolverId 0 with no
                // solver gives no warning, while 7 gives one naming the dispatcher text.
                if (CheckLastSolverId != model.Ticket.liHdTicketSolverPersonId.GetValueOrDefault())
                {
                    model.WarningText.Add(string.Format(Resources.Localization.UnexpectedSolverChangeFirst, model.Ticket.liHdTicketSolverPersonId.HasValue ? tPerson.Get(model.Ticket.liHdTicketSolverPersonId.Value).sPerson ?? "" : Resources.Localization.dispatcher));
                }
                // The solver seen now, or 0 for none, is stored on the model; -1 as
                // CheckLastSolverId skips this whole check.
                model.ExpectedLastSolverId = model.Ticket.liHdTicketSolverPersonId ?? 0;
            }

            if (returnToMainSolver)
            {
                // Returning to the main solver clears the chosen group and switches the form to
                // the NoSolver mode.
                model.NewSolverGroupId = 0;
                model.SolverAssignMode = (int)SolverAssignMode.NoSolver;
            }

            return View(model);
        }
    }
}
