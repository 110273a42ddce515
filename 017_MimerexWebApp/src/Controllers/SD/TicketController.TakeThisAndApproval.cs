/*
 * Handles taking a ticket as solver and the approval workflow: starting an approval, cancelling it
 * (as a full page, a popup JSON call, or for selected items), and recording an approval decision.
 * Each action first checks the current person's rights on the ticket, then calls a model's
 * Execute, then turns the domain exceptions into responses. ChangeStateException and
 * RequiredFieldsException send the user to the state-change, Edit or Deadline screen, while
 * validation failures become ModelState errors on the same view. Required-field messages reach the
 * Edit and Deadline screens through ModelState, an errorMessage parameter, or a cache entry under
 * CacheIdUtils.TicketErrors(), because ModelState is lost across a redirect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Mimerex.API.Common;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Service.SD;
using static Mimerex.WebApp.Infrastructure.Attributes.AccessAuthorizeAttribute;
using Mimerex.WebApp.Shared.Enums;
using ValidationException = Mimerex.API.SD.Exceptions.ValidationException;
using static Mimerex.WebApp.Models.TicketStateModel;
using Localization = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Mimerex.WebApp.Infrastructure.Controller
    {
        /// <summary>
        /// Assigns the ticket to Person, but only for callers holding at least one of the listed
        /// section or ticket solver roles. If the ticket already has a solver, or belongs to a
        /// solver group the current user is not a member of, nothing is executed. Instead the
        /// _TicketTakeThis modal comes back with a warning, so the user can confirm through the
        /// model-bound overload below.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        [Require("Person")]
        public ActionResult TakeThis(int id, int Person, bool noAjax = false, bool popup = false)
        {
            if (!PersonPrincipal.CurrentPerson.HaveTicketRole(id, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember, true))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));
            }

            // The model is loaded from the database, then the request values overwrite TicketID
            // and PersonID, and myself is reset before the solver comparison.
            TicketTakeThisModel model = TicketTakeThisModel.Get(id);
            model.TicketID = id;
            model.PersonID = Person;
            model.myself = false;
            if (model.TicketSolverPersonId != null) {
                model.LastSolver = model.TicketSolverPersonId;



                // The target person is already the solver, so the "myself" warning is shown
                // instead of the one naming the current solver.
                if (model.LastSolver == model.PersonID)
                {
                    model.myself = true;
                    model.Wmessage = string.Format(Localization.TakeThisWarningMyself);
                }
                else
                {
                    model.Wmessage = string.Format(Localization.TakeThisWarning, model.SolverName);

                }


                // Returns the confirmation modal and the ticket's Index URL without changing
                // anything.
                return Json(new {
                    modalHtml = RenderPartialView("_TicketTakeThis", model, new ViewDataDictionary(ViewData)),
                    URL = UrlHelper.DefaultAction("Index", "Ticket", new { id })
                });

            } else if (model.SolverGroupRoleId != null) {

                // The membership checked here is the current user's, not the target Person's. A
                // member falls through and takes the ticket directly.
                if (!Mimerex.API.Common.Person.GetGroupMembership(PersonPrincipal.CurrentPerson.iPersonId, false).Contains((int)model.SolverGroupRoleId))
                {
                    model.Wmessage = string.Format(Localization.TakeThisSolverGroupWarning, Role.GetById((int)model.SolverGroupRoleId).sRole);
                    return Json(new
                    {
                        modalHtml = RenderPartialView("_TicketTakeThis", model, new ViewDataDictionary(ViewData)),
                        URL = UrlHelper.DefaultAction("Index", "Ticket", new { id })
                    });

                }
            }




    
                // Reached when the ticket has no solver, and either has no solver group or the
                // current user belongs to it.
                model.TicketSolverPersonId = Person;

            try
            {
                model.Execute();
                // Performance headers are added only after Execute succeeds.
                PerformanceHelper.AddPerformanceHeaders(Response, Mimerex.Global.Performance.Models.AppOperation.OperationType.TakeInSD, new List<AppOperationData> { new AppOperationData("TicketId", id) }, this);

            }
            catch (ChangeStateException csex)
            {
                // On the first, AJAX pass the client is told to reload into this same action with
                // noAjax=true. The second pass can then answer with a redirect that the browser
                // follows as a full page.
                if (!noAjax)
                {
                    return Json(new { reload = true, URL = UrlHelper.DefaultAction("TakeThis", "Ticket", new { id = id, Person = Person, noAjax = true }) });
                }
                else
                {
                    // Redirects to the state change that the exception reports as required.
                    return RedirectToAction("ChangeTicketState", new { id = model.TicketID, state = csex.StateId, noAjax = true, popup = popup });
                }
            }
            catch (RequiredFieldsException rfex)
            {
                if (!noAjax)
                {
                    // Same reload round trip as for a state change, so the required-field handling
                    // below runs with noAjax set.
                    return Json(new { reload = true, URL = UrlHelper.DefaultAction("TakeThis", "Ticket", new { id = id, Person = Person, noAjax = true }) });
                }
                else
                {

                    // The Deadline screen is used only when the deadline is the only missing
                    // field. For example, a deadline plus one other field (2 fields) goes to Edit
                    // instead.
                    bool isDeadlineRequired = rfex.IsDeadlineRequired && rfex.Fields.Count() == 1;

                    if (!isDeadlineRequired)
                    {

                        // The target screen's edit permission is checked again before redirecting:
                        // 404 if the ticket is gone, 403 if it cannot be edited.
                        var ticketModel = new TicketEditModel(id);

                        if (ticketModel.Ticket == null)
                        {
                            throw new CustomHttpException(HttpStatusCode.NotFound);
                        }

                        if (!ticketModel.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                        {
                            throw new CustomHttpException(HttpStatusCode.Forbidden);
                        }
                        // The deadline link is set on the exception before its message is read
                        // below.
                        rfex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id });

                        // One missing field stores MessageNoLink, several store Message. The text
                        // is cached under the ticket-errors key because the redirect that follows
                        // drops ModelState.
                        if (rfex.Fields.Count() == 1)
                            CacheUtil.UpdateOrCreateItem(CacheIdUtils.TicketErrors(), rfex.MessageNoLink, 60);
                        else
                            CacheUtil.UpdateOrCreateItem(CacheIdUtils.TicketErrors(), rfex.Message, 60);

                        return RedirectToAction("Edit", new { id = id });


                    }
                    else { 
                        var ticketModel = new TicketDeadlineModel(id);
                        if (ticketModel.Ticket == null)
                        {
                            throw new CustomHttpException(HttpStatusCode.NotFound);
                        }
                        if (!ticketModel.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                        {
                            throw new CustomHttpException(HttpStatusCode.Forbidden);
                        }
                        CacheUtil.UpdateOrCreateItem(CacheIdUtils.TicketErrors(), rfex.MessageNoLink, 60);
                        return RedirectToAction("Deadline", new { id = id });


                    }

                }


            }


            // Success is JSON with an empty modal, styleModal -1, and the ticket's Index URL.
            return Json(new
            {
                modalHtml = "",
                styleModal = -1,
                URL = UrlHelper.DefaultAction("Index", "Ticket", new { id })
            });
        }

        /// <summary>
        /// Confirmation post from the _TicketTakeThis modal. It repeats the role check and executes
        /// without the solver or group warnings. No exceptions are caught here, so a
        /// ChangeStateException or RequiredFieldsException leaves this action.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult TakeThis(TicketTakeThisModel model)
        {
            if (!PersonPrincipal.CurrentPerson.HaveTicketRole(model.TicketID, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember, true))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketID));
            }
            model.Execute();
            PerformanceHelper.AddPerformanceHeaders(Response, Mimerex.Global.Performance.Models.AppOperation.OperationType.TakeInSD,
                new List<AppOperationData> { new AppOperationData("TicketId", model.TicketID) }, this);
            return Json(new { modalHtml = "", styleModal = -1 });
        }


        /// <summary>
        /// Builds the start-approval form with the OK-and-attachment command bar and the help link.
        /// </summary>
        public ActionResult StartApproval(int id)
        {
            TicketStartApprovalModel model = new TicketStartApprovalModel(id);

            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/have-approved");

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult StartApproval(TicketStartApprovalModel model)
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/have-approved");

            // The available states are worked out again in HaveApprove mode before any return, so
            // every redisplayed view has them.
            model.AvailableStates = tHdTicket.GetAvailableStates(model.TicketId, TicketStateModel.ChangeStateMode.HaveApprove);

            if (!this.ModelState.IsValid)
            {
                return View(model);
            }

            // The auto-start settings are loaded before Validate, so validation checks the loaded
            // values.
            if (model.ForceApprovalSettings)
            {
                model.LoadAutoStartApprovalSettings();
            }

            try
            {
                model.Validate();
            }
            catch (ValidationException ex)
            {
                // When the exception names no field, the error is stored under the model-level key
                // "".
                this.ModelState.AddModelError(ex.Field ?? "", ex.Message);
                return View(model);
            }

            try
            {
                model.Execute();
                // Popup callers get an empty popup view. Others are redirected to the ticket.
                if (model.Popup)
                {
                    return View("PopupEmpty");
                }
                else
                {
                    return RedirectToAction("Index", new { id = model.TicketId });
                }

            }
            catch (RequiredFieldsException ex)
            {
                // The Edit and Deadline links go into the message only for users who may edit the
                // ticket. Others see MessageNoLink.
                var isAuthorityToEdit = model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId);
                
                if (isAuthorityToEdit)
                {
                    ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                    ex.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                }
                this.ModelState.AddModelError(ex.Field, isAuthorityToEdit ? ex.Message : ex.MessageNoLink);
                return View(model);
            }
            catch (Mimerex.API.SD.Exceptions.ValidationException ex)
            {
                this.ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }
            catch (CustomHttpException ex)
            {
                this.ModelState.AddModelError("", ex.Message);
                return View(model);
            }
        }

        /// <summary>
        /// Cancels a running approval by executing a model built with ApprovalResult.Canceled. It
        /// returns 404 for a missing ticket and 403 when the current person may not cancel.
        /// </summary>
        public ActionResult CancelApproval(int id)
        {
            var model = new TicketApprovalModel(id, ApprovalResult.Canceled);

            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            // check if can cancel

            if (!model.Ticket.CanPersonCancelApproval(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));
            }

            try
            {
                model.Execute();
            }
            catch (RequiredFieldsException ex)
            {
                ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);

                // Same rule as in TakeThis: the Deadline view only when the deadline is the sole
                // missing field.
                bool isDeadlineRequired = ex.IsDeadlineRequired && ex.Fields.Count() == 1;

                if (!isDeadlineRequired)
                {

                    var ticketModel = new TicketEditModel(model.Ticket.iHdTicketId);

                    if (ticketModel.Ticket == null)
                    {
                        throw new CustomHttpException(HttpStatusCode.NotFound);
                    }

                    if (!ticketModel.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                    {
                        throw new CustomHttpException(HttpStatusCode.Forbidden);
                    }
                    ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });

                    if (ex.Fields.Count() == 1)
                        ModelState.AddModelError("", ex.MessageNoLink);
                    else
                        ModelState.AddModelError("", ex.Message);
                    // Renders the Edit view directly instead of redirecting, so the ModelState
                    // error added above is shown with it.
                    return View("Edit", ticketModel);


                }
                else
                {

                    var ticketModel = new TicketDeadlineModel(model.Ticket.iHdTicketId);

                    if (ticketModel.Ticket == null)
                    {
                        throw new CustomHttpException(HttpStatusCode.NotFound);
                    }

                    if (!ticketModel.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                    {
                        throw new CustomHttpException(HttpStatusCode.Forbidden);
                    }
                    ModelState.AddModelError("", ex.MessageNoLink);
                    return View("Deadline", ticketModel);


                }

            }

            // On success the user goes back to the ticket page.
            return RedirectToAction("Index", new { id = model.TicketId });
        }

        /// <summary>
        /// Popup variant of CancelApproval that answers with JSON whose action is "edit",
        /// "deadline" or "canceled", along with the ticket id and the message. Unlike
        /// CancelApproval, it makes no CanEdit check. CancelApprovalEdit and CancelApprovalDeadline
        /// do that check when they are opened.
        /// </summary>
        [HttpGet]
        public JsonResult CancelApprovalPopup(int id)
        {
            var model = new TicketApprovalModel(id, ApprovalResult.Canceled);

            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            if (!model.Ticket.CanPersonCancelApproval(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));
            }

            try
            {
                model.Execute();
            }
            catch (RequiredFieldsException ex)
            {
                bool isDeadlineRequired = ex.IsDeadlineRequired && ex.Fields.Count() == 1;

                if (!isDeadlineRequired)
                {
                    ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                    return Json(new
                    {
                        action = "edit",
                        id = model.TicketId,
                        message = ex.Fields.Count() == 1 ? ex.MessageNoLink : ex.Message
                    });

                }
                else
                {

                    return Json(new
                    {
                        action = "deadline",
                        id = model.TicketId,
                        message = ex.MessageNoLink
                    });


                }


                    
            }

            return Json(new { action = "canceled" });
        }

        /// <summary>
        /// Opens the Edit view as a popup with errorMessage shown as a model-level error. It
        /// returns 404 for a missing ticket and 403 when the user cannot edit.
        /// </summary>
        public ActionResult CancelApprovalEdit(int id, string errorMessage)
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);


            var model = new TicketEditModel(id) {
                Popup = true
            };

            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            ModelState.AddModelError("", errorMessage);

            return View("Edit", model);
        }

        /// <summary>
        /// Deadline counterpart of CancelApprovalEdit, with the same 404 and 403 checks and the
        /// message shown as a model-level error.
        /// </summary>
        public ActionResult CancelApprovalDeadline(int id, string errorMessage)
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);


            var model = new TicketDeadlineModel(id) {
                Popup = true
            };

            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            ModelState.AddModelError("",  errorMessage);

            return View("Deadline", model);
        }

        /// <summary>
        /// Cancels only the listed approval items. Any failure becomes HTTP 500 with the message as
        /// the body, and success is 204 with no body. The web-layer RequiredFieldsException is
        /// caught before the API one, and then any other exception.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelApprovalItems(int id, int[] items)
        {
            try
            {
                this.ticketService.CancelApproval(id, items);
            }
            catch (RequiredFieldsException ex)
            {
                // return error message
                return this.StatusCode(500, ex.MessageNoLink);
            }
            catch (Mimerex.API.SD.Exceptions.RequiredFieldsException ex)
            {
                // return error message

                // append required fields names if no field filled
                string fallbackMessage = ex.Message;
                // A non-empty API message is used as a format string, with {0} filled by the
                // comma-joined localized titles. For example, "Fill in: {0}" with Priority and
                // Deadline becomes "Fill in: Priority, Deadline". A message without a placeholder
                // comes back unchanged. With an empty message but fields listed, the exception
                // builds its own text.
                if (!string.IsNullOrEmpty(fallbackMessage) && ex.Fields != null && ex.Fields.Any())
                {
                    fallbackMessage = string.Format(fallbackMessage, string.Join(", ", ex.Fields.Select(f => f.LocalizedTitle)));
                }
                else if (ex.Fields != null && ex.Fields.Any())
                {
                    fallbackMessage = ex.GetMessageWithRequiredFields();
                }

                return this.StatusCode(500, fallbackMessage);
            }
            catch (Exception ex)
            {
                // return error message
                return this.StatusCode(500, ex.Message);
            }

            return this.StatusCode(204);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        private ActionResult ApprovalDone(TicketApprovalModel model)
        {
            // Records an approval decision, and only for people with approval authority on the
            // ticket. Anyone else gets 403.
            if (!model.Ticket.isTicketApprovalAuthority(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketId));
            }

            try
            {
                model.Execute();
            }
            catch (RequiredFieldsException ex)
            {
                var isAuthorityToEdit = model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId);
                
                if (isAuthorityToEdit)
                {
                    ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                    ex.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                }
                // As in StartApproval, the links are added only for users who can edit the ticket.
                this.ModelState.AddModelError(ex.Field, isAuthorityToEdit ? ex.Message : ex.MessageNoLink);


                model.ApprovalResultTicket = ApprovalResult.NA; // set to disable error message in view Approval
                return View(model);
            }
            catch (Mimerex.API.SD.Exceptions.ValidationException ex)
            {
                this.ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }


            



            // After success a popup gets an empty view. A user who can still read the ticket goes
            // to it. Otherwise the user goes to the ticket list, so no one is sent to a ticket
            // page they cannot open.
            if (model.Popup)
            {
                return View("PopupEmpty");
            }
            else if (model.Ticket.CanRead(PersonPrincipal.CurrentPersonId))
            {
                return RedirectToAction("Index", new { id = model.TicketId });
            }
            else
            {
                return RedirectToAction("Index", "Tickets");
            }
        }
    }
}
