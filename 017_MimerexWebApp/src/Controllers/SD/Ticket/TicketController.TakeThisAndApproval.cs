/*
 * Lets solvers take over a ticket and drives the approval workflow: starting an approval,
 * cancelling it in whole or for chosen items, and completing it. Each action first checks ticket
 * roles or ticket-level permissions, then calls Execute on a ticket model or a service. The
 * recurring failure is a RequiredFieldsException from Execute. When the deadline is the only
 * missing field the user is sent to the Deadline page, otherwise to the Edit page. The message
 * travels through the TicketErrors cache, ModelState or a JSON payload, and JSON responses carry
 * htmlView, action or retry URLs for the client to follow.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using ApprovalResultDb = Mimerex.WebApp.Shared.Enums.ApprovalResult;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    public partial class TicketController : Infrastructure.Controller
    {
        /// <summary>
        /// Assigns the ticket id to Person in two stages. First it returns a warning partial if the
        /// ticket already has a solver, or if the signed-in user is outside the ticket's solver
        /// group. Only when neither applies does Execute run. noAjax marks the full-page retry that
        /// follows an error from the JSON call.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        [Require("Person")]
        public ActionResult TakeThis(int id, int Person, bool noAjax = false)
        {
            // The caller must hold at least one of the listed section or ticket solver roles on
            // this ticket, otherwise the request fails with 403.
            if (!PersonPrincipal.CurrentPerson.HaveTicketRole(id, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember))
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, id));
            TicketTakeThisModel model = TicketTakeThisModel.Get(id);
            model.TicketID = id;
            model.PersonID = Person;
            model.myself = false;
            // An existing solver stops the takeover. The _TicketTakeThis partial is rendered with
            // a warning, worded differently when that solver is the requested Person, and nothing
            // is executed.
            if (model.TicketSolverPersonId != null)
            {
                model.LastSolver = model.TicketSolverPersonId;
                if (model.LastSolver == model.PersonID)
                {
                    model.myself = true;
                    model.Wmessage = string.Format(Resources.Localization.TakeThisWarningMyself);
                }
                else
                {
                    model.Wmessage = string.Format(Resources.Localization.TakeThisWarning, model.SolverName);
                }
                return Json(new
                {
                    htmlView = RenderPartialView("_TicketTakeThis", model, new Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData)),
                    action = UrlHelper.DefaultAction("Index", "Ticket", new { id = id })
                });
            }
            // Membership is checked for the signed-in person, not for Person. When that person is
            // outside the group, the warning names the group's role.
            if (model.SolverGroupRoleId != null)
            {
                var membership = API.Common.Person.GetGroupMembership(PersonPrincipal.CurrentPerson.iPersonId, false);
                if (!membership.Contains(model.SolverGroupRoleId.Value))
                {
                    model.Wmessage = string.Format(Resources.Localization.TakeThisSolverGroupWarning,
                        Role.GetById(model.SolverGroupRoleId.Value).sRole);
                    return Json(new
                    {
                        htmlView = RenderPartialView("_TicketTakeThis", model, new Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData)),
                        action = UrlHelper.DefaultAction("Index", "Ticket", new { id = id })
                    });    
                }
            }
            // Only here is the requested person written as solver, just before Execute applies the
            // change.
            model.TicketSolverPersonId = Person;
            try
            {
                model.Execute();
                // Performance headers are added only after Execute succeeds.
                Response.AddPerformanceHeaders(Global.Performance.Models.AppOperation.OperationType.SD_TakeThisTicket,
                    new List<Global.Performance.Models.AppOperationData> { new Global.Performance.Models.AppOperationData("TicketId", id) }, this);
            }
            catch (ChangeStateException exc)
            {
                // An AJAX call gets a retry URL for this same action with noAjax=true. That second
                // request redirects to ChangeTicketState for the state named in the exception,
                // flagged as an error.
                if (!noAjax)
                {
                    return Json(new { takeThisGetError = true, url = UrlHelper.DefaultAction("TakeThis", "Ticket", new { id, Person, noAjax = true }) });
                }
                return RedirectToAction("ChangeTicketState", new { ticketId = model.TicketID, newStateId = exc.StateId, error = true });
            }
            catch (RequiredFieldsException exc)
            {
                if (!noAjax)
                {
                    return Json(new { takeThisGetError = true, url = UrlHelper.DefaultAction("TakeThis", "Ticket", new { id, Person, noAjax = true }) });
                }
                // onlyDeadline is true only when the deadline is the single missing field. If the
                // deadline and any other field are missing, the Edit branch is taken.
                var onlyDeadline = exc.IsDeadlineRequired && exc.Fields.Count() == 1;
                if (!onlyDeadline)
                {
                    // Before redirecting to Edit, the ticket must exist and the caller must be
                    // able to edit it, otherwise the response is 404 or 403.
                    var edit = new TicketEditModel(id);
                    if (edit.Ticket == null)
                    {
                        throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
                    }
                    if (!edit.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                    {
                        throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden);
                    }

                    exc.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id });
                    // With one missing field the link-free message is cached, with several the
                    // full Message. Either way it is stored under the TicketErrors cache id with a
                    // lifetime argument of 60 before the redirect.
                    if (exc.Fields.Count() == 1)
                    {                        
                        API.Utils.CacheUtil.UpdateOrCreateItem(Infrastructure.CacheIdUtils.TicketErrors(), exc.MessageNoLink, 60);
                    }
                    else
                    {
                        API.Utils.CacheUtil.UpdateOrCreateItem(Infrastructure.CacheIdUtils.TicketErrors(), exc.Message, 60);
                    }
                    return RedirectToAction("Edit", new { id = id });
                }
                // Deadline-only path: the same existence and edit checks apply, then the link-free
                // message is cached and the user lands on Deadline.
                var model2 = new TicketDeadlineModel(id);
                if (model2.Ticket == null)
                {
                    throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
                }
                if (!model2.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                {
                    throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden);
                }
                API.Utils.CacheUtil.UpdateOrCreateItem(Infrastructure.CacheIdUtils.TicketErrors(), exc.MessageNoLink, 60);
                return RedirectToAction("Deadline", new { id = id });
            }
            // On success the response has an empty htmlView, result -1 and the ticket's Index URL.
            return Json(new { htmlView = "", result = -1, action = UrlHelper.DefaultAction("Index", "Ticket", new { id = id }) });
        }

        /// <summary>
        /// Overload for a posted TicketTakeThisModel. After the role check it executes directly,
        /// with none of the existing-solver or group warnings and no RequiredFieldsException
        /// handling.
        /// </summary>
        [HttpPost()]
        [ValidateAntiForgeryToken()]
        public ActionResult TakeThis(TicketTakeThisModel model)
        {
            if (!PersonPrincipal.CurrentPerson.HaveTicketRole(model.TicketID, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember))
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, model.TicketID));
            model.Execute();
            Response.AddPerformanceHeaders(Global.Performance.Models.AppOperation.OperationType.SD_TakeThisTicket,
                new List<Global.Performance.Models.AppOperationData> { new Global.Performance.Models.AppOperationData("TicketId", model.TicketID) }, this);

            return Json(new { htmlView = "", result = -1 });
        }

        #region StartApproval

        /// <summary>
        /// GET: builds the approval model, sets the OK-and-attachment command bar, and sets the
        /// help link for the page.
        /// </summary>
        public ActionResult StartApproval(int id)
        {
            var model = new TicketStartApprovalModel(id);
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/have-approved");
            return View(model);
        }

        [HttpPost()]
        [ValidateAntiForgeryToken()]
        public ActionResult StartApproval(TicketStartApprovalModel model)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/have-approved");
            // AvailableStates is loaded on every post, so each View(model) below renders with the
            // current HaveApprove states.
            model.AvailableStates = tHdTicket.GetAvailableStates(model.TicketId, TicketStateModel.ChangeStateMode.HaveApprove);
            if (!ModelState.IsValid)
            {                
                return View(model);
            }
            // When ForceApprovalSettings is set, the auto-start approval settings are loaded into
            // the model before Validate, so those values are what gets checked.
            if (model.ForceApprovalSettings)
            {
                model.LoadAutoStartApprovalSettings();
            }
            //validation
            try
            {
                model.Validate();
            }
            catch (ValidationException exc)
            {
                // A null Field attaches the message to the model as a whole.
                ModelState.AddModelError(exc.Field ?? "", exc.Message);
                return View(model);
            }
            //save & send
            try
            {
                model.Execute();
                // Drawer requests get an empty result view instead of a redirect to the ticket.
                if (IsDrawerRequest)
                {
                    return EmptyResultView();
                }
                return RedirectToAction("Index", new { id = model.TicketId });
            }
            catch (RequiredFieldsException exc)
            {
                // The link-bearing Message, with edit and deadline URLs, is shown only to users
                // who can edit the ticket; others see MessageNoLink.
                var edit = model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId);
                if (edit)
                {
                    exc.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                    exc.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                }
                ModelState.AddModelError(exc.Field, edit ? exc.Message : exc.MessageNoLink);
                return View(model);
            }
            catch (API.SD.Exceptions.ValidationException e)
            {
                // Service validation errors and CustomHttpException raised during Execute appear
                // on the redisplayed form as model-level errors rather than as error responses.
                ModelState.AddModelError(string.Empty, e.Message);
                return View(model);
            }
            catch (CustomHttpException e)
            {
                ModelState.AddModelError("", e.Message);
                return View(model);
            }
        }

        #endregion

        #region CancelApproval

        /// <summary>
        /// Cancels the whole approval. The ticket must exist and the caller must be allowed to
        /// cancel approval. On a RequiredFieldsException it renders Edit or Deadline directly, with
        /// the message in ModelState, instead of redirecting.
        /// </summary>
        public ActionResult CancelApproval(int id)
        {
            var model = new TicketApprovalModel(id, ApprovalResultDb.Canceled);
            if (model.Ticket == null)
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
            }
            if (!model.Ticket.CanPersonCancelApproval(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, id));
            }
            try
            {
                model.Execute();
            }
            catch (RequiredFieldsException exc)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                // Uses the same onlyDeadline split as TakeThis, and the OK-only command bar is set
                // before either view is rendered.
                var onlyDeadline = exc.IsDeadlineRequired && exc.Fields.Count() == 1;
                if (!onlyDeadline)
                {
                    var edit = new TicketEditModel(model.Ticket.iHdTicketId);
                    if (edit.Ticket == null)
                    {
                        throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
                    }
                    if (!edit.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                    {
                        throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden);
                    }
                    exc.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                    // One missing field shows MessageNoLink, several show the full Message.
                    if (exc.Fields.Count() == 1)
                    {                        
                        ModelState.AddModelError("", exc.MessageNoLink);
                    }
                    else
                    {
                        ModelState.AddModelError("", exc.Message);
                    }
                    return View("Edit", edit);
                }
                var model2 = new TicketDeadlineModel(model.Ticket.iHdTicketId);
                if (model2.Ticket == null)
                {
                    throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
                }
                if (!model2.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                {
                    throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden);
                }
                ModelState.AddModelError("", exc.MessageNoLink);
                return View("Deadline", model2);
            }
            return RedirectToAction("Index", new { id = model.TicketId });
        }

        /// <summary>
        /// JSON variant for a dialog. After the same checks it reports the outcome as action
        /// "canceled", "edit" or "deadline", adding ticketId and errorMessage in the last two
        /// cases. CancelApprovalEdit and CancelApprovalDeadline accept those same values.
        /// </summary>
        [HttpGet]
        public JsonResult CancelApprovalPopup(int id)
        {
            var model = new TicketApprovalModel(id, ApprovalResultDb.Canceled);
            if (model.Ticket == null)
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
            }
            if (!model.Ticket.CanPersonCancelApproval(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, id));
            }
            try
            {
                model.Execute();
            }
            catch (RequiredFieldsException exc)
            {
                var onlyDeadline = exc.IsDeadlineRequired && exc.Fields.Count() == 1;
                if (!onlyDeadline)
                {
                    exc.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                    return Json(new { action = "edit", ticketId = model.TicketId, errorMessage = exc.Fields.Count() == 1 ? exc.MessageNoLink : exc.Message });
                }
                return Json(new { action = "deadline", ticketId = model.TicketId, errorMessage = exc.MessageNoLink });
            }
            return Json(new { action = "canceled" });
        }

        /// <summary>
        /// Shows the Edit page with the supplied error message. Returns 404 when the ticket is
        /// missing and 403 when the caller cannot edit it.
        /// </summary>
        public ActionResult CancelApprovalEdit(int id, string errorMessage)
        {
            TicketEditModel model = new TicketEditModel(id);
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            if (model.Ticket == null)
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
            }
            if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden);
            }
            ModelState.AddModelError("", errorMessage);
            return View("Edit", model);
        }

        /// <summary>
        /// Deadline counterpart of CancelApprovalEdit, with the same checks and the OK-only command
        /// bar.
        /// </summary>
        public ActionResult CancelApprovalDeadline(int id, string errorMessage)
        {
            TicketDeadlineModel model = new TicketDeadlineModel(id);
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            if (model.Ticket == null)
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
            }
            if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden);
            }
            ModelState.AddModelError("", errorMessage);
            return View("Deadline", model);
        }

        /// <summary>
        /// Cancels only the listed approval items through ticketService. Every failure returns 500
        /// with a message as the body, and success returns 204 with no body.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken()]
        public ActionResult CancelApprovalItems(int id, int[] items)
        {
            try
            {
                ticketService.CancelApproval(id, items);
            }
            catch (RequiredFieldsException exc)
            {
                // The web-layer RequiredFieldsException contributes only its link-free message.
                return StatusCode(StatusCodes.Status500InternalServerError, exc.MessageNoLink);
            }
            catch (API.SD.Exceptions.RequiredFieldsException exc)
            {
                string sMessageExc = exc.Message;
                // When the API exception has both a message and fields, the message is used as a
                // format string filled with the comma-joined localized field titles. For example,
                // "Missing: {0}" with titles A and B becomes "Missing: A, B". With fields but no
                // message, GetMessageWithRequiredFields builds the text.
                if (!string.IsNullOrEmpty(sMessageExc) && exc.Fields != null && exc.Fields.Any())
                {
                    sMessageExc = string.Format(sMessageExc, string.Join(", ", exc.Fields.Select(f => f.LocalizedTitle).ToArray()));
                }
                else if (exc.Fields != null && exc.Fields.Any())
                {
                    sMessageExc = exc.GetMessageWithRequiredFields(); 
                }                    

                return StatusCode(StatusCodes.Status500InternalServerError, sMessageExc);
            }
            catch (Exception exc)
            {
                // Any other exception type also becomes a 500 carrying its Message.
                return StatusCode(StatusCodes.Status500InternalServerError, exc.Message);               
            }

            return StatusCode(StatusCodes.Status204NoContent);
        }

        #endregion

        #region ApprovalDone

        /// <summary>
        /// Records the approval decision; the caller must be an approval authority for the ticket,
        /// otherwise the request fails with 403.
        /// </summary>
        [HttpPost()]
        [ValidateAntiForgeryToken()]
        private ActionResult ApprovalDone(TicketApprovalModel model)
        {
            if (!model.Ticket.isTicketApprovalAuthority(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedTextExtended, model.TicketId));
            }
            try
            {
                model.Execute();
            }
            catch (RequiredFieldsException exc)
            {
                var edit = model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId);
                if (edit)
                {
                    exc.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                    exc.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                }
                ModelState.AddModelError(exc.Field, edit ? exc.Message : exc.MessageNoLink);

                // On missing fields, the chosen result is reset to NA before the form is
                // redisplayed with the error.
                model.ApprovalResultTicket = Shared.Enums.ApprovalResult.NA;
                return View(model);
            }
            catch (API.SD.Exceptions.ValidationException e)
            {
                ModelState.AddModelError(string.Empty, e.Message);
                return View(model);
            }

            if (IsDrawerRequest)
            {
                return EmptyResultView();
            }

            //presmerovani
            if (model.Ticket.CanRead(PersonPrincipal.CurrentPersonId))
            {
                // After success the caller returns to the ticket only if they can still read it,
                // and otherwise to the Tickets list.
                return RedirectToAction("Index", new { id = model.TicketId });
            }
            return RedirectToAction("Index", "Tickets");
        }

        #endregion
    }
}
