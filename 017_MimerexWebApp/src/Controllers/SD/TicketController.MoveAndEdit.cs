/*
 * Moves a ticket to another service, edits a ticket, and handles a few small ticket actions: the
 * message redirect, notification subscriptions, the new-form caption and the catalog redirects.
 * MoveToService and the Edit post run many checks that write errors into ModelState. They call the
 * model's Execute only when none fail, and otherwise re-render the same view with the posted
 * model. Edit shares a cached ticket-errors entry between its two actions: the GET shows it as a
 * form error and every POST removes it. The notification actions share one permission helper,
 * which lets a person change their own subscription or, with edit rights on the ticket, someone
 * else's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Dapper;
using Mimerex.API.Common;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using ActKind = Mimerex.WebApp.Models.Database.tActKind.ActKind;
using RequiredFieldsException = Mimerex.WebApp.Models.Exceptions.RequiredFieldsException;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Infrastructure.Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult MoveToService(MoveToService model)
        {
            var currentPerson = PersonPrincipal.CurrentPerson;
            int ticketId = model.TicketId;
            // Moving needs at least one of these five ticket roles, combined as bit flags, so
            // holding any single one is enough.
            bool canMoveTicket = currentPerson.HaveTicketRole(ticketId,
                    null,
                    tPerson.TicketRoles.SectionSolver
                    | tPerson.TicketRoles.SectionOperator
                    | tPerson.TicketRoles.SectionManager
                    | tPerson.TicketRoles.TicketSolver
                    | tPerson.TicketRoles.TicketSolverGroupMember,
                    true
            );

            // The ticket is loaded before the role result is acted on. Whether it already has a
            // solver person is kept for the new-solver check further down.
            tHdTicket ticket = tHdTicket.Get(model.TicketId);
            tPerson personSolver = ticket.SolverPerson;
            bool hasPersonSolver = personSolver != null;

            if (!canMoveTicket)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            // Navigation and help URL are set before any validation, so every early return of
            // View(model) below renders with them.
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/move-to-another-service");

            // With mandatory fields required, the target service's data is loaded (id 0 when none
            // is chosen) and required and custom columns are checked against the posted
            // "customCols" values.
            if (DbProperty.ServiceDesk_MoveToService_RequireMandatoryFields)
            {
                try
                {
                    model.LoadStuff(model.liHdSectionId ?? 0);
                    model.CheckRequiredColumns(ModelState);

                    model.CustomCols.ResolveState = true;
                    model.CustomCols.FetchValues(ControllerContext.HttpContext, "customCols", ModelState);
                }
                catch (RequiredFieldsException exc)
                {
                    // The message without a link is used here; the form is shown again with that
                    // model-level error.
                    ModelState.AddModelError(string.Empty, exc.MessageNoLink);
                    return View(model);
                }
                catch (FormatException)
                {
                    return View(model);
                }
            }
            // A null or non-positive service id is rejected on the service field. Example: null
            // becomes 0, so the error is added.
            if ((model.liHdSectionId ?? 0) <= 0)
            {
                ModelState.AddModelError("liHdSectionId", Localization.ChooseHdSection);
                return View(model);
            }
            // Moving to the service the ticket is already in is rejected as well.
            if (model.liHdSectionId == model.Ticket.liHdTicketHdSectionId)
            {
                ModelState.AddModelError("liHdSectionId", Localization.TicketAlreadyInService);
                return View(model);
            }

            // The target service counts as having a single solver when the lookup returns a
            // positive id for this ticket and service.
            bool existsOnlySolver = DIContainerAccessor.Get<global::Mimerex.API.SD.Service.Interfaces.ISectionService>().GetOnlySolverId(model.TicketId, model.liHdSectionId.Value) > 0;
            var person = PersonPrincipal.CurrentPerson;
            bool haveRoles = person.HaveSectionAnyRole(model.liHdSectionId.Value);

            if (model.Solver == "newSolver" && model.SolverAssignMode == (int)SolverAssignMode.Assign && (model.NewSolverId ?? 0) <= 0)
            {
                // && binds tighter than ||. With no single solver the missing id is always an
                // error. With one, it is an error only if the person has a role in the target
                // service and the ticket has a solver person. Example: single solver, no role:
                // passes.
                if (!existsOnlySolver || haveRoles && hasPersonSolver)
                {
                    ModelState.AddModelError("NewSolverId", Localization.ChooseNewSolver);
                    return View(model);
                }
            }
			// When the form shows the solver-group choice, choosing a new solver also needs a
			// group.
			if (model.Solver == "newSolver" && model.ShowSolverGroup && !model.NewSolverGroupId.HasValue)
            {
                ModelState.AddModelError("NewSolverGroupId", Localization.ChooseSolverGroup);
                return View(model);
            }
            // Cost is checked only when present and visible, and its error goes on the field the
            // exception names.
            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (ValidationException valExc)
                {
                    ModelState.AddModelError(valExc.Field, valExc.Message);
                    return View(model);
                }
            }

            // Catches errors from model binding and from the custom-column fetch above that raised
            // no exception.
            if (!ModelState.IsValid) return View(model);

            try
            {
                model.Execute();
                if (model.Popup)
                    return View("PopupEmpty");

                // Read access is checked again after the move, so a person who can no longer read
                // the ticket lands on the ticket list instead of a denied page.
                if (tHdTicket.CanRead(model.TicketId, PersonPrincipal.CurrentPersonId))
                {
                    return RedirectToAction("Index", new { id = model.TicketId });
                }
                return RedirectToAction("Index", "Tickets", new { });
            }
            catch (RequiredFieldsException e)
            {
                // Every failure from Execute falls through to the same view. A FormatException
                // adds no message of its own.
                ModelState.AddModelError(String.Empty, e.MessageNoLink);
            }
            catch (FormatException)
            {
                //keep going
            }
            catch (SlaAccessException e)
            {
                ModelState.AddModelError("liHdSectionId", e.Message);
            }
            catch (ValidationException e)
            {
                ModelState.AddModelError(string.Empty, e.Message);
            }
            return View(model);
        }

        public ActionResult Edit(int id)
        {
            var model = new TicketEditModel(id);
            // A missing ticket gives 404 before the edit right is checked, which gives 403.
            if (model.Ticket == null)
                throw new CustomHttpException(HttpStatusCode.NotFound);
            if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            // Errors stored under the ticket-errors cache key are shown as one model-level error
            // on the form.
            CacheUtil.TryGetFromCache(CacheIdUtils.TicketErrors(), out string ticketErrors);
            if (ticketErrors != null)
            {
                ModelState.AddModelError("", ticketErrors);
            }
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit");
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(TicketEditModel model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit");
            // The cached errors the GET shows are removed on every post, whatever its outcome.
            CacheUtil.RemoveItem(CacheIdUtils.TicketErrors());

            // Checks below do not return early; each one only sets this flag, so all errors appear
            // together and Execute runs only when it stays false.
            bool invalid = false;
            // Custom columns are read with ?. because the null check comes next. defaultCols holds
            // the set that is put back on the model if the form is shown again.
            model.customCols = model.Ticket?.CustomColumns();
            var defaultCols = model.customCols;

            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            // Binding errors skip every check below, including Execute, and go straight to
            // re-rendering.
            if (!ModelState.IsValid)
            {
                invalid = true;
            } else 
            {
                if (model.UnregisteredUser && string.IsNullOrEmpty(model.Ticket.sHdTicketUser))
                {
                    ModelState.AddModelError("Ticket.sHdTicketUser", Localization.EnterNameAndSurname);
                    model.userNameIsEmpty = true;
                    invalid = true;
                }
                if (model.RequestedForEnabled && model.RequestedForSuggestionHelper == null)
                {
                    ModelState.AddModelError("RequestedForSuggestionHelper", Localization.FillInThisField);
                    invalid = true;
                }
                // Choosing a different requested-for person needs the requester to hold the
                // request-on-behalf authority. Keeping the stored one does not.
                if (model.RequestedForEnabled && model.RequestedForSuggestionHelper != null
                    && !tPerson.IsPersonTicketRequesterAuthority(model.Ticket.liHdTicketUserPersonId)
                    && model.Ticket.RequestedForPersonId != model.RequestedForSuggestionHelper)
                {
                    ModelState.AddModelError(string.Empty, Localization.RequesterIsNotTicketRequestAuthority);
                    invalid = true;
                }

                // This applies only when the state actually changes to one whose behavior is
                // Closed and the person lacks the right to close this ticket.
                if (model.Ticket.TicketStateId != model.TicketStateId && Mimerex.API.SD.TicketState.GetById(model.TicketStateId).TicketStateBehaviorId == (int)TicketStateBehaviorEnum.Closed && !tHdTicket.CanPersonCloseTicket(model.TicketId, PersonPrincipal.CurrentPersonId))
                {
                    ModelState.AddModelError(String.Empty, Localization.DontHavePermissionToClose);
                    invalid = true;
                }
                // A set internal target needs both a name and a valid deadline.
                if (model.InternalTarget != null)
                {
                    if (model.InternalTarget.IsSet && string.IsNullOrEmpty(model.InternalTarget.Name))
                    {
                        ModelState.AddModelError("InternalTarget.Name", Localization.EnterNameOfInternalTarget);
                        invalid = true;
                    }
                    if (model.InternalTarget.IsSet && !model.InternalTarget.Deadline.Validate())
                    {
                        ModelState.AddModelError("InternalTarget.Deadline", Localization.InvalidFormat);
                        invalid = true;
                    }
                }

                // ----- Validate custom columns
                model.customCols.ValidateValues(ControllerContext.HttpContext, "customCols");
                // InvalidFormat is read as semicolon-separated pairs, and only the even positions
                // are used as field keys. A trailing "_Suggest" is cut from the end. Example:
                // "Col5_Suggest;x;Col7;y" gives errors on "Col5" and "Col7".
                if (!string.IsNullOrEmpty(model.customCols.InvalidFormat))
                {
                    var temp = model.customCols.InvalidFormat.Split(';');
                    for (int i = 0; i < temp.Length - 1; i += 2)
                    {
                        var neededSplit = temp[i];
                        if (temp[i].Contains("_Suggest"))
                        {
                            neededSplit = temp[i][0..^"_Suggest".Length];
                        }
                        ModelState.AddModelError(neededSplit, Localization.InvalidValue);
                    }
                    invalid = true;
                }

                try
                {
                    // The posted state must still be among the states available for editing. If
                    // not, the model is reset to the current state and the message names both
                    // states.
                    if (model.Ticket.TicketStateId != model.TicketStateId)
                    {
                        var availableStates = tHdTicket.GetAvailableStates(model.TicketId, TicketStateModel.ChangeStateMode.EditTicket);
                        if (!availableStates.Select(m => m.id).Contains(model.TicketStateId))
                        {
                            var postState = API.SD.TicketState.GetById(model.TicketStateId).LocalizedState;
                            model.TicketStateId = model.Ticket.TicketStateId;
                            var actualState = API.SD.TicketState.GetById(model.Ticket.TicketStateId).LocalizedState;
                            throw new ValidationInExecuteException(string.Format(Localization.TicketStateChangedDuringAction, actualState, postState));
                        }
                    }
                    // While an approval is in progress, any state change is refused.
                    if (tHdTicket.ApprovalInProgress(model.TicketId) && model.Ticket.TicketStateId != model.TicketStateId)
                    {
                        throw new ValidationInExecuteException(Localization.ApprovalChangedDuringAction);
                    }

                    // Column values are fetched even when earlier checks failed, so ModelState
                    // gets their errors too. Execute still needs no prior error.
                    model.customCols.FetchValues(ControllerContext.HttpContext, "customCols", ModelState);
                    if (!invalid)
                        model.Execute();
                }
                catch (FormatException ex)
                {
                    // A FormatException carrying the custom-column marker message adds nothing
                    // itself. Any other FormatException's message becomes a model-level error.
                    if (ex.Message.Equals(CustomColumns.ModelErrorException))
                    {
                        defaultCols = model.customCols;
                        invalid = true;
                    }
                    else
                    {
                        ModelState.AddModelError(String.Empty, ex.Message);
                        invalid = true;
                    }
                }
                catch (Exception ex) when (ex is RequiredFieldsException || ex is Mimerex.API.SD.Exceptions.RequiredFieldsException)
                {
                    // Both RequiredFieldsException types are handled as the web one, built from
                    // the API exception's fields when needed. Only a required deadline gets a
                    // message with a link to the Deadline action.
                    var reqFieldsException = ex as RequiredFieldsException ?? new RequiredFieldsException(((Mimerex.API.SD.Exceptions.RequiredFieldsException)ex).Fields);
                    if (reqFieldsException.IsDeadlineRequired)
                    {
                        reqFieldsException.EditDeadline = UrlHelper.DefaultAction(nameof(Deadline), "Ticket", new { id = model.TicketId });
                        ModelState.AddModelError(reqFieldsException.Field, reqFieldsException.Message);
                    }
                    else
                    {
                        ModelState.AddModelError(reqFieldsException.Field, reqFieldsException.MessageNoLink);
                    }
                    invalid = true;
                }
                catch (ValidationInExecuteException e)
                {
                    ModelState.AddModelError(string.Empty, e.Message);
                    invalid = true;
                }
                catch (ValidationException e)
                {
                    ModelState.AddModelError(string.Empty, e.Message);
                    invalid = true;
                }
            }

            if (invalid)
            {
                // On failure, lookup data is reloaded and the custom columns are put back before
                // the form is shown again with only the OK command.
                model.LoadStuff();
                model.customCols = defaultCols;
                ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
                return View(model);
            }

            // On success a popup gets the empty popup view. Otherwise the browser goes to the
            // ticket's detail page.
            return model.Popup ? View("PopupEmpty") : RedirectToAction("Index", new { id = model.Ticket.iHdTicketId });
        }

        public ActionResult SendMessage(int Id, string Mode, string To = null, int? StateId = null, string Body = null, bool LoadFromCache = false, string CacheId = null)
        {
            // The popup flag is true whenever the "popup" parameter is present at all, whatever
            // its value.
            bool popup = HttpContext.GetParam("popup") != null;
            Mode = Mode ?? nameof(ActNewModel.SendingModes.SendMessage);
            // A missing mode becomes SendMessage. Enum.Parse is case-sensitive and throws for a
            // name that is not a sending mode.
            var mode = (ActNewModel.SendingModes)Enum.Parse(typeof(ActNewModel.SendingModes), Mode);
            return RedirectToAction("New", "Act", new { Id = Id, Kind = ActKind.Email, SendingMode = mode, To = To, StateId = StateId, Body = Body, LoadFromCache = LoadFromCache, popup = popup, CacheId = CacheId });
        }

        public int GetNotifications(int personId, int ticketId)
        {
            if (!CanActForPerson(personId, ticketId))
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            // The ticket id is returned rather than a result of the subscription call.
            SubscriberModel.GetNotifications(personId, ticketId);
            return ticketId;
        }

        public int CancelNotifications(int personId, int ticketId)
        {
            if (!CanActForPerson(personId, ticketId))
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            SubscriberModel.CancelNotifications(personId, ticketId);
            return ticketId;
        }
        /// <summary>
        /// A person may always change their own subscription. For another person, the ticket must
        /// exist and the signed-in person must be able to edit it.
        /// </summary>
        private bool CanActForPerson(int personId, int ticketId)
        {
            if (personId == PersonPrincipal.CurrentPersonId)
                return true;
            var ticket = tHdTicket.Get(ticketId);
            return ticket != null && ticket.CanEdit(PersonPrincipal.CurrentPersonId);
        }

        public ActionResult CancelNotificationsMail(int personId, int ticketId)
        {
            if (!CanActForPerson(personId, ticketId))
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            SubscriberModel.CancelNotifications(personId, ticketId);
            return RedirectToAction("Index", new { id = ticketId });
        }

        public ActionResult GetFormCaption(int? actSectionId, string caption)
		{
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            string result = "";
            bool isNotLinkedCaption = true;
            // The caption counts as linked only when the localized "Linked" text appears after its
            // first character. A match at position 0 leaves the caption unlinked.
            if (caption != null && caption.IndexOf(Localization.Linked) > 0)
            {
                isNotLinkedCaption = false;
            }

            // Without a service the caption ends in the generic request label. With a service it
            // ends in that service's localized ticket type.
            if (actSectionId == null)
            {
                if (isNotLinkedCaption)
                {
                    result = Localization.New + " - " + Localization.Request;
                }
                else
                {
                    result = Localization.New + " " + Localization.Linked + " - " + Localization.Request;
                }
            }
            else
            {
                string type = "";
                using (var scope = ConnectionScope.Get())
                {
                    // Looks up the localized ticket type of the service in the signed-in person's
                    // locale.
                    var body = "\r\n                    SELECT tt.LocalizedType\r\n                    from vTicketTypeLoc tt\r\n                    INNER JOIN tHdSection ss ON ss.TicketTypeId=id\r\n                    where ss.iHdSectionId = @id AND tt.TicketTypeLocaleId = @iLocaleId";
                    var localizedTypes = scope.Connection.Query<string>(body,
                        new
                        {
                            id = actSectionId.Value,
                            iLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                        },
                        scope.Transaction);
                    // Dapper's buffered query returns a List, so the cast holds. With no matching
                    // row, taking the first element throws.
                    type = ((List<string>)localizedTypes)[0];
                }
                if (isNotLinkedCaption)
                {
                    result = Localization.New + " - " + type;
                }
                else
                {
                    result = Localization.New + " " + Localization.Linked + " - " + type;
                }
            }

            // The caption is returned as JSON together with the application name of the signed-in
            // person.
            return Json(new
            {
                caption = result,
                appName = PersonPrincipal.Current.ApplicationName
            });

        }

        public ActionResult NewFromCatalogWithObject(int? sectionId, int? objectId = null)
        {
            // Only the service and object ids are carried on to the portal.
            return RedirectToAction("Index", "Portal", new { serviceId = sectionId, objectId = objectId });
        }

        public ActionResult NewFromCatalog(
            int? SectionId = null,
            int? DefaultTemplate = null,
            string searchedText = "",
            int? objectId = null
        )
        {
            // As with the action above, the request is sent to the portal with just the service
            // and object ids.
            return RedirectToAction("Index", "Portal", new { serviceId = SectionId, objectId = objectId });
        }
    }
}
