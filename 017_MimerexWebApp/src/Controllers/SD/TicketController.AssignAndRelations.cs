/*
 * Handles assigning a ticket to a solver, creating, editing and removing relations between
 * tickets, and preparing a ticket's move to another service. Assign checks the caller's ticket
 * roles, validates cost and the requested state, runs the assignment, and when a separate state
 * change is needed it caches the pending inputs per ticket and redirects to ChangeTicketState. The
 * relation actions render the "_Relation" partial view; their POST variants return the relation id
 * as JSON on success and the partial view with errors otherwise. Every action that saves, shows or
 * removes a relation first checks that the current person can read both tickets. MoveToService
 * builds the move form, and MoveToServiceRequiredFields loads the required columns for the target
 * section.
 */
#nullable disable
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WarningException = System.ComponentModel.WarningException;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD;

using Resources;


using Global.Performance.Models;

/// <summary>
///     Controller for ticket editing, relations, duplicating, etc. (tasks are in TaskController.cs)
/// </summary>
public partial class TicketController : Mimerex.WebApp.Infrastructure.Controller
{
    #region Assign

    /// <summary>
    ///     Assign ticket to solver
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult Assign(TicketAssignModel model)
    {
        // Navigation and help URL are set before any check, so every View(model) return below
        // renders with the same submit and attachment commands.
        ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.SubmitOkAndAttachment);
        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/assign-to-solver");

        tPerson person = PersonPrincipal.CurrentPerson;

        // Only a section solver, operator or manager, the ticket solver or a member of the solver
        // group may assign; anyone else gets 403 with the ticket id in the message.
        if (!person.HaveTicketRole(
                model.TicketId, null,
                tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator |
                tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver |
                tPerson.TicketRoles.TicketSolverGroupMember, true))
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden,
                string.Format(Localization.AccessDeniedTextExtended, model.TicketId)
            );
        }

        // A plain section solver (no operator, manager or ticket-solver role) gets a non-blocking
        // warning naming the current solver when the ticket already has one; the assignment still
        // proceeds.
        if (model.Ticket.liHdTicketSolverPersonId > 0 &&
            person.HaveTicketRole(model.TicketId, null, tPerson.TicketRoles.SectionSolver, true) &&
            !person.HaveTicketRole(model.TicketId, null,
                tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager |
                tPerson.TicketRoles.TicketSolver, true))
        {
            model.WarningText.Add(
                string.Format(Localization.ChangeSolverWarning, model.Ticket.SolverPerson.sPerson));
        }

        // Cost is validated only when it is shown, and a failure is bound to the offending field
        // and the form is redisplayed before ModelState is even checked.
        if (model.Cost != null && model.Cost.Visible)
        {
            try
            {
                model.Cost.TryValidate();
            }
            catch (Mimerex.API.SD.Exceptions.ValidationException ve)
            {
                ModelState.AddModelError(ve.Field, ve.Message);
                return View(model);
            }
        }

        if (!ModelState.IsValid)
        {
            return View(model);
        }

        try
        {
            // Protects against a stale form: if the requested state differs from the current one
            // and is no longer among the states available in EditTicket mode, the request is
            // rejected by the outer ValidationInExecuteException catch with both state names.
            if (model.TicketStateId != null && model.TicketStateId != model.Ticket.TicketStateId)
            {
                IEnumerable<int> availableListStateIds = tHdTicket
                    .GetAvailableStates(model.TicketId, TicketStateModel.ChangeStateMode.EditTicket)
                    .Select(m => m.id);
                if (!availableListStateIds.Contains((int)model.TicketStateId))
                {
                    string changedState = Mimerex.API.SD.TicketState.GetById((int)model.TicketStateId).LocalizedState;
                    // The model is reset to the ticket's actual state so the redisplayed form
                    // preselects it instead of the rejected one.
                    model.TicketStateId = model.Ticket.TicketStateId;
                    string currentState = Mimerex.API.SD.TicketState.GetById(model.Ticket.TicketStateId).LocalizedState;
                    throw new Mimerex.API.SD.Exceptions.ValidationInExecuteException(
                        string.Format(Localization.TicketStateChangedDuringAction, currentState, changedState));
                }
            }

            // While an approval is in progress, any state change requested by the form is
            // rejected.
            if (model.TicketStateId != null && tHdTicket.ApprovalInProgress(model.TicketId) &&
                model.Ticket.TicketStateId != model.TicketStateId)
            {
                throw new Mimerex.API.SD.Exceptions.ValidationInExecuteException(Localization
                    .ApprovalChangedDuringAction);
            }

            // This inner try covers only Execute; exceptions from the state checks above go
            // straight to the outer catches.
            try
            {
                model.Execute();

                // Performance headers are added only after a successful Execute, carrying the
                // ticket id and the act id the assignment produced.
                PerformanceHelper.AddPerformanceHeaders(Response, AppOperation.OperationType.TicketAssign,
                    new List<AppOperationData>
                    {
                        new AppOperationData("TicketId", model.Ticket.iHdTicketId),
                        new AppOperationData("ActId", model.AssignActId)
                    }, this);
            }
            catch (RequiredFieldsException ex)
            {
                // The exception is given the URLs of this ticket's Deadline and Edit actions and
                // rethrown unchanged for handling further up.
                ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                ex.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                throw;
            }
            catch (ChangeStateException)
            {
                // The assignment needs a state change done in a separate step, so the form inputs
                // are kept in the cache under keys built from the ticket id; the message is
                // processed for HTML and images first, so the cached copy is the processed one.
                model.Message = tAct.ProcessHtmlAndImages(model.Message, model.UniqueUploadId);
                CacheUtil.UpdateOrCreateItem(CacheIdUtils.NewSolverId(model.TicketId), model.NewSolverId);
                CacheUtil.UpdateOrCreateItem(CacheIdUtils.NewSolverGroupId(model.TicketId), model.NewSolverGroupId);
                // True when no new solver was chosen, for example when only a solver group was
                // selected and NewSolverId is null.
                CacheUtil.UpdateOrCreateItem(CacheIdUtils.ReturnToMainSolver(model.TicketId),
                    model.NewSolverId == null);
                CacheUtil.UpdateOrCreateItem(CacheIdUtils.TicketMessage(model.TicketId), model.Message);
                CacheUtil.UpdateOrCreateItem(CacheIdUtils.TicketCost(model.TicketId), model.Cost);
                CacheUtil.UpdateOrCreateItem(CacheIdUtils.AttachmentsForSolver(model.TicketId), model.Attachments);
                CacheUtil.UpdateOrCreateItem(CacheIdUtils.UniqueUploadIdForSolver(model.TicketId),
                    model.UniqueUploadId);

                // A state of 0 is passed when the form requested none; changeSolver = true marks
                // the state change as a continuation of this assignment.
                return RedirectToAction("ChangeTicketState",
                    new { id = model.TicketId, state = model.TicketStateId ?? 0, popup = model.Popup, changeSolver = true });
            }
            catch (Mimerex.API.SD.Exceptions.ValidationException ve)
            {
                // An error from Execute is added with an empty key, so it appears as a form-level
                // message rather than next to a field.
                ModelState.AddModelError(string.Empty, ve.Message);
                return View(model);
            }

            // In a popup the result is an empty popup view instead of a redirect.
            if (model.Popup)
            {
                return View("PopupEmpty");
            }

            // Unless the person holds a section-level role or assigned the ticket to themselves,
            // they are sent to the ticket list rather than to the ticket detail.
            if (!(person.HaveTicketRole(model.TicketId, null,
                      tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator |
                      tPerson.TicketRoles.SectionManager, true) ||
                  model.NewSolverId == person.iPersonId))
            {
                return RedirectToAction("Index", "Tickets");
            }

            return RedirectToAction("Index", new { id = model.TicketId });
        }
        catch (WarningException e)
        {
            // The view renders from ModelState before the model, so the posted
            // ExpectedLastSolverId is replaced with the model's value; resubmitting after the
            // warning then sends that value.
            ModelState.SetModelValue("ExpectedLastSolverId",
                new ValueProviderResult(model.ExpectedLastSolverId.ToString(), System.Globalization.CultureInfo.InvariantCulture));
            model.WarningText.Add(e.Message);
            return View(model);
        }
        catch (Mimerex.API.SD.Exceptions.ValidationInExecuteException ex)
        {
            ModelState.AddModelError(string.Empty, ex.Message);
            return View(model);
        }
        catch (Mimerex.API.SD.Exceptions.ValidationException ex)
        {
            // Field may be null, and an empty key then turns the error into a form-level message.
            ModelState.AddModelError(ex.Field ?? string.Empty, ex.Message);
            return View(model);
        }
    }

    #endregion

    #region Relation

    /// <summary>
    ///     Add relation to prepared box in edit form
    /// </summary>
    /// <param name="EndTicketId">ID of ticket (numeric!)</param>
    /// <param name="EndTicketDisplayName">Display name of ticket (with prefix)</param>
    public ActionResult AddRelation(int? EndTicketId, string EndTicketDisplayName)
    {
        // Builds an empty relation form, prefilling the end ticket when given; no read check is
        // done here, only on save.
        RelationModel m = new RelationModel();

        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit-link");

        if (EndTicketId.HasValue)
        {
            m.EndTicketId = EndTicketId.Value;
        }

        m.EndTicketName = EndTicketDisplayName;

        return PartialView("_Relation", m);
    }

    /// <summary>
    ///     Save relation
    /// </summary>
    /// <param name="model">Relation model from editation ticket</param>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async System.Threading.Tasks.Task<ActionResult> AddRelation(RelationModel model)
    {
        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit-link");

        try
        {
            if (ModelState.IsValid)
            {
                //Pokud je formulár v pořádku vezmu BeginId
                if (!model.BeginTicketId.HasValue)
                {
                    // When no numeric begin id was bound, the typed text is looked up as a ticket
                    // tag; an aborted request cancels the lookup.
                    tHdTicket begin = await ticketService.GetByTagAsync(model.InvalidInputTextTicketBegin, HttpContext.RequestAborted);

                    // Kontrola zda ticket existuje
                    if (begin == null)
                    {
                        // A tag that matches no ticket is reported on the BeginTicketId field with
                        // the typed text in the message.
                        ModelState.AddModelError("BeginTicketId",
                            string.Format(Localization.TicketDoesntExistsText, model.InvalidInputTextTicketBegin));
                        return PartialView("_Relation", model);
                    }

                    model.BeginTicketId = begin.iHdTicketId;
                }

                // An unreadable ticket gets the same "doesn't exist" message as a missing one, so
                // existence is not revealed.
                if (!PersonPrincipal.CurrentPerson.CanReadTicket(model.BeginTicketId.Value))
                {
                    ModelState.AddModelError("BeginTicketId",
                        string.Format(Localization.TicketDoesntExistsText, model.BeginTicketId));
                    return PartialView("_Relation", model);
                }

                // If EndTicketId is null, reading Value throws, and the catch below shows that as
                // a form-level error.
                if (!PersonPrincipal.CurrentPerson.CanReadTicket(model.EndTicketId.Value))
                {
                    ModelState.AddModelError("EndTicketId",
                        string.Format(Localization.TicketDoesntExistsText, model.EndTicketId));
                    return PartialView("_Relation", model);
                }

                // The relation is checked before it is created; success returns JSON with the new
                // id, while every failure path returns the partial view HTML.
                model.CheckRelation();
                model.Create();

                return Json(model.RelationId);
            }

            return PartialView("_Relation", model);
        }
        catch (Exception ex)
        {
            // Any exception, including those from CheckRelation and Create, is shown in the form
            // instead of failing the request.
            ModelState.AddModelError("", ex.Message);
            return PartialView("_Relation", model);
        }
    }

    /// <summary>
    ///     Both ends of the relation must be readable before it is shown or removed; a missing end is
    ///     reported as not found.
    /// </summary>
    private static void CheckRelationEndsReadable(RelationModel m)
    {
        // A missing id fails like an unreadable one; string.Format renders the null id as an empty
        // string in the message.
        if (!m.BeginTicketId.HasValue || !PersonPrincipal.CurrentPerson.CanReadTicket(m.BeginTicketId.Value))
        {
            throw new CustomHttpException(HttpStatusCode.NotFound,
                string.Format(Localization.TicketDoesntExistsText, m.BeginTicketId));
        }

        if (!m.EndTicketId.HasValue || !PersonPrincipal.CurrentPerson.CanReadTicket(m.EndTicketId.Value))
        {
            throw new CustomHttpException(HttpStatusCode.NotFound,
                string.Format(Localization.TicketDoesntExistsText, m.EndTicketId));
        }
    }

    /// <summary>
    ///     Remove relation
    /// </summary>
    /// <param name="relationId">ID of correct relation</param>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult RemoveRelation(int relationId)
    {
        try
        {
            // The relation is loaded by id and both ends are checked before Remove.
            RelationModel m = new RelationModel(relationId);
            CheckRelationEndsReadable(m);

            m.Remove();
            return new EmptyResult();
        }
        catch (Exception ex)
        {
            // Every failure, including the 404 thrown by the read check, is rethrown as a 500
            // carrying the original message.
            throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    ///     Change type of relation
    /// </summary>
    /// <param name="relationId">ID of correct relation</param>
    /// <param name="endTicketId">ID of ticket (numeric!)</param>
    public ActionResult EditRelation(int relationId, int endTicketId)
    {
        try
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit-link");

            // The relation is loaded together with the end ticket id, then both ends must be
            // readable before the form is shown.
            RelationModel m = new RelationModel(relationId, endTicketId);
            CheckRelationEndsReadable(m);

            return PartialView("_Relation", m);
        }
        catch (Exception ex)
        {
            // As in RemoveRelation, the read check's 404 also ends up as a 500 here.
            throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    ///     Saving edited relation
    /// </summary>
    /// <param name="model">Model from edit form</param>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult EditRelation(RelationModel model)
    {
        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit-link");

        try
        {
            if (ModelState.IsValid)
            {
                // The checks are inline rather than via CheckRelationEndsReadable, so failures
                // become field errors in the form instead of HTTP errors.
                if (!model.BeginTicketId.HasValue ||
                    !PersonPrincipal.CurrentPerson.CanReadTicket(model.BeginTicketId.Value))
                {
                    ModelState.AddModelError("BeginTicketId",
                        string.Format(Localization.TicketDoesntExistsText, model.BeginTicketId));
                    return PartialView("_Relation", model);
                }

                if (!model.EndTicketId.HasValue ||
                    !PersonPrincipal.CurrentPerson.CanReadTicket(model.EndTicketId.Value))
                {
                    ModelState.AddModelError("EndTicketId",
                        string.Format(Localization.TicketDoesntExistsText, model.EndTicketId));
                    return PartialView("_Relation", model);
                }

                // The relation is checked before Update; success returns the relation id as JSON,
                // matching AddRelation.
                model.CheckRelation();
                model.Update();

                return Json(model.RelationId);
            }

            return PartialView("_Relation", model);
        }
        catch (Exception ex)
        {
            ModelState.AddModelError("", ex.Message);
            return PartialView("_Relation", model);
        }
    }

    #endregion

    #region Move to another service

    /// <summary>
    /// Renders the move form; the id must be positive, the caller needs one of the solver, operator
    /// or manager roles, and the ticket must exist.
    /// </summary>
    public ActionResult MoveToService(int id, int? sectionId)
    {
        if (id <= 0)
        {
            throw new CustomHttpException(HttpStatusCode.NotFound, Localization.NotFound);
        }

        bool haveRights = PersonPrincipal.CurrentPerson.HaveTicketRole(id, null,
            tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator |
            tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver |
            tPerson.TicketRoles.TicketSolverGroupMember, true);

        if (!haveRights)
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden);
        }

        MoveToService m = new MoveToService(id);

        if (m.Ticket == null)
        {
            throw new CustomHttpException(HttpStatusCode.NotFound);
        }

        m.TicketId = id;

        // A requested section is preselected only when it is not a section folder; otherwise the
        // form opens with no section chosen.
        if (sectionId.HasValue)
        {
            //ověřuji existenci sekce
            if (!tHdSection.IsItSectionFolder((int)sectionId))
            {
                m.liHdSectionId = sectionId;
            }
        }

        // The solver choice starts as "noChange", so submitting without touching it keeps the
        // current solver setting.
        m.Solver = "noChange";

        ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/move-to-another-service");
        return View(m);
    }

    /// <summary>
    ///     Loads all required fields that are in service where the ticket should be moved,
    /// </summary>
    /// <param name="ticketId">Ticket ID of moving ticket</param>
    /// <param name="sectionId">Section ID of the section in which the ticket is to be moved.</param>
    /// <returns>Partial view</returns>
    public ActionResult MoveToServiceRequiredFields(int ticketId, int sectionId)
    {
        // A non-positive id and an unreadable ticket both give 404, so existence is not revealed.
        if (ticketId <= 0 || !PersonPrincipal.CurrentPerson.CanReadTicket(ticketId))
        {
            throw new CustomHttpException(HttpStatusCode.NotFound, Localization.NotFound);
        }

        RequiredColumnsModel m = new RequiredColumnsModel(ticketId);

        // Extra required fields are loaded only when the target section's ticket type differs; an
        // unknown section yields null through ?., which never equals the current type id, so
        // LoadStuff still runs.
        if (m.Ticket.Type.id != tHdSection.Get(sectionId, false)?.TicketTypeId)
        {
            m.LoadStuff(sectionId);
        }

        return PartialView("~/Views/Ticket/_RequiredColumns.cshtml", m);
    }

    #endregion
}
