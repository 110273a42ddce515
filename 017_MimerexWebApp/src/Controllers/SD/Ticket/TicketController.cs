/*
 * Serves the service-desk ticket pages. Small POST actions return button-group partial views, and
 * paired GET/POST actions create a ticket from an email or reopen a ticket, either as staff or as
 * the requester. Each reopen GET builds its model from an id, then rejects a missing ticket or a
 * person without permission. Each POST validates, adds errors to ModelState and redisplays the
 * view on failure, and otherwise calls the model's Execute. After a reopen, people mentioned in
 * the message are notified, and the response is either an empty view or a redirect to the ticket's
 * Index.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.SD.Exceptions;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    using Infrastructure.Attributes;

    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public partial class TicketController : Infrastructure.Controller
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor and shared by the actions of this partial class. The
        /// commands wrapper service builds the button groups each page shows, and the notification
        /// service sends mention notices after a reopen.
        /// </summary>
        private ITicketService ticketService;
        private IObjectService objectService;
        private ITicketRelationService ticketRelationService;
        private INotificationService notificationService;
        private INewTicketSectionFormService newTicketSectionFormService;
        private ITemporaryDocumentsStore temporaryDocumentsStore;
        private ICommandsWrapperService commandsWrapperService;
        private ISectionService sectionService;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TicketController"/> class.
        /// </summary>
        public TicketController(ITicketService ticketService, IObjectService objectService,
            ITicketRelationService ticketRelationService, INotificationService notificationService,
            INewTicketSectionFormService newTicketSectionFormService, ITemporaryDocumentsStore temporaryDocumentsStore,
            ICommandsWrapperService commandsWrapperService,
            ISectionService sectionService)
            : base("tickets", AppIds.SD)
        {
            // The base call passes the name "tickets" and the SD app id; each service argument is
            // stored as given, with no null check.
            this.ticketService = ticketService;
            this.objectService = objectService;
            this.ticketRelationService = ticketRelationService;
            this.notificationService = notificationService;
            this.newTicketSectionFormService = newTicketSectionFormService;
            this.temporaryDocumentsStore = temporaryDocumentsStore;
            this.commandsWrapperService = commandsWrapperService;
            this.sectionService = sectionService;
        }
        #endregion

        #region Commands

        /// <summary>
        /// OverrideAuthorization with ModulesCombination.None lifts the class-level SD module
        /// requirement for this action, so the button groups can be fetched without that module;
        /// the same pair is on the two actions below.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.None)]
        [HttpPost]
        public ActionResult GetCommands(string type, string param1 = "", string param2 = "", string param3 = "")
        {
            // An empty or null type selects the Empty command set, and the three parameters are
            // passed on unchanged in both branches.
            if (string.IsNullOrEmpty(type))
            {
                return PartialView("~/Views/Shared/Commands/_Commands.cshtml", this.commandsWrapperService.SetCommands(CommandsForPage.Empty, param1, param2, param3));
            }
            else
            {
                // Enum.Parse matches the CommandsForPage member name case-sensitively and throws
                // ArgumentException for an unknown name, so a bad type fails the request instead
                // of falling back to Empty.
                return PartialView("~/Views/Shared/Commands/_Commands.cshtml", this.commandsWrapperService.SetCommands((CommandsForPage)Enum.Parse(typeof(CommandsForPage), type), param1, param2, param3));
            }
        }

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.None)]
        [HttpPost]
        public ActionResult GetDetailCommands(string commands = "", Dictionary<string, string> additionalParameters = null)
        {
            // Without a commands string an empty CommandsWrapper is rendered, and
            // additionalParameters is ignored.
            if (string.IsNullOrEmpty(commands))
            {
                return PartialView("~/Views/Shared/Commands/_DetailCommands.cshtml", new CommandsWrapper());
            }
            else
            {
                // The posted string is first unprotected with SecureHelper and then read as JSON;
                // TypeNameHandling.Objects makes Json.NET follow the $type entries, so each object
                // is rebuilt as the concrete type named in the JSON.
                var commandsWrapper = Newtonsoft.Json.JsonConvert.DeserializeObject<CommandsWrapper>(SecureHelper.UnprotectString(commands),
                    new Newtonsoft.Json.JsonSerializerSettings() { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects });
                // The posted parameters replace whatever the serialized wrapper held, and are null
                // when none are posted.
                commandsWrapper.AdditionalParameters = additionalParameters;
                return PartialView("~/Views/Shared/Commands/_DetailCommands.cshtml", commandsWrapper);
            }
        }

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.None)]
        [HttpPost]
        public ActionResult GetCommand(string type, string param1 = "", string param2 = "")
        {
            // The empty case renders the full _Commands view with an empty button group, while a
            // named group is rendered alone through _NormalGroup.
            if (string.IsNullOrEmpty(type))
            {
                return PartialView("~/Views/Shared/Commands/_Commands.cshtml", this.commandsWrapperService.EmptyButtonGroup());
            }
            else
            {
                // type must name a CommandGroupPredefined member; as in GetCommands, an unknown
                // name makes Enum.Parse throw.
                return PartialView("~/Views/Shared/Commands/_NormalGroup.cshtml", this.commandsWrapperService.SetCommand((CommandGroupPredefined)Enum.Parse(typeof(CommandGroupPredefined), type), param1, param2));
            }
        }
        #endregion

        /// <summary>
        /// Creates the ticket from email.
        /// </summary>
        /// <param name="id">The email id.</param>
        /// <returns>Ticket from email screen.</returns>
        /// <exception cref = "CustomHttpException">Thrown when email with given id was not found in the database</exception>
        public ActionResult TicketFromMail(int id)
        {
            TicketFromMailModel model = new TicketFromMailModel(id);
            // Only the submit/OK group is shown, the same set the POST action restores before any
            // redisplay.
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult TicketFromMail(TicketFromMailModel model)
        {
            try
            {
                ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                // canUseTemplates is set only here and not in the GET action, so the view receives
                // it only on the POST path.
                ViewBag.canUseTemplates = true;

                // check if requiered fields are filled
                if (model.UnregisteredCreator && string.IsNullOrEmpty(model.SenderPerson.sPerson))
                {
                    // Only a creator flagged as unregistered must type a sender name; a registered
                    // creator is identified by liHdTicketUserPersonId instead.
                    ModelState.AddModelError("SenderPerson.sPerson", Localization.EnterNameAndSurname);
                }
                if (string.IsNullOrEmpty(model.sHdTicket))
                {
                    ModelState.AddModelError("sHdTicket", Localization.EnterRequestName);
                }
                // Any section id below 1 counts as no section chosen.
                if (model.liHdTicketHdSectionId < 1)
                {
                    ModelState.AddModelError("liHdTicketHdSectionId", Localization.ChooseSection);
                }

                if (ModelState.IsValid)
                {
                    // check if user has SLA for service
                    var person = model.UnregisteredCreator ? Models.Database.tPerson.GetGuestPersonId() : model.liHdTicketUserPersonId;
                    // Unregistered creators are checked as the guest person, so mail from them
                    // becomes a ticket only if the guest is a requester of the chosen section.
                    bool isSectionRequester = Models.Database.tPerson.IsSectionRequester(person, model.liHdTicketHdSectionId);
                    if (!isSectionRequester)
                    {
                        ModelState.AddModelError("liHdTicketSectionId", Localization.RequesterHasNoSlaForService);
                        // The email is loaded again before each redisplay so the view can show it;
                        // the successful path goes on to Execute without this.
                        model.LoadEmailFromDb();
                        return View(model);
                    }
                }
                else
                {
                    model.LoadEmailFromDb();
                    if (model.UnregisteredUser)
                    {
                        // For an unregistered user the posted person id is reset to 0 before the
                        // form is shown again.
                        model.liHdTicketUserPersonId = 0;
                    }
                    return View(model);
                }

                // create ticket from model
                model.Execute();
            }
            catch (System.FormatException exception)
            {
                // A FormatException whose message equals CustomColumns.ModelErrorException
                // redisplays the form without adding its text; any other FormatException message
                // becomes a form-level error.
                if (!exception.Message.Equals(CustomColumns.ModelErrorException))
                {
                    ModelState.AddModelError(string.Empty, exception.Message);
                }
                return View(model);
            }
            catch (ValidationException exception)
            {
                // Validation failures raised during Execute are shown as form-level errors, not
                // tied to a field.
                ModelState.AddModelError(string.Empty, exception.Message);
                return View(model);
            }

            // Reached only after Execute has run, so iHdTicketId is read from the model at that
            // point and recorded as TicketId in the performance headers for a TicketCreate
            // operation.
            Infrastructure.Middlewares.PerformanceHelper.AddPerformanceHeaders(HttpContext.Response, Global.Performance.Models.AppOperation.OperationType.TicketCreate,
                                        new List<Global.Performance.Models.AppOperationData>()
                                        {
                                            new Global.Performance.Models.AppOperationData("TicketId", model.iHdTicketId)
                                        },
                                        this);

            // A creator who can read the new ticket goes to its Index page; otherwise the redirect
            // goes to the OutlookAddin index with the address of the email's first From entry.
            if (PersonPrincipal.CurrentPerson.CanReadTicket(model.iHdTicketId))
            {
                return RedirectToAction("Index", new { ticketId = model.iHdTicketId });
            }
            else
            {
                return RedirectToAction("Index", "OutlookAddin", new { senderEmail = model.Email.From.First().Address });
            }
        }

        /// <summary>
        /// GET: /Ticket/Reopen/id
        /// Creates the form for reopening ticket.
        /// </summary>
        /// <param name="id">Id of reopening ticket.</param>
        /// <returns></returns>
        /// <exception cref = "HttpException">Thrown when ticket with given id was not found in database</exception>
        /// <exception cref = "CustomHttpException">Thrown when user access constraints are violated</exception>
        public ActionResult Reopen(int id)
        {
            TicketReopenModel model = new TicketReopenModel(id);
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/reopen");

            // Existence is checked before permission, so an unknown id gives 404 and a ticket the
            // person may not reopen gives 403 with the id in the message.
            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            if (!model.Ticket.CanReopen(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));
            }

            return View(model);
        }

        /// <summary>
        /// Reopens the ticket.
        /// </summary>
        /// <param name="model">Model data obtained by POST request.</param>
        /// <returns></returns>
        /// <exception cref = "HttpException">Thrown when ticket with given id (model.Id) was not found in database.</exception>
        /// <exception cref = "CustomHttpException">Thrown when user access constraints are violated.</exception>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Reopen(TicketReopenModel model)
        {
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/reopen");

            // Cost is validated only when present and visible; its ValidationException names the
            // field, so the error attaches to that input and the request stops before the binder's
            // errors are looked at.
            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (ValidationException exception)
                {
                    ModelState.AddModelError(exception.Field, exception.Message);
                    return View(model);
                }
            }

            // Binding errors stop the request here, before any permission check or change to the
            // ticket.
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            try
            {
                // The GET check is repeated because the POST is a separate request carrying its
                // own TicketId.
                if (!model.Ticket.CanReopen(PersonPrincipal.CurrentPersonId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketId));
                }

                model.Execute();

                // Process @mentions in reopen message
                var mentionedPersonIds = MentionHelper.ExtractMentionedPersonIds(model.Message);
                // Runs only after Execute succeeds, and ReopenActId is read from the model only
                // then. Person ids come from the @mentions in the message, and the notice carries
                // the current person's name and the Action context.
                notificationService.NotifyOnMention(
                    model.TicketId,
                    model.ReopenActId,
                    mentionedPersonIds,
                    PersonPrincipal.CurrentPerson.sPerson,
                    API.SD.Model.MentionContext.Action);

                // A drawer request gets an empty result view instead of a redirect to the ticket.
                if (IsDrawerRequest)
                    return EmptyResultView();
                else
                    return RedirectToAction("Index", new { ticketId = model.TicketId });
            }
            catch (RequiredFieldsException exception)
            {
                // Before the message is added under its Field key, the exception is given the
                // Deadline and Edit URLs for this ticket.
                exception.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { ticketId = model.TicketId });
                exception.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { ticketId = model.TicketId });

                ModelState.AddModelError(exception.Field, exception.Message);
                return View(model);
            }
            catch (ValidationException exception)
            {
                // Any other validation failure from Execute or the mention step becomes a
                // form-level error.
                ModelState.AddModelError(string.Empty, exception.Message);
                return View(model);
            }
        }

        public ActionResult RequesterReopen(int id)
        {
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/reopen");

            // This is the requester variant of Reopen, with the same 404-then-403 order, but
            // permission comes from CanUserReopen and the model is TicketUserReopenModel.
            TicketUserReopenModel model = new TicketUserReopenModel(id);

            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            if (!model.Ticket.CanUserReopen(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));
            }

            return View(model);
        }

        /// <summary>
        /// Reopens the ticket.
        /// </summary>
        /// <param name="model">Model data obtained by POST request.</param>
        /// <returns></returns>
        /// <exception cref = "HttpException">Thrown when ticket with given id (model.Id) was not found in database.</exception>
        /// <exception cref = "CustomHttpException">Thrown when user access constraints are violated.</exception>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RequesterReopen(TicketUserReopenModel model)
        {
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/reopen");

            // The cost and binding checks match the staff Reopen POST and run before any
            // permission check.
            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (ValidationException exception)
                {
                    ModelState.AddModelError(exception.Field, exception.Message);
                    return View(model);
                }
            }

            if (!ModelState.IsValid)
            {
                return View(model);
            }

            try
            {
                // Permission is rechecked with CanUserReopen, the same rule the GET action
                // applied.
                if (!model.Ticket.CanUserReopen(PersonPrincipal.CurrentPersonId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketId));
                }

                // A shared login must give both a reason and a valid shared person name, and both
                // errors are added before the single redisplay so each missing input is marked at
                // once.
                if (PersonPrincipal.Current.IsShared)
                {
                    if (string.IsNullOrEmpty(model.Message) || !model.SharedPerson.Validate())
                    {
                        if (string.IsNullOrEmpty(model.Message))
                        {
                            ModelState.AddModelError("Message", Localization.EnterReasonOfOperation);
                        }

                        if (!model.SharedPerson.Validate())
                        {
                            ModelState.AddModelError("SharedPerson.name", Localization.EnterNameAndSurname);
                        }

                        return View(model);
                    }
                }
                else if(string.IsNullOrEmpty(model.Message))
                {
                    ModelState.AddModelError("Message", Localization.EnterReasonOfOperation);
                    return View(model);
                }
                model.Execute();

                // Process @mentions in reopen message
                var mentionedPersonIds = MentionHelper.ExtractMentionedPersonIds(model.Message);
                // This is the same mention step as in Reopen: Execute first, then ReopenActId and
                // the @mentions from the message are passed to the notification service.
                notificationService.NotifyOnMention(
                    model.TicketId,
                    model.ReopenActId,
                    mentionedPersonIds,
                    PersonPrincipal.CurrentPerson.sPerson,
                    API.SD.Model.MentionContext.Action);

                if (IsDrawerRequest)
                    return EmptyResultView();
                else
                    return RedirectToAction("Index", new { ticketId = model.TicketId });
            }
            catch (RequiredFieldsException exception)
            {
                // Deadline and Edit URLs are attached exactly as in the staff Reopen before the
                // field error is shown.
                exception.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { ticketId = model.TicketId });
                exception.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { ticketId = model.TicketId });

                ModelState.AddModelError(exception.Field, exception.Message);
                return View(model);
            }
            catch (ValidationException exception)
            {
                ModelState.AddModelError(string.Empty, exception.Message);
                return View(model);
            }
        }
    }
}
