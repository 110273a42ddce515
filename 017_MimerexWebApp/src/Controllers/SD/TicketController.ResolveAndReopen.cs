/*
 * Handles the web form actions that move a ticket through its lifecycle: resolving, reopening by a
 * solver, reopening by the requester, and creating a ticket from an email. Each POST action
 * follows the same path. It fills ViewBag with navigation and help data, then collects validation
 * problems in ModelState and checks the current person's right on the ticket. It then runs the
 * change and either shows the empty popup view or redirects to the ticket's Index page. Validation
 * failures found before or during the change become ModelState errors and re-render the same form,
 * while missing rights raise CustomHttpException with 403 or 404.
 */
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using RequiredFieldsException = Mimerex.WebApp.Models.Exceptions.RequiredFieldsException;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;
using Rebex.Mime.Headers;
using System;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Infrastructure.Controller
    {
        #region Resolve

        /// <summary>
        /// Resolve submit: child requests, then field validation, then the right check, then the
        /// resolve through the status change service, then performance headers and the final view
        /// or redirect.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Resolve(TicketResolveModel model)
        {
            // While child requests remain open, the action ends before any validation or change
            // and returns the same popup or redirect as a success, with no error shown.
            if (!model.HasClosedAllChildRequests)
            {
                if (model.Popup)
                {
                    return View("PopupEmpty");
                }
                else
                {
                    return RedirectToAction("Index", new { id = model.TicketId });
                }
            }

            // Called after the early return, so every View(model) below renders the model in the
            // state this call leaves it.
            model.LoadStuff();

            ViewBag.Navigation      = CommandsWrapper.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl         = Help.GetUrl("ui/requests/request/resolve");

            // Cost is checked only when present and visible, and its error is added without
            // returning, so it is shown together with any errors found further down.
            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (ValidationException ex)
                {
                    ModelState.AddModelError(ex.Field, ex.Message);
                }
            }

            // The back resolve date is only validated when that option is used; otherwise its
            // value is ignored here.
            if (model.BackResolveUsed && !model.BackResolveDate.Validate())
            {
                ModelState.AddModelError(nameof(model.BackResolveDate), Localization.InvalidValue);
            }

            try
            {
                // The right is checked for the current person on the ticket held by the model,
                // before required and custom columns are read.
                if (!model.Ticket.CanResolve(PersonPrincipal.CurrentPersonId))
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketId));

                // ModelState is passed in, so problems found here join the ones above before the
                // IsValid check.
                model.CheckRequiredColumns(ModelState);

                // ResolveState must be set before FetchValues so the custom columns are read for
                // the resolve step; "customCols" is the prefix of their form fields in the
                // request.
                model.CustomCols.ResolveState = true;
                model.CustomCols.FetchValues(this.ControllerContext.HttpContext, "customCols", ModelState);

                // pokud jsou zadane chyby, vratim je userovi    
                if (!ModelState.IsValid)
                {
                    return View(model);
                }

                // Exceptions from the service are caught here and recorded under the empty key, so
                // they appear as a general message rather than against a field.
                try
                {
                    // TicketResolveModel.Execute does nothing: the status change service resolves the ticket.
                    DIContainerAccessor.Get<Service.SD.Ticket.Interfaces.ITicketStatusChangeService>().ResolveTicket(model);
                }
                catch (BackResolveException ex)
                {
                    ModelState.AddModelError("", ex.Message);
                    return View(model);
                }
                catch (ValidationException ex)
                {
                    ModelState.AddModelError(string.Empty, ex.Message);
                    return View(model);
                }

                // Headers are added only after a successful resolve and carry the ticket id and
                // the ResolvedActId the model holds after the service call.
                PerformanceHelper.AddPerformanceHeaders(Response, AppOperation.OperationType.UI_RequestResolveSubmit,
                        new() { new AppOperationData("TicketId", model.Ticket.iHdTicketId),
                                new AppOperationData("ActId", model.ResolvedActId)},
                        this);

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
                // The exception gets links to this ticket's Deadline and Edit actions before its
                // message is recorded, so the form can point to where the missing fields are set.
                ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                ex.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
            catch (ValidationInExecuteException ex)
            {
                // musi tady byt
                ModelState.AddModelError(string.Empty, ex.Message);
                // Recorded under the empty key, unlike ValidationException below, which is keyed
                // by its field.
                return View(model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
            catch (FormatException)
            {
                // No new error is added; the form is re-rendered with whatever ModelState already
                // holds.
                return View(model);
            }
        }
        #endregion

        #region TicketFromMail

        /// <summary>
        /// Builds the model from the id and shows the form with only the OK command.
        /// </summary>
        public ActionResult TicketFromMail(int id)
        {
            TicketFromMailModel model   = new TicketFromMailModel(id);
            ViewBag.Navigation  = Models.Commands.CommandsWrapper.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult TicketFromMail(TicketFromMailModel model)
        {
            try
            {
                ViewBag.Navigation = Models.Commands.CommandsWrapper.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);
                ViewBag.canUseTemplates = true;

                // A name is required only when the creator is unregistered.
                if (model.UnregisteredCreator && string.IsNullOrEmpty(model.SenderPerson.sPerson))
                {
                    ModelState.AddModelError("SenderPerson.sPerson", Localization.EnterNameAndSurname);
                }

                if (string.IsNullOrEmpty(model.sHdTicket))
                {
                    ModelState.AddModelError(nameof(model.sHdTicket), Localization.EnterRequestName);
                }

                // A section id below 1, such as the 0 a missing field binds to, counts as no
                // section chosen.
                if (model.liHdTicketHdSectionId < 1)
                {
                    ModelState.AddModelError(nameof(model.liHdTicketHdSectionId), Localization.ChooseSection);
                }

                if (ModelState.IsValid)
                {
                    // Runs only when the fields above passed; for an unregistered creator the
                    // guest person is checked as requester of the section instead of the posted
                    // person id.
                    if (!Models.Database.tPerson.IsSectionRequester(
                                model.UnregisteredCreator ? Models.Database.tPerson.GetGuestPersonId() : model.liHdTicketUserPersonId,
                                model.liHdTicketHdSectionId))
                    {
                        ModelState.AddModelError("liHdTicketSectionId", Localization.RequesterHasNoSlaForService);
                        // The email is reloaded from the database before each re-render of the
                        // form.
                        model.LoadEmailFromDb();
                        return View(model);
                    }
                }
                else
                {
                    model.LoadEmailFromDb();

                    if (model.UnregisteredUser)
                    {
                        // For an unregistered user the person id is reset to 0 before the form is
                        // shown again.
                        model.liHdTicketUserPersonId = 0;
                    }
                    return View(model);
                }

                // Runs only after every check passed; the iHdTicketId read below for statistics
                // and the redirect is taken from the model after this call.
                model.Execute();
            }
            catch (FormatException exFormat)
            {
                // A FormatException whose message equals CustomColumns.ModelErrorException is not
                // added again; any other message becomes a general error.
                if (!exFormat.Message.Equals(CustomColumns.ModelErrorException))
                    ModelState.AddModelError(string.Empty, exFormat.Message);
                return View(model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }

            //statistiky
            PerformanceHelper.AddPerformanceHeaders(Response, AppOperation.OperationType.Email_CreateTicket,
                new() {
                    new AppOperationData("TicketId", model.iHdTicketId)
                },
                this);

            // If the current person may read the new ticket, its page opens; otherwise the Outlook
            // add-in page opens for the address of the first From entry.
            if (PersonPrincipal.CurrentPerson.CanReadTicket(model.iHdTicketId))
            {
                return RedirectToAction("Index", new { id = model.iHdTicketId });
            }
            return RedirectToAction("Index", "OutlookAddin", new { senderEmail = model.Email.From.First().Address });
        }

        #endregion

        #region Reopen

        /// <summary>
        /// Solver reopen form: a missing ticket gives 404 and a person without the reopen right
        /// gets 403 with the id in the message.
        /// </summary>
        public ActionResult Reopen(int id)
        {
            TicketReopenModel model = new TicketReopenModel(id);
            ViewBag.Navigation  = Models.Commands.CommandsWrapper.SetCommands(Models.Commands.CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl     = Help.GetUrl("ui/requests/request/reopen");

            if (model.Ticket == null)
                throw new CustomHttpException(HttpStatusCode.NotFound);

            if (!model.Ticket.CanReopen(PersonPrincipal.CurrentPersonId))
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));

            return View(model);
        }


        /// <summary>
        /// Reopen submit; unlike Resolve, a Cost error returns at once without gathering further
        /// errors.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Reopen(TicketReopenModel model)
        {
            ViewBag.Navigation  = Models.Commands.CommandsWrapper.SetCommands(Models.Commands.CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl     = Help.GetUrl("ui/requests/request/reopen");

            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (ValidationException ex)
                {
                    ModelState.AddModelError(ex.Field, ex.Message);
                    return View(model);
                }
            }

            // Catches binding and Cost errors before the right check and the change.
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            try
            {
                // The right is checked again on submit, since the check in the form action does
                // not cover a posted request.
                if (!model.Ticket.CanReopen(PersonPrincipal.CurrentPersonId))
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketId));

                // Performs the reopen; required-field and validation exceptions from it are
                // handled below.
                model.Execute();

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
                ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                ex.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }
        }
        #endregion

        #region UserReopen

        /// <summary>
        /// Requester reopen form; it uses CanUserReopen instead of the solver's CanReopen.
        /// </summary>
        public ActionResult RequesterReopen(int id)
        {
            ViewBag.Navigation  = Models.Commands.CommandsWrapper.SetCommands(Models.Commands.CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl     = Help.GetUrl("ui/requests/request/reopen");

            TicketUserReopenModel model = new TicketUserReopenModel(id);

            if (model.Ticket == null)
                throw new CustomHttpException(HttpStatusCode.NotFound);

            if (!model.Ticket.CanUserReopen(PersonPrincipal.CurrentPersonId))
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));

            return View(model);
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RequesterReopen(TicketUserReopenModel model)
        {
            ViewBag.Navigation  = Models.Commands.CommandsWrapper.SetCommands(Models.Commands.CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl     = Help.GetUrl("ui/requests/request/reopen");

            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (ValidationException ex)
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
                // Same repeated right check as in Reopen, using the requester rule.
                if (!model.Ticket.CanUserReopen(PersonPrincipal.CurrentPersonId))
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketId));

                // A shared account must give both a reason and the person acting; both errors are
                // added before the single return, so the user sees every missing field at once.
                if (PersonPrincipal.Current.IsShared)
                {
                    if (string.IsNullOrEmpty(model.Message) || !model.SharedPerson.Validate())
                    {
                        if (string.IsNullOrEmpty(model.Message))
                            ModelState.AddModelError(nameof(model.Message), Localization.EnterReasonOfOperation);

                        if (!model.SharedPerson.Validate())
                            ModelState.AddModelError("SharedPerson.name", Localization.EnterNameAndSurname);

                        return View(model);
                    }
                }
                else
                {
                    // A personal account only has to give the reason.
                    if (string.IsNullOrEmpty(model.Message))
                    {
                        ModelState.AddModelError(nameof(model.Message), Localization.EnterReasonOfOperation);
                        return View(model);
                    }
                }

                // Runs only after the right and the reason checks; its exceptions are handled
                // below like in Reopen.
                model.Execute();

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
                ex.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                ex.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
            catch (ValidationException ex)
            {
                // Keyed by the empty string, so the message shows as a general form error.
                ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }
        }

        #endregion
    }
}
