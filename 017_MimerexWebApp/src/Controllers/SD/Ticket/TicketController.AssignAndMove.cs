/*
 * Handles assigning a ticket to a solver, moving a ticket to another service section, and opening
 * the ticket edit page, as ASP.NET Core MVC actions of the partial TicketController. Assign and
 * both MoveToService actions first check the current person's ticket roles and throw
 * CustomHttpException for forbidden or missing tickets. They then validate the bound model, call
 * its Execute, send mention notifications for the new act, and either redirect or re-render the
 * view with ModelState errors. When Assign hits a state-change requirement, it parks its form data
 * in the cache under per-ticket keys and redirects to ChangeTicketState.
 * MoveToServiceRequiredFields returns the required-columns partial for a chosen target section,
 * separately from the form posted to MoveToService.
 */
using Mimerex.API.Common;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    public partial class TicketController : Infrastructure.Controller
    {
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Assign(TicketAssignModel model)
        {
            // Navigation and help URL are set before any early return, so every re-rendered view
            // of this form keeps its buttons and help link.
            ViewBag.Navigation = _cmd.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/assign-to-solver");

            var me = PersonPrincipal.CurrentPerson;
            // The required roles are passed as one combined flag value; if the check fails the
            // request ends with 403 and a message that includes the ticket id.
            if (!me.HaveTicketRole(model.TicketId, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.AccessDeniedTextExtended, model.TicketId));
            }

            // Adds a non-blocking warning naming the current solver only when the ticket already
            // has a solver (id above 0) and the user holds the section-solver role but none of
            // operator, manager or ticket solver.
            var oldSolverId = model.Ticket.liHdTicketSolverPersonId;
            if(oldSolverId > 0 && me.HaveTicketRole(model.TicketId, null, tPerson.TicketRoles.SectionSolver) 
                && !me.HaveTicketRole(model.TicketId, null, tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver))
            {
                model.WarningText.Add(string.Format(Mimerex.WebApp.Resources.Localization.ChangeSolverWarning, model.Ticket.SolverPerson.sPerson));
            }

            // Cost is validated only when the cost block exists and is visible; a failure is
            // attached to the field named by the exception and stops the request.
            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (API.SD.Exceptions.ValidationException ex)
                {
                    ModelState.AddModelError(ex.Field, ex.Message);
                    return View(model);
                }
            }

            if (!ModelState.IsValid)
            {
                return View(model);
            }

            try
            {
                // The state checks run only when the form carried a target state; with no state,
                // Execute proceeds directly.
                if (model.TicketStateId.HasValue)
                {
                    if (model.TicketStateId.Value != model.Ticket.TicketStateId)
                    {
                        // If the requested state is no longer among the states available in
                        // EditTicket mode, the model's state is reset to the ticket's current
                        // state so the redisplayed form shows it. The message gets the current
                        // state's name first and the requested state's name second.
                        var available = tHdTicket.GetAvailableStates(model.TicketId, TicketStateModel.ChangeStateMode.EditTicket).Select(m => m.id);
                        if (!available.Contains(model.TicketStateId.Value))
                        {
                            var oldState = API.SD.TicketState.GetById(model.TicketStateId.Value).LocalizedState;
                            model.TicketStateId = model.Ticket.TicketStateId;
                            var newState = API.SD.TicketState.GetById(model.Ticket.TicketStateId).LocalizedState;
                            // Caught by the outer ValidationInExecuteException handler, which adds
                            // it as a form-wide error.
                            throw new API.SD.Exceptions.ValidationInExecuteException(string.Format(Localization.TicketStateChangedDuringAction, newState, oldState));
                        }
                    }
                    // While an approval is in progress, any state different from the ticket's
                    // current one is rejected.
                    if (tHdTicket.ApprovalInProgress(model.TicketId) && model.Ticket.TicketStateId != model.TicketStateId.Value)
                    {
                        throw new API.SD.Exceptions.ValidationInExecuteException(Localization.ApprovalChangedDuringAction);
                    }
                }

                try
                {
                    model.Execute();

                    // Performance headers are added only after a successful Execute, carrying the
                    // ticket id and the id of the assign act just created.
                    PerformanceHelper.AddPerformanceHeaders(Response, Global.Performance.Models.AppOperation.OperationType.SDTicketAssign, new List<Global.Performance.Models.AppOperationData> {
                             new Global.Performance.Models.AppOperationData("TicketId", model.Ticket.iHdTicketId),
                             new Global.Performance.Models.AppOperationData("ActId", model.AssignActId)
                         }, this);

                    // Mentions are read from the posted message and notified against the assign
                    // act, so each notification points at this act.
                    var mentionedPersonIds = MentionHelper.ExtractMentionedPersonIds(model.Message);
                    _notificationService.NotifyOnMention(model.Ticket.iHdTicketId, model.AssignActId, mentionedPersonIds, PersonPrincipal.CurrentPerson.sPerson, MentionContext.Assign);
                }
                catch (RequiredFieldsException ex)
                {
                    // Attaches links to the Deadline and Edit pages for this ticket, then
                    // rethrows, leaving handling to whatever catches it further out.
                    ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                    ex.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                    throw;
                }
                catch (ChangeStateException)
                {
                    // save attachments to cache
                    model.Message = tAct.ProcessHtmlAndImages(model.Message, model.UniqueUploadId);
                    // Every value is keyed by ticket id, so a later request for the same ticket
                    // can read back the solver, group, message, cost and attachments. The message
                    // is processed first so its inline images are tied to the upload id.
                    // ReturnToMainSolver is stored as true exactly when no new solver was chosen.
                    CacheUtil.UpdateOrCreateItem(CacheIdUtils.NewSolverId(model.TicketId), model.NewSolverId, 60);
                    CacheUtil.UpdateOrCreateItem(CacheIdUtils.NewSolverGroupId(model.TicketId), model.NewSolverGroupId, 60);
                    CacheUtil.UpdateOrCreateItem(CacheIdUtils.ReturnToMainSolver(model.TicketId), model.NewSolverId == null, 60);
                    CacheUtil.UpdateOrCreateItem(CacheIdUtils.TicketMessage(model.TicketId), model.Message, 60);
                    CacheUtil.UpdateOrCreateItem(CacheIdUtils.TicketCost(model.TicketId), model.Cost, 60);
                    CacheUtil.UpdateOrCreateItem(CacheIdUtils.AttachmentsForSolver(model.TicketId), model.Attachments, 60);
                    CacheUtil.UpdateOrCreateItem(CacheIdUtils.UniqueUploadIdForSolver(model.TicketId), model.UniqueUploadId, 60);

                    // stateId becomes 0 when the form carried no target state.
                    return RedirectToAction("ChangeTicketState", new{ id = model.TicketId, stateId = model.TicketStateId.GetValueOrDefault(), backToTicket = true });
                }
                catch (API.SD.Exceptions.ValidationException ex)
                {
                    // Unlike the outer handler, this error is always form-wide, not attached to a
                    // field.
                    ModelState.AddModelError(string.Empty, ex.Message);
                    return View(model);
                }

                // Drawer requests get an empty result instead of a redirect.
                if (IsDrawerRequest)
                {
                    return EmptyResultView();
                }

                // if assigned to me, to logged user (solver or participant)
                if (me.HaveTicketRole(model.TicketId, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager) || model.NewSolverId == me.iPersonId)
                {
                    return RedirectToAction("Index", new { id = model.TicketId });
                }

                // assigned to somebody else
                return RedirectToAction("Index", "Tickets");
            }
            catch (WarningException ex)
            {
                // Replaces the posted ExpectedLastSolverId in ModelState with the model's value,
                // because ModelState values take precedence over model values when the form is
                // rendered again.
                ModelState.SetModelValue("ExpectedLastSolverId", new ValueProviderResult(model.ExpectedLastSolverId.ToString(), CultureInfo.InvariantCulture));
                model.WarningText.Add(ex.Message);
                return View(model);
            }
            catch (API.SD.Exceptions.ValidationInExecuteException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }
            catch (API.SD.Exceptions.ValidationException ex)
            {
                // A null field name falls back to a form-wide error.
                ModelState.AddModelError(ex.Field ?? string.Empty, ex.Message);
                return View(model);
            }
        }

        /// <summary>
        /// Builds the move form. An id of 0 or below returns 404 before any role or database
        /// lookup.
        /// </summary>
        public ActionResult MoveToService(int id, int? sectionId)
        {
            if (id <= 0)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, Localization.NotFound);
            }

            var me = PersonPrincipal.CurrentPerson;
            bool canMove = me.HaveTicketRole(id, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember); //solver of current ticket, hd operator & manager of current hd section
            if (!canMove)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            // A ticket that cannot be loaded yields 404 even after the role check has passed.
            var move = new MoveToService(id);
            if (move.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            move.TicketId = id;
            // A section passed in is preselected only when it is not a folder; a folder id leaves
            // the section unset.
            if (sectionId.HasValue && !tHdSection.IsItSectionFolder(sectionId.Value))
            {
                move.liHdSectionId = sectionId;
            }
            // Default radio choice; the POST action applies its solver checks only when this
            // equals "newSolver".
            move.Solver = "noChange";

            ViewBag.Navigation = _cmd.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/move-to-another-service");
            return View(move);
        }

        /// <summary>
        /// Returns required columns for the target section. Extra columns are loaded only when the
        /// section's ticket type differs from the ticket's, for example type 3 against type 5. An
        /// unknown section yields a null type, which also differs, so LoadStuff runs with that id.
        /// </summary>
        public ActionResult MoveToServiceRequiredFields(int ticketId, int sectionId)
        {
            var me = PersonPrincipal.CurrentPerson;
            bool canMove = me.HaveTicketRole(ticketId, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember); //solver of current ticket, hd operator & manager of current hd section
            if (!canMove)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            var requiredColumnModel = new RequiredColumnsModel(ticketId);

            var ticketTypeId = requiredColumnModel.Ticket.Type.id;
            var newTicketTypeId = tHdSection.Get(sectionId)?.TicketTypeId;

            if (ticketTypeId != newTicketTypeId)
            {
                requiredColumnModel.LoadStuff(sectionId);
            }

            return PartialView("~/Views/Ticket/_RequiredColumns.cshtml", requiredColumnModel);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult MoveToService(MoveToService model)
        {
            var me = PersonPrincipal.CurrentPerson;
            bool canMove = me.HaveTicketRole(model.TicketId, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember); //solver of current ticket, hd operator & manager of current hd section
            var ticket = tHdTicket.Get(model.TicketId);
            // solverExists records whether the ticket had a solver before the move and is used by
            // the new-solver check below.
            var solverExists = ticket.SolverPerson != null;
            if (!canMove)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            ViewBag.Navigation = _cmd.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/move-to-another-service");

            // When the setting is on, the target section's columns are loaded (section 0 if none
            // was chosen), required columns are checked into ModelState, and custom column values
            // are read from form fields prefixed "customCols".
            if (DbProperty.ServiceDesk_MoveToService_RequireMandatoryFields)
            {
                try
                {
                    model.LoadStuff(model.liHdSectionId.GetValueOrDefault());
                    model.CheckRequiredColumns(ModelState);
                    model.CustomCols.ResolveState = true;
                    model.CustomCols.FetchValues(ControllerContext.HttpContext, "customCols", ModelState);
                }
                catch (RequiredFieldsException ex)
                {
                    ModelState.AddModelError(string.Empty, ex.MessageNoLink);
                    return View(model);
                }
                catch (FormatException)
                {
                    // A FormatException re-renders the view with whatever ModelState already
                    // holds; no message is added here.
                    return View(model);
                }
            }

            // A null, zero or negative section id is rejected.
            if (model.liHdSectionId.GetValueOrDefault(0) <= 0)
            {
                ModelState.AddModelError("liHdSectionId", Localization.ChooseHdSection);
                return View(model);
            }

            // Moving to the section the ticket is already in is rejected.
            if (model.liHdSectionId == model.Ticket.liHdTicketHdSectionId)
            {
                ModelState.AddModelError("liHdSectionId", Localization.TicketAlreadyInService);
                return View(model);
            }

            // isSolver is true when the target section gives a solver id above 0 for this ticket;
            // haveRole is whether the user has any role in that section.
            var isSolver = API.SD.Section.GetOnlySolverId(model.TicketId, model.liHdSectionId.Value) > 0;
            var haveRole = PersonPrincipal.CurrentPerson.HaveSectionAnyRole(model.liHdSectionId.Value);

            // A missing specific person is accepted only when the section supplies a solver and
            // the user either lacks a section role or the ticket had no solver. With isSolver
            // false the error is always raised; with isSolver, haveRole and solverExists all true
            // it is raised too.
            if (model.Solver == "newSolver" && model.SolverAssignMode == TicketAssignModel.SolverAssignCombination.SpecificPerson && model.NewSolverId.GetValueOrDefault(0) <= 0)
            {
                if (!isSolver || (haveRole && solverExists))
                {
                    ModelState.AddModelError("NewSolverId", Localization.ChooseNewSolver);
                    return View(model);
                }
            }

            // A solver group must be picked whenever the group selector is shown for a new solver.
            if(model.Solver == "newSolver" && model.ShowSolverGroup && model.NewSolverGroupId == null)
            {
                ModelState.AddModelError("NewSolverGroupId", Localization.ChooseSolverGroup);
                return View(model);
            }

            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (API.SD.Exceptions.ValidationException ex)
                {
                    ModelState.AddModelError(ex.Field, ex.Message);
                    return View(model);
                }
            }

            if (!ModelState.IsValid)
            {
                return View(model);
            }

            try
            {
                // Mentions are notified against the move act created by Execute.
                model.Execute();

                var mentionedPersonIds = MentionHelper.ExtractMentionedPersonIds(model.Message);
                _notificationService.NotifyOnMention(model.TicketId, model.MoveActId, mentionedPersonIds, PersonPrincipal.CurrentPerson.sPerson, MentionContext.MoveToHDSection);

                if (IsDrawerRequest)
                {
                    return EmptyResultView();
                }

                // if ticket is shared to me, stay on ticket
                if (tHdTicket.CanRead(model.TicketId, PersonPrincipal.CurrentPersonId))
                {
                    // Readability is checked after the move, since the move can change who may
                    // read the ticket.
                    return RedirectToAction("Index", new { id = model.TicketId });
                }

                return RedirectToAction("Index", "Tickets", new { });
            }
            catch (RequiredFieldsException ex)
            {
                ModelState.AddModelError(string.Empty, ex.MessageNoLink);
                return View(model);
            }
            catch (FormatException)
            {
                return View(model);
            }
            catch (API.SD.Exceptions.SlaAccessException ex)
            {
                // SLA access errors are attached to the section field, pointing the user at the
                // section choice.
                ModelState.AddModelError("liHdSectionId", ex.Message);
                return View(model);
            }
            catch (API.SD.Exceptions.ValidationException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }
        }

        /// <summary>
        /// Opens the edit form: 404 when the ticket cannot be loaded, 403 when the current person
        /// cannot edit it.
        /// </summary>
        public ActionResult Edit(int id)
        {
            var model = new TicketEditModel(id);
            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            // A cached error message, read from a key that does not depend on the ticket id, is
            // shown as a form-wide error when present.
            CacheUtil.TryGetFromCache<string>(CacheIdUtils.TicketErrors(), out var errorMessage);
            if (errorMessage != null)
            {
                ModelState.AddModelError("", errorMessage);
            }

            ViewBag.Navigation = _cmd.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit");

            return View(model);
        }
    }
}
