/*
 * Serves a ticket's detail page, its communication log and the command bars shown around it. The
 * GET Index sends guest links to GuestIndex. For a signed-in person it loads the detail model,
 * redirects to the merged ticket when loading throws InvalidOperationException, checks read rights
 * and may redirect to a section's custom workflow page. The POST Index renders the log partial,
 * either the first load or a later page. The POST command actions build command partials from an
 * enum name or a protected serialized wrapper, while the GET GetDetailCommands picks the command
 * set from the ticket's active tab.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.SemanticKernel.ChatCompletion;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web;

namespace Mimerex.WebApp.Controllers.SD
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public partial class TicketController : Mimerex.WebApp.Infrastructure.Controller
    {
        /// <summary>
        /// These services are resolved from DIContainerAccessor as field initializers when each
        /// controller instance is created; only objectService arrives through the constructor.
        /// </summary>
        private readonly ITicketService ticketService = DIContainerAccessor.Get<ITicketService>();
        private readonly ITicketTemplateService ticketTemplateService = DIContainerAccessor.Get<ITicketTemplateService>();
        private readonly IObjectService objectService;

        public TicketController(IObjectService objectService) : base("tickets", AppIds.SD)
        {
            this.objectService = objectService;
        }

        // GET: Ticket
        // A guest requester's link (the requester's mails, the feedback page: Ticket/Index/?Guid=<the ticket's
        // FeedbackLinkId>) is open to a visitor who isn't signed in; any other request signs in first.
        [AllowAnonymous]
        public async Task<ActionResult> Index(int? id, string tab, int useCustomWorkflow = 1, DetailTabMode tabMode = DetailTabMode.Communication, Guid? guid = null)
        {
            // The test is on the query key alone, so a Guid key whose value doesn't bind as a Guid
            // leaves guid null and throws 404 here instead of falling through to the normal detail
            // page.
            if (Request.Query.ContainsKey(nameof(Guid)))
            {
                return await GuestIndex(guid ?? throw new CustomHttpException(HttpStatusCode.NotFound));
            }
            // A current person id of 0 is treated as nobody signed in; Challenge hands the request
            // to the authentication scheme before any ticket data is read.
            if (PersonPrincipal.CurrentPersonId == 0)
            {
                return Challenge();
            }

            TicketDetailModel model = null;
            try
            {
                model = await DIContainerAccessor.Get<ITicketDetailService>().GetTicketDetailModelAsync(id, tab, tabMode, HttpContext.RequestAborted);
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from loading is handled as a ticket gone under this
                // id; the API reports the ticket it was merged into. For example, 120 merged into
                // 95 redirects to Index/95, while a result of 0 throws 404.
                int newTicketId = await DIContainerAccessor.Get<global::Mimerex.API.SD.Service.Interfaces.ITicketService>().GetMergedTicketIdAsync(id.Value, HttpContext.RequestAborted);
                if (newTicketId != 0)
                {
                    return RedirectToAction("Index", "Ticket", new { id = newTicketId });
                }
                throw new CustomHttpException(HttpStatusCode.NotFound, String.Format(Localization.TicketDoesntExistsText, id));
            }

            // Rights are checked only when an id is given, and only after the detail model has
            // loaded.
            if (id != null && !Mimerex.API.Common.PersonRights.CanReadTicket(PersonPrincipal.CurrentPersonId, id.Value))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.AccessDeniedText, id.Value));
            }

            // help
            ViewBag.HelpUrl = Mimerex.WebApp.Infrastructure.Help.GetUrl("ui/requests/request");

            // RESET ACTIVE TAB
            if (String.IsNullOrEmpty(tab))
            {
                // ViewBag is dynamic; when nothing earlier in the request set a tab, the page
                // falls back to "communication".
                tab = String.IsNullOrEmpty(ViewBag.Tab) ? "communication" : ViewBag.Tab;
            }
            ViewBag.Tab = tab;

            if (id != null)
            {
                TicketDetailsModel ticket = TicketDetailsModel.Get(id.Value);
                // A section's custom workflow URL replaces the standard page, unless
                // useCustomWorkflow is anything but 1, which shows the standard page.
                if (useCustomWorkflow == 1 && !string.IsNullOrEmpty(ticket.Section.sHdSectionHdTicketCustomWorkflowUrl))
                {
                    string url = "";
                    if (this.HttpContext.GetParam("DisplayMode") != null)
                    {
                        // When a DisplayMode parameter is present, the infrastructure helper
                        // resolves the URL with DisplayMode attached as a route value, so the
                        // custom page keeps the same display mode.
                        url = Mimerex.WebApp.Infrastructure.UrlHelper.Content(ticket.Section.sHdSectionHdTicketCustomWorkflowUrl, new { DisplayMode = this.HttpContext.GetParam("DisplayMode") });
                    }
                    else
                    {
                        url = this.Url.Content(ticket.Section.sHdSectionHdTicketCustomWorkflowUrl);
                    }

                    // The section URL is treated as a format string with the ticket id as {0}; for
                    // example, "/custom/edit/{0}" with id 42 becomes "/custom/edit/42".
                    return new RedirectResult(string.Format(url, id));
                }
            }

            // Ajax callers get only the _Detail partial to insert into an existing page, while
            // others get the full Index page around the same model.
            if (IsAjaxRequest)
            {
                return PartialView("~/Views/Shared/Detail/_Detail.cshtml", model);
            }
            else
            {
                return View("~/Views/Shared/Detail/Index.cshtml", model);
            }
        }

        /// <summary>
        /// The ticket behind a guest requester's link: 404 when the link, the service's guest setting or the guest
        /// requester doesn't match; a person who may read the ticket goes to its page; anyone else sees its header
        /// and communication log as the guest, with the guest's commands (Feedback).
        /// </summary>
        private async Task<ActionResult> GuestIndex(Guid guid)
        {
            // One service call settles every outcome from the guid and the current person id,
            // which is 0 for a visitor who isn't signed in.
            var access = await ticketService.GetGuestTicketAccessAsync(guid, PersonPrincipal.CurrentPersonId, HttpContext.RequestAborted);
            if (access.NotFound)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }
            // A person whose access result carries a ticket id goes to that ticket's normal page
            // rather than the guest view.
            if (access.RedirectToTicketId.HasValue)
            {
                return RedirectToAction("Index", "Ticket", new { id = access.RedirectToTicketId.Value });
            }

            var ticket = access.TicketDetails;
            // The guest view always opens on the communication tab, whatever tab the link names.
            ticket.TabMode = DetailTabMode.Communication;
            ViewBag.IsGuestMode = true;
            // The navigation uses the guest detail command set, built from this ticket.
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.GuestTicketDetail, ticket);
            // The log is built with no query filter and with access.GuestPerson as the person it
            // is built for.
            return View("~/Views/SD/Ticket/GuestDetail.cshtml", new GuestTicketDetailViewModel
            {
                Ticket = ticket,
                LogModel = await DIContainerAccessor.Get<ITicketLogService>().GetTicketLogModelAsync(ticket, null, access.GuestPerson, HttpContext.RequestAborted),
                Header = new TicketDetailHeaderModel(ticket) { IsGuestMode = true }
            });
        }

        /// <summary>
        /// Loads the communication log for a detail page that is already open; the read check comes
        /// before the ticket is loaded.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> Index(int id, bool modal = false, DetailTabMode tabMode = DetailTabMode.Communication, string query = null, int nextPageStart = 0, bool showAll = false)
        {
            //verify acces rigts
            if (!Mimerex.API.Common.PersonRights.CanReadTicket(PersonPrincipal.CurrentPersonId, id))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.AccessDeniedText, id));
            }

            // help
            ViewBag.HelpUrl = Mimerex.WebApp.Infrastructure.Help.GetUrl("ui/requests/request");

            TicketDetailsModel ticket = TicketDetailsModel.Get(id);
            if (ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound, String.Format(Localization.TicketDoesntExistsText, id));
            }

            // The requested tab mode is set on the ticket before the log service reads it.
            ticket.TabMode = tabMode;
            ViewBag.Tab = "logCommunication";
            // Records whether the current person's only role on this ticket is the any-requester
            // role, which the log view can read.
            ViewBag.OnlyAnyRequesterRole = PersonPrincipal.CurrentPerson.IsOnlyTicketAnyRequesterRole(ticket.iHdTicketId);

            // The communication tab's Expand all (showAll) and Unread messages (ShowAllUnread, LastUnreadActPos)
            // ask for the log from its next page on.
            TicketLogModel logModel = nextPageStart > 0
                ? await DIContainerAccessor.Get<ITicketLogService>().GetTicketLogPageAsync(ticket, nextPageStart, showAll, UnreadPaginationParams.LoadFromContext(HttpContext), HttpContext.RequestAborted)
                : await DIContainerAccessor.Get<ITicketLogService>().GetTicketLogModelAsync(ticket, query, cancellationToken: HttpContext.RequestAborted); // createing history log list
            // Both branches render the same partial; query filters only the first load, while
            // showAll and the unread values reach only the paged load.
            return PartialView("_TicketLogList", logModel);  // return load history partial view
        }

        /// <summary>
        /// The command actions replace the controller's SD-module rule with an AccessAuthorize that
        /// requires no module.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.None)]
        [HttpPost]
        public ActionResult GetCommands(string type, string param1 = "", string param2 = "", string param3 = "")
        {
            // An empty type still passes the three parameters, to the Empty command page.
            if (String.IsNullOrEmpty(type))
            {
                return PartialView("~/Views/Shared/Commands/_Commands.cshtml", CommandsWrapper.SetCommands(CommandsForPage.Empty, param1, param2, param3));
            }

            // type must match a CommandsForPage member name exactly, since Enum.Parse here is
            // case-sensitive; an unknown name throws ArgumentException.
            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", CommandsWrapper.SetCommands(
                                                (CommandsForPage)Enum.Parse(typeof(CommandsForPage), type), param1, param2, param3));
        }

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.None)]
        [HttpPost]
        public ActionResult GetDetailCommands(string commands = "", Dictionary<string, string> additionalParameters = null)
        {
            // An empty string renders a blank wrapper without unprotecting anything.
            if (String.IsNullOrEmpty(commands))
            {
                return PartialView("~/Views/Shared/Commands/_DetailCommands.cshtml", new CommandsWrapper());
            }

            // commands is a string protected with SecureHelper; TypeNameHandling.Objects restores
            // each command object as the concrete type named in the JSON.
            var model = JsonConvert.DeserializeObject<CommandsWrapper>(SecureHelper.UnprotectString(commands),
                      new JsonSerializerSettings
                      {
                          TypeNameHandling = TypeNameHandling.Objects
                      });
            // The posted parameters replace any that the deserialized wrapper held.
            model.AdditionalParameters = additionalParameters;

            return PartialView("~/Views/Shared/Commands/_DetailCommands.cshtml", model);
        }

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.None)]
        [HttpPost]
        public ActionResult GetCommand(string type, string param1 = "", string param2 = "")
        {
            // An empty type renders an empty button group through _Commands, while a named group
            // renders through _NormalGroup.
            if (String.IsNullOrEmpty(type))
            {
                return PartialView("~/Views/Shared/Commands/_Commands.cshtml", CommandsWrapper.EmptyButtonGroup());
            }

            // As above, type must name a CommandGroupPredefined member exactly, or Enum.Parse
            // throws.
            return PartialView("~/Views/Shared/Commands/_NormalGroup.cshtml", CommandsWrapper.SetCommand(
                                        (CommandGroupPredefined)Enum.Parse(typeof(CommandGroupPredefined), type), param1, param2));
        }

        /// <summary>
        /// The GET overload of GetDetailCommands rebuilds the command bar for a ticket's tab;
        /// unlike the POST overload it keeps the controller's SD module rule.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> GetDetailCommands(int ticketId, string tab, bool openInPopup)
        {
            var ticketModel = await ticketService.GetTicketDetailCachedAsync(ticketId, PersonPrincipal.CurrentPerson, HttpContext.RequestAborted);
            // A failed read check here returns a bare 403 status result rather than a
            // CustomHttpException.
            if (!await ticketService.CanPersonReadTicketCachedAsync(ticketId, PersonPrincipal.CurrentPersonId, HttpContext.RequestAborted))
            {
                return new StatusCodeResult((int)HttpStatusCode.Forbidden);
            }

            var ticketHeaderDetailModel = DIContainerAccessor.Get<ITicketHeaderDetailService>().GetHeaderDetailModel(ticketModel, tab);
            // The header service's active tab overrides the tab the caller passed.
            tab = ticketHeaderDetailModel.ActiveTab;

            if (String.IsNullOrEmpty(tab))
            {
                tab = String.IsNullOrEmpty(ViewBag.Tab) ? "communication" : ViewBag.Tab;
            }

            CommandsWrapper commands;
            // Relations, objects and approvals each get their own command set keyed by ticket id,
            // with openInPopup carried in a TicketIndexHelper. Any other tab, including
            // communication, gets the TicketIndex set built from the full ticket model.
            if (tab == "relations")
            {
                commands = CommandsWrapper.SetCommands(CommandsForPage.TicketIndexRelationsTab, ticketId, new TicketIndexHelper(openInPopup));
            }
            else if (tab == "objects")
            {
                commands = CommandsWrapper.SetCommands(CommandsForPage.TicketsIndexObjectsTab, ticketId, new TicketIndexHelper(openInPopup));
            }
            else if (tab == "approvals")
            {
                commands = CommandsWrapper.SetCommands(CommandsForPage.TicketsIndexApprovalsTab, ticketId, new TicketIndexHelper(openInPopup));
            }
            else
            {
                commands = CommandsWrapper.SetCommands(CommandsForPage.TicketIndex, ticketModel, openInPopup);
            }

            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", commands);
        }
    }
}
