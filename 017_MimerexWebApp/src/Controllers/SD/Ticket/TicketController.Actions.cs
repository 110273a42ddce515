/*
 * Handles the ticket edit form post and a few small ticket actions: redirecting to the email
 * composer, subscribing the current user to a ticket's notifications or cancelling them, building
 * a JSON form caption, and redirecting catalog requests to the portal. Edit gathers every
 * validation problem into ModelState and raises a shared returnErrors flag instead of stopping at
 * the first one. It saves the model only when nothing was flagged. Exceptions thrown while saving
 * are turned into ModelState errors. The form is then shown again with the errors, or the request
 * ends in a redirect or an empty drawer result.
 */
#pragma warning disable
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Net;
using ExceptionGUI = Mimerex.WebApp.Models.Exceptions;
using ExceptionNote = Mimerex.WebApp.Models.Exceptions.NoteException;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    public partial class TicketController : WebApp.Infrastructure.Controller
    {
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(TicketEditModel model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit");
            // Cached ticket errors from an earlier attempt are cleared so they cannot appear
            // alongside this attempt's validation.
            CacheUtil.RemoveItem(CacheIdUtils.TicketErrors());
            bool returnErrors = false;
            // The null-conditional yields null when Ticket is missing; the 404 below then fires
            // before customCols is ever used.
            model.customCols = model.Ticket?.CustomColumns();
            // Keeps a reference to the submitted custom columns so they can be put back on the
            // model after LoadStuff when the form is re-rendered.
            CustomColumns notValidCustomCols = model.customCols;
            if (model.Ticket == null)
                throw new CustomHttpException(HttpStatusCode.NotFound);
            if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            if (!ModelState.IsValid)
            {
                returnErrors = true;
            }
            else
            {
                // An unregistered requester has no person record, so a typed name is the only
                // identity the ticket gets.
                if (model.UnregisteredUser && string.IsNullOrEmpty(model.Ticket.sHdTicketUser))
                {
                    ModelState.AddModelError("Ticket.sHdTicketUser", Resources.Localization.EnterNameAndSurname);
                    model.userNameIsEmpty = true;
                    returnErrors = true;
                }

                if (model.RequestedForEnabled
                    && model.RequestedForSuggestionHelper == null)
                {
                    ModelState.AddModelError("RequestedForSuggestionHelper", Resources.Localization.FillInThisField);
                    returnErrors = true;
                }

                // This error is added only when the requested-for person changes and the ticket
                // user lacks requester authority; keeping the existing value passes.
                if (model.RequestedForEnabled
                    && model.RequestedForSuggestionHelper != null
                    && !tPerson.IsPersonTicketRequesterAuthority(model.Ticket.liHdTicketUserPersonId)
                    && model.Ticket.RequestedForPersonId != model.RequestedForSuggestionHelper)
                {
                    ModelState.AddModelError(string.Empty, Resources.Localization.RequesterIsNotTicketRequestAuthority);
                    returnErrors = true;
                }

                // The close permission is checked only on a real state change into a state whose
                // behavior is CloseTicket; resubmitting an already closed state skips it.
                if (model.Ticket.TicketStateId != model.TicketStateId
                    && Mimerex.API.SD.TicketState.GetById(model.TicketStateId).TicketStateBehaviorId == TicketStateBehavior.CloseTicket
                    && !tHdTicket.CanPersonCloseTicket(model.TicketId, PersonPrincipal.CurrentPersonId)
                    )
                {
                    ModelState.AddModelError(string.Empty, Resources.Localization.DontHavePermissionToClose);
                    returnErrors = true;
                }

                if (model.InternalTarget != null)
                {
                    if (model.InternalTarget.IsSet && string.IsNullOrEmpty(model.InternalTarget.Name))
                    {
                        ModelState.AddModelError("InternalTarget.Name", Resources.Localization.EnterNameOfInternalTarget);
                        returnErrors = true;
                    }
                    // A set internal target needs both a name and a deadline that passes Validate;
                    // each failure gets its own field error.
                    if (model.InternalTarget.IsSet && !model.InternalTarget.Deadline.Validate())
                    {
                        ModelState.AddModelError("InternalTarget.Deadline", Resources.Localization.InvalidFormat);
                        returnErrors = true;
                    }
                }

                // ValidateValues records bad entries in InvalidFormat as a ';'-separated string
                // that the block below reads as key/value pairs.
                model.customCols.ValidateValues(ControllerContext.HttpContext, "customCols");

                if (!string.IsNullOrEmpty(model.customCols.InvalidFormat))
                {
                    string[] itemsInvalidFormat = model.customCols.InvalidFormat.Split(';');

                    // Only even indexes are keys, and the bound Length - 1 drops a trailing item
                    // without a partner, e.g. "a;x;b;y;" splits into five parts and yields keys a
                    // and b.
                    for (int i = 0; i < itemsInvalidFormat.Length - 1; i += 2)
                    {
                        string concreteKey = itemsInvalidFormat[i];
                        if (itemsInvalidFormat[i].Contains("_Suggest"))//vyhledavane suggest policko se defaultne posila i s aktualnim itemem, nas zajima ale pole skryte
                        {
                            // Strips the last 8 characters, the length of "_Suggest", so
                            // "customCols_5_Suggest" becomes "customCols_5".
                            concreteKey = itemsInvalidFormat[i].Substring(0, itemsInvalidFormat[i].Length - 8);
                        }
                        ModelState.AddModelError(concreteKey, Resources.Localization.InvalidValue);
                    }
                    returnErrors = true;
                }

                try
                {
                    if (model.Ticket.TicketStateId != model.TicketStateId)
                    {
                        // The requested state must still be offered for EditTicket mode; if the
                        // ticket moved on since the form loaded, the target may no longer be
                        // allowed.
                        if (!tHdTicket.GetAvailableStates(model.TicketId, Models.TicketStateModel.ChangeStateMode.EditTicket).Select(m => m.id).Contains(model.TicketStateId))
                        {
                            string newTicketState = Mimerex.API.SD.TicketState.GetById(model.TicketStateId).LocalizedState;

                            // The model's state is reset to the ticket's current one before
                            // throwing, so the redisplayed form shows the real state rather than
                            // the rejected choice.
                            model.TicketStateId = model.Ticket.TicketStateId;
                            string oldTicketState = Mimerex.API.SD.TicketState.GetById(model.Ticket.TicketStateId).LocalizedState;

                            throw new ValidationInExecuteException(string.Format(Resources.Localization.TicketStateChangedDuringAction, oldTicketState, newTicketState));
                        }
                    }
                    // A state change is refused while an approval is in progress; edits that keep
                    // the state pass this check.
                    if (tHdTicket.ApprovalInProgress(model.TicketId) && model.Ticket.TicketStateId != model.TicketStateId)
                    {
                        throw new ValidationInExecuteException(Resources.Localization.ApprovalChangedDuringAction);
                    }
                    // Values are fetched even when errors are already flagged, so field errors
                    // from this step are added to ModelState as well.
                    model.customCols.FetchValues(ControllerContext.HttpContext, "customCols", ModelState);

                    // Execute is the only save step and runs only when no earlier check flagged an
                    // error.
                    if (!returnErrors)
                        model.Execute();
                }
                catch (FormatException ex)
                {
                    // This message marks a custom-column error already placed in ModelState; other
                    // format errors are shown as a general message.
                    if (ex.Message.Equals(CustomColumns.ModelErrorException))
                    {
                        notValidCustomCols = model.customCols;
                        returnErrors = true;
                    }
                    else
                    {
                        ModelState.AddModelError(string.Empty, ex.Message);
                        returnErrors = true;
                    }
                }
                catch (Exception ex) when (ex is ExceptionGUI.RequiredFieldsException || ex is RequiredFieldsException)
                {
                    // The API-level exception is wrapped into the GUI type from its Fields so both
                    // kinds produce the same field-level message.
                    ExceptionGUI.RequiredFieldsException exceptionMessage = ex as ExceptionGUI.RequiredFieldsException ?? new ExceptionGUI.RequiredFieldsException((ex as RequiredFieldsException).Fields, null);
                    if (exceptionMessage.IsDeadlineRequired)
                    {
                        // When a deadline is missing, the message includes a link to the ticket's
                        // Deadline action; otherwise the plain message is used.
                        exceptionMessage.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                        this.ModelState.AddModelError(exceptionMessage.Field, exceptionMessage.Message);
                    }
                    else
                    {
                        this.ModelState.AddModelError(exceptionMessage.Field, exceptionMessage.MessageNoLink);
                    }

                    returnErrors = true;
                }
                catch (ValidationInExecuteException ex)
                {
                    ModelState.AddModelError(string.Empty, ex.Message);
                    returnErrors = true;
                }
                catch (ValidationException ex)
                {
                    ModelState.AddModelError(string.Empty, ex.Message);
                    returnErrors = true;
                }
            }

            if (returnErrors)
            {
                // LoadStuff refills the model for display, and the submitted custom columns are
                // then restored over it.
                model.LoadStuff();
                model.customCols = notValidCustomCols;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null, null, null);
                return View(model);
            }
            else
            {
                // Drawer requests close with an empty result; full-page edits go back to the
                // ticket detail page.
                if (IsDrawerRequest)
                {
                    return EmptyResultView(null);
                }
                else
                {
                    return RedirectToAction("Index", new { id = model.Ticket.iHdTicketId });
                }
            }
        }

        public ActionResult SendMessage(int Id, string Mode, string To = null, int? StateId = null, string Body = null, bool LoadFromCache = false, string CacheId = null)
        {
            // A null Mode defaults to the SendMessage sending mode.
            Mode = Mode ?? ActNewModel.SendingModes.SendMessage.ToString();

            // Enum.Parse is case-sensitive here and throws ArgumentException for a name outside
            // SendingModes.
            Models.ActNewModel.SendingModes mode = (Models.ActNewModel.SendingModes)Enum.Parse(typeof(Models.ActNewModel.SendingModes), Mode);

            // Every parameter is forwarded unchanged to the Act controller's New action, with the
            // act kind fixed to Email.
            return RedirectToAction("New", "Act", new { Id = Id, Kind = tActKind.ActKind.Email, mode = mode, To = To, StateId = StateId, Body = Body, LoadFromCache = LoadFromCache, CacheId = CacheId });
        }

        public int GetNotifications(int personId, int ticketId)
        {
            // Users may change only their own subscriptions; any other personId gets 403.
            if (personId != PersonPrincipal.CurrentPersonId)
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            SubscriberModel.GetNotifications(personId, ticketId);
            // The ticket id is returned so the caller can tell which ticket the change applied to.
            return ticketId;
        }

        public int CancelNotifications(int personId, int ticketId)
        {
            if (personId != PersonPrincipal.CurrentPersonId)
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            SubscriberModel.CancelNotifications(personId, ticketId);
            return ticketId;
        }

        /// <summary>
        /// Does the same as CancelNotifications but sends the browser to the ticket page instead of
        /// returning the id.
        /// </summary>
        public ActionResult CancelNotificationsMail(int personId, int ticketId)
        {
            if (personId != PersonPrincipal.CurrentPersonId)
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            SubscriberModel.CancelNotifications(personId, ticketId);
            return RedirectToAction("Index", new { id = ticketId });
        }

        public ActionResult GetFormCaption(int? actSectionId, string caption)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment, null, null, null);

            string captionRequest = "";

            bool withRequest = true;

            // When caption contains the localized Linked word after its first character, the
            // caption is built for a linked request.
            if (caption != null && caption.IndexOf(Resources.Localization.Linked) > 0)
            {
                withRequest = false;
            }

            // Without a section the generic Request label is used, e.g. "New - Request" or "New
            // Linked - Request".
            if (actSectionId == null)
            {
                if (withRequest)
                {
                    captionRequest = Resources.Localization.New + " - " + Resources.Localization.Request;
                }
                else
                {
                    captionRequest = Resources.Localization.New + " " + Resources.Localization.Linked + " - " + Resources.Localization.Request;
                }
            }
            else
            {
                string localizedName = "";
                using (ScopeInfo scope = ConnectionScope.Get())
                {
                    // Reads the localized ticket type name for the section in the current user's
                    // locale, to stand in for the generic Request label.
                    localizedName = scope.Connection.Query<string>(@"
                    SELECT tt.LocalizedType
                    from vTicketTypeLoc tt
                    INNER JOIN tHdSection ss ON ss.TicketTypeId=id
                    where ss.iHdSectionId = @id AND tt.TicketTypeLocaleId = @iLocaleId",
                    new { id = actSectionId.Value, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId() },
                    scope.Transaction).ToList()[0];
                }
                if (withRequest)
                {
                    captionRequest = Resources.Localization.New + " - " + localizedName;
                }
                else
                {
                    captionRequest = Resources.Localization.New + " " + Resources.Localization.Linked + " - " + localizedName;
                }
            }

            // The application name is returned as a subject prefix next to the caption for the
            // client form.
            return Json(new { caption = captionRequest, subjectPrefix = PersonPrincipal.Current.ApplicationName });
        }
    
        public ActionResult NewFromCatalogWithObject(int? sectionId, int? objectId = null)
        {
            // Catalog entry with an object goes to the portal index with the section and object
            // ids.
            return RedirectToAction("Index", "Portal", new {sectionId = sectionId, objectId = objectId });
        }

        public ActionResult NewFromCatalog(int? SectionId = null, int? DefaultTemplate = null, string searchedText = "", int? objectId = null)
        {
                // Only SectionId and objectId are forwarded to the portal index.
                return RedirectToAction("Index", "Portal", new { sectionId = SectionId, objectId = objectId});
        }
    }
}
