/*
 * Handles moving a service-desk ticket to another state and resolving it, as an ASP.NET Core MVC
 * controller. GET actions ask the status-change service for a model, turn it into a view model,
 * add the form definition and custom JavaScript for the target state, and render a full view. POST
 * actions rebuild the server-side data and fetch the form definition again. They then check
 * required and custom columns into ModelState and only commit once it is valid. Failures render
 * the same view again; success redirects to the ticket page or returns an empty result for drawer
 * or AJAX callers.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket.TicketStatusChange;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Mimerex.Global.Performance.Models;


namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    /// <summary>
    /// Each action is routed as Ticket/{action name}, and every action requires the SD module.
    /// </summary>
    [Route("Ticket")]
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class TicketStatusChangeController : Infrastructure.Controller
    {
        private readonly ITicketStatusChangeService ticketStatusChangeService;
        private readonly INotificationService notificationService;
        private readonly IFormEditorService formEditorService;
        private readonly ITicketService ticketService;
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// The base class receives "tickets" and AppIds.SD; the injected services are only stored
        /// here.
        /// </summary>
        public TicketStatusChangeController(
            ITicketStatusChangeService ticketStatusChangeService,
            INotificationService notificationService,
            IFormEditorService formEditorService,
            ITicketService ticketService,
            ICommandsWrapperService commandsWrapperService)
            : base("tickets", AppIds.SD)
        {
            this.ticketStatusChangeService = ticketStatusChangeService;
            this.notificationService = notificationService;
            this.formEditorService = formEditorService;
            this.ticketService = ticketService;
            this.commandsWrapperService = commandsWrapperService;
        }

        /// <summary>
        /// If dontShowWarning is true, the change is committed at once and JSON 1 is returned.
        /// Otherwise the client gets the rendered warning partial plus the URL of the ticket page.
        /// </summary>
        [HttpPost("[action]")]
        public async Task<ActionResult> ChangeTicketStateWarningAsync(int ticketId, int stateId, bool dontShowWarning, CancellationToken cancellationToken)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            var model = await ticketStatusChangeService.BuildChangeTicketStateModelAsync(ticketId, stateId, cancellationToken);
            if (dontShowWarning)
            {
                // This path commits the state built by the service as is, without a form
                // definition or custom-column checks.
                ticketStatusChangeService.ChangeTicketState(model);
                return Json(1);
            }

            return Json(new { view = RenderPartialView("~/Views/Ticket/_TicketChangeState.cshtml", model, new ViewDataDictionary(ViewData)), redirectUrl = UrlHelper.DefaultAction("Index", "Ticket", new { id = ticketId }) });
        }

        [HttpGet("[action]")]
        public async Task<ActionResult> ChangeTicketStateAsync(int ticketId, int stateId, CancellationToken cancellationToken, bool changeSolver = false)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/transit-to-state");

            var model = await ticketStatusChangeService.BuildChangeTicketStateModelAsync(ticketId, stateId, cancellationToken);
            model.ChangeSolver = changeSolver;

            var vm = model.ToViewModel();
            // The form is localised for the current person; the approval and requester comment
            // flags come from the built model.
            vm.FormDefinition = await ticketStatusChangeService.GetFormDataAsync(stateId, ticketId, PersonPrincipal.CurrentPerson.LocaleId(), cancellationToken, showCommentForApproval: model.ShowCommentForApproval, showCommentForRequester: model.ShowCommentForRequester);

            // The custom JavaScript is looked up by state only (null first argument). If none is
            // found, CustomJavascript stays null.
            var sectionCustomJs = await formEditorService.GetJavascriptAsync(null, stateId, cancellationToken);
            vm.CustomJavascript = sectionCustomJs?.Javascript;

            return View("~/Views/Ticket/ChangeTicketState.cshtml", vm);
        }

        [HttpPost("[action]")]
        public async Task<ActionResult> ChangeTicketStateAsync(ChangeTicketStateViewModel model, CancellationToken cancellationToken)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/transit-to-state");

            try
            {
                // The posted model is reloaded first and then filled from the cache. The cache is
                // cleared only after a successful commit, so a view shown again after a validation
                // failure still has the cached data on the next submit.
                await ticketStatusChangeService.ReloadPostedModelAsync(model, cancellationToken);
                ticketStatusChangeService.GetDataFromCache(model);

                // The form definition is fetched again on the server, not taken from the posted
                // data.
                model.FormDefinition = await ticketStatusChangeService.GetFormDataAsync(model.StateId, model.TicketId, PersonPrincipal.CurrentPerson.LocaleId(), cancellationToken, showCommentForApproval: model.ShowCommentForApproval, showCommentForRequester: model.ShowCommentForRequester);
                model.CheckRequiredColumns(ModelState);
                // A FormatException while reading custom fields is ignored. Any ModelState entries
                // added before the throw still count in the IsValid check below.
                try
                {
                    model.CustomCols = model.FormDefinition.FormCustomColumns;
                    // StatusId is set before FetchValues so the values are read for the target
                    // state.
                    model.CustomCols.StatusId = model.StateId;
                    model.CustomCols.FetchValues(ControllerContext.HttpContext, "custom", ModelState);
                }
                catch (FormatException) { }

                if (!ModelState.IsValid) return View("~/Views/Ticket/ChangeTicketState.cshtml", model);

                // The commit uses the rebuilt form definition; the cache for this ticket is
                // cleared only after the commit returns.
                ticketStatusChangeService.ChangeTicketState(model, model.FormDefinition);
                ticketStatusChangeService.ClearCacheData(model.TicketId);

                // The drawer check comes before the AJAX check, so a drawer request that is also
                // AJAX gets EmptyResultView.
                if (IsDrawerRequest) return EmptyResultView();
                return IsAjaxRequest ? new EmptyResult() : RedirectToAction("Index", "Ticket", new { id = model.TicketId });
            }
            catch (Exception e) when (e is Models.Exceptions.RequiredFieldsException || e is API.SD.Exceptions.RequiredFieldsException)
            {
                // Two RequiredFieldsException types from different namespaces are handled here.
                // For the Models type the message is MessageNoLink; the API type is overridden
                // just below with its own Message and Fields.
                var message = (e as Models.Exceptions.RequiredFieldsException)?.MessageNoLink ?? e.Message;
                var fields = (e as Models.Exceptions.RequiredFieldsException)?.Fields ?? (e as API.SD.Exceptions.RequiredFieldsException).Fields;

                if (e is API.SD.Exceptions.RequiredFieldsException api)
                {
                    message = api.Message;
                    fields = api.Fields;
                }

                // Drawer, detail and non-AJAX requests get the full view with errors on each
                // field; a plain AJAX call gets an AjaxJsonResult(true, message) instead.
                if (IsDrawerRequest || model.IsDetail || !IsAjaxRequest)
                {
                    foreach (var field in fields)
                    {
                        // Each field gets two keys so the error shows whether the view binds the
                        // column or its Value. Example: sColumn "Priority" gives "custom.Priority"
                        // and "custom.Priority.Value".
                        ModelState.AddModelError("custom." + field.sColumn, Localization.FillInThisField);
                        ModelState.AddModelError("custom." + field.sColumn + ".Value", Localization.FillInThisField);
                    }
                    return View("~/Views/Ticket/ChangeTicketState.cshtml", model);
                }
                else
                {
                    return Json(new AjaxJsonResult(true, message));
                }
            }
            catch (ValidationException e)
            {
                // This branches the same way as required fields, but puts a single model-level
                // error in place of per-field errors.
                if (IsDrawerRequest || model.IsDetail || !IsAjaxRequest)
                {
                    ModelState.AddModelError(string.Empty, e.Message);
                    return View("~/Views/Ticket/ChangeTicketState.cshtml", model);
                }
                else
                {
                    return Json(new AjaxJsonResult(true, e.Message));
                }
            }
            catch (ApprovalInProgressException e)
            {
                // An approval in progress always renders the view again, whatever the request
                // type.
                ModelState.AddModelError(string.Empty, e.Message);
                return View("~/Views/Ticket/ChangeTicketState.cshtml", model);
            }
        }

        /// <summary>
        /// The work here is synchronous and is wrapped in Task.FromResult to fit the async
        /// signature.
        /// </summary>
        [HttpGet("[action]")]
        public Task<PartialViewResult> ShowTicketStateChangeNotificationPreviewAsync(int ticketId, int stateId)
        {
            // The requester-comment label is lowercased and escaped as &lt;…&gt;, so the preview
            // shows a literal <label> placeholder where the comment will go.
            var notice = new API.Common.Model.HtmlTextModel($"<span class=\"MimerexApprovalCommentForApproverPreview\">&lt;{Localization.CommentForRequester.ToLower()}&gt;</span>", null);
            string stateChangeNotification = ticketService.GetChangeStateTemplate(ticketId, stateId, PersonPrincipal.CurrentPerson.LocaleId(), true, notice);
            // Inline-image tokens become document URLs: the replacement keeps $1, so "[$cid:42$]"
            // turns into Document/Get/42 with the digits captured by the pattern.
            stateChangeNotification = Regex.Replace(stateChangeNotification, @"\[\$cid:([0-9]+)\$\]", UrlHelper.Content("Document/Get/$1"));
            return Task.FromResult(PartialView("~/Views/Ticket/_StateChangeNotificationPreview.cshtml", stateChangeNotification));
        }

        /// <summary>
        /// The id can come from the path (Resolve/5) or the query string (Resolve?id=5).
        /// </summary>
        [HttpGet("[action]")]
        [HttpGet("[action]/{id}")]
        public async Task<ActionResult> ResolveAsync(int id, CancellationToken cancellationToken)
        {
            var model = await ticketStatusChangeService.BuildResolveModelAsync(id, cancellationToken);
            // A missing ticket gives 404; a person who may not resolve it gets 403 with the id in
            // the message.
            if (model.Ticket == null) throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
            if (!model.Ticket.CanResolve(PersonPrincipal.CurrentPersonId)) throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));

            var vm = model.ToViewModel();
            // When child requests are still open, HasClosedAllChildRequests is set to false, an
            // error is added and navigation offers only OK without attachments. The POST action
            // checks this flag and resolves nothing.
            if (!ticketService.HasClosedAllChildRequests(id))
            {
                vm.HasClosedAllChildRequests = false;
                ModelState.AddModelError(string.Empty, Localization.RequestHasUnclosedChildRequests);
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            }
            else
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            }

            // The resolve state is the ticket's next state with the Resolution behaviour; the POST
            // action works it out the same way.
            int resolveStateId = model.Ticket.NextState(API.Common.Model.Database.TicketStateBehavior.BehaviorId.Resolution);
            // For resolving, the requester comment is always shown.
            vm.FormDefinition = await ticketStatusChangeService.GetFormDataAsync(resolveStateId, id, PersonPrincipal.CurrentPerson.LocaleId(), cancellationToken, showCommentForApproval: model.ShowCommentForApproval, showCommentForRequester: true);

            var sectionCustomJs = await formEditorService.GetJavascriptAsync(null, resolveStateId, cancellationToken);
            vm.CustomJavascript = sectionCustomJs?.Javascript;
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/resolve");
            return View("~/Views/Ticket/Resolve.cshtml", vm);
        }

        [HttpPost("[action]")]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> ResolveAsync(TicketResolveViewModel model, CancellationToken cancellationToken)
        {
            // The posted flag decides this; when it is false, nothing is validated or committed
            // and the user goes back to the ticket.
            if (!model.HasClosedAllChildRequests)
            {
                if (IsDrawerRequest) return EmptyResultView();
                return RedirectToAction("Index", "Ticket", new { id = model.TicketId });
            }

            // LoadStuff runs before anything below reads model.Ticket or the attachment upload ID.
            model.LoadStuff();
            model.AttachmentsForRequester ??= new AttachmentsModel { UniqueUploadId = model.UniqueUploadIdForRequester };

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/resolve");

            // Cost is checked only when present and visible; its error is keyed by the field it
            // names.
            if (model.Cost is { Visible: true })
            {
                try { model.Cost.TryValidate(); }
                catch (ValidationException e) { ModelState.AddModelError(e.Field, e.Message); }
            }

            // The back-resolve date is checked only when back-resolve is used.
            if (model.BackResolveUsed && !model.BackResolveDate.Validate())
            {
                ModelState.AddModelError(nameof(model.BackResolveDate), Localization.InvalidValue);
            }

            try
            {
                // Permission is checked again on submit, because the GET check does not carry over
                // to the POST.
                if (!model.Ticket.CanResolve(PersonPrincipal.CurrentPersonId)) throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketId));

                model.CheckRequiredColumns(ModelState);

                int resolveStateId = model.Ticket.NextState(API.Common.Model.Database.TicketStateBehavior.BehaviorId.Resolution);
                model.FormDefinition = await ticketStatusChangeService.GetFormDataAsync(resolveStateId, model.TicketId, PersonPrincipal.CurrentPerson.LocaleId(), cancellationToken, showCommentForRequester: true);
                model.CustomCols = model.FormDefinition.FormCustomColumns;
                // ResolveState and StatusId are set before FetchValues so the custom columns are
                // read for the resolve state.
                model.CustomCols.ResolveState = true;
                model.CustomCols.StatusId = resolveStateId;

                try { model.CustomCols.FetchValues(ControllerContext.HttpContext, "custom", ModelState); }
                catch (FormatException) { }

                if (!ModelState.IsValid) return View("~/Views/Ticket/Resolve.cshtml", model);

                // Errors thrown by the commit itself render the view again with a model-level
                // message.
                try { ticketStatusChangeService.ResolveTicket(model, model.FormDefinition); }
                catch (API.SD.Exceptions.BackResolveException e) { ModelState.AddModelError("", e.Message); return View("~/Views/Ticket/Resolve.cshtml", model); }
                catch (ValidationException e) { ModelState.AddModelError(string.Empty, e.Message); return View("~/Views/Ticket/Resolve.cshtml", model); }

                // ResolvedActId is read after ResolveTicket, so these headers and the mention
                // notice must stay after the commit.
                PerformanceHelper.AddPerformanceHeaders(Response, AppOperation.OperationType.TicketResolve, new List<AppOperationData>
                {
                    new ("TicketId", model.Ticket.iHdTicketId),
                    new ("ActId", model.ResolvedActId)
                }, this);

                // People mentioned in the requester notice are notified against the act created by
                // the resolve.
                var mentionedPersonIds = MentionHelper.ExtractMentionedPersonIds(model.RequesterNotice);
                notificationService.NotifyOnMention(model.Ticket.iHdTicketId, model.ResolvedActId, mentionedPersonIds, PersonPrincipal.CurrentPerson.sPerson, API.SD.Model.MentionContext.StateChangeComment);

                if (IsDrawerRequest) return EmptyResultView();
                return RedirectToAction("Index", "Ticket", new { id = model.TicketId });
            }
            catch (Models.Exceptions.RequiredFieldsException e)
            {
                // Deadline and edit URLs for the ticket are set on the exception before its
                // message is recorded under e.Field.
                e.EditDeadline = UrlHelper.DefaultAction("Deadline", "Ticket", new { id = model.TicketId });
                e.EditUrl = UrlHelper.DefaultAction("Edit", "Ticket", new { id = model.TicketId });
                ModelState.AddModelError(e.Field, e.Message);
                return View("~/Views/Ticket/Resolve.cshtml", model);
            }
            catch (ValidationInExecuteException e)
            {
                ModelState.AddModelError(string.Empty, e.Message);
                return View("~/Views/Ticket/Resolve.cshtml", model);
            }
            catch (ValidationException e)
            {
                ModelState.AddModelError(e.Field, e.Message);
                return View("~/Views/Ticket/Resolve.cshtml", model);
            }
            catch (FormatException) { return View("~/Views/Ticket/Resolve.cshtml", model); }
        }
    }
}
