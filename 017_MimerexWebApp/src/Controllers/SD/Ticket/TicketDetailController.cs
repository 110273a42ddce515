/*
 * Serves the service-desk ticket detail page. A GET index renders the full or partial detail view,
 * a guest path keyed by a ticket GUID serves callers who are not signed in, and a POST index
 * returns pages of the communication log. The other GET actions are fetched separately to fill the
 * page's commands bar, header, tab content, tab counts and first-unread position. Each of them
 * checks through the ticket service whether the current person may read the ticket before it
 * builds a response. Ticket data comes from cached lookups made with the caller's person object,
 * and the resolved tab is stored in ViewBag.Tab for the views. Anonymous callers get past the
 * index actions only through GUID-based guest access, which yields just the guest detail view or
 * the log list.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.Performance.Models.AppOperation;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket;
using Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.Common;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;
using Mimerex.WebApp.Models.Settings;
using Newtonsoft.Json;
using Mimerex.WebApp.Infrastructure.Attributes;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    /// <summary>
    /// Every action inherits the Ticket/[action] route and the SD module requirement. The index
    /// actions add their own app-rooted ~/Ticket routes, so both /Ticket/42 and /Ticket/Index/42
    /// reach them.
    /// </summary>
    [Route("Ticket/[action]")]
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class TicketDetailController : Infrastructure.Controller
    {


        /// <summary>
        /// Dependencies are assigned once in the constructor and only read afterwards. The
        /// web-layer ticketService supplies cached ticket details and read checks. The services
        /// prefixed with API.SD handle merged-ticket lookup, marking as read, section data and task
        /// lists.
        /// </summary>
        private readonly ITicketService ticketService;
        private readonly IPersonRightsService personRightsService;
        private readonly ITicketObjectService ticketObjectService;
        private readonly ICurrentPersonService currentPersonService;
        private readonly ITicketRelationService ticketRelationService;
        private readonly API.SD.Service.Interfaces.ITicketTaskService ticketTaskService;
        private readonly ITicketHeaderDetailService headerDetailService;

        private readonly ITicketContentDetailService ticketContentDetailService;
        private readonly API.SD.Service.Interfaces.ITicketService apiTicketService;
        private readonly ITicketDetailService ticketDetailService;
        private readonly API.SD.Service.Interfaces.ISectionService apiSectionService;
        private readonly ITicketLogService ticketLogService;
        /// <summary>
        /// The three tab-detail services are used only by GetTabCountsAsync, which asks each
        /// whether its tab is shown before querying that tab's count.
        /// </summary>
        private readonly ITicketObjectsTabDetailService objectsTabDetailService;
        private readonly ITicketApprovalsTabDetailService approvalsTabDetailService;
        private readonly ITicketRelationsTabDetailService relationsTabDetailService;
        private readonly ICommandsWrapperService commandsWrapperService;

        #region constructor

        /// <summary>
        /// Passes the fixed key "tickets" and AppIds.SD to the base controller and stores each
        /// dependency; nothing else happens here.
        /// </summary>
        public TicketDetailController(ITicketService ticketService,
                                      IPersonRightsService personRightsService,
                                      ITicketObjectService ticketObjectService,
                                      ICurrentPersonService currentPersonService,
                                      ITicketRelationService ticketRelationService,
                                      API.SD.Service.Interfaces.ITicketTaskService ticketTaskService,
                                      ITicketHeaderDetailService headerDetailService,
                                      ITicketContentDetailService ticketContentDetailService,
                                      API.SD.Service.Interfaces.ITicketService apiTicketService,
                                      ITicketDetailService ticketDetailService,
                                      API.SD.Service.Interfaces.ISectionService apiSectionService,
                                      ITicketLogService ticketLogService,
                                      ITicketObjectsTabDetailService objectsTabDetailService,
                                      ITicketApprovalsTabDetailService approvalsTabDetailService,
                                      ITicketRelationsTabDetailService relationsTabDetailService,
            ICommandsWrapperService commandsWrapperService
            ) : base(
            "tickets",
            AppIds.SD
            )
        {
            this.ticketService = ticketService;
            this.personRightsService = personRightsService;
            this.ticketObjectService = ticketObjectService;
            this.currentPersonService = currentPersonService;
            this.ticketRelationService = ticketRelationService;
            this.ticketTaskService = ticketTaskService;
            this.headerDetailService = headerDetailService;
            this.ticketContentDetailService = ticketContentDetailService;
            this.apiTicketService = apiTicketService;
            this.ticketDetailService = ticketDetailService;
            this.apiSectionService = apiSectionService;
            this.ticketLogService = ticketLogService;
            this.objectsTabDetailService = objectsTabDetailService;
            this.approvalsTabDetailService = approvalsTabDetailService;
            this.relationsTabDetailService = relationsTabDetailService;
            this.commandsWrapperService = commandsWrapperService;
        }

        #endregion constructor

        [HttpGet]
        [AllowAnonymous]
        [Route("~/Ticket/{id:int?}")]
        [Route("~/Ticket/Index/{id:int?}")]
        public async Task<ActionResult> IndexAsync(int? id, Guid? guid, string tab, int useCustomWorkflow = 1, DetailTabMode tabMode = DetailTabMode.None, CancellationToken cancellationToken = default)
        {
            // The code below treats a person id of 0 as an anonymous caller.
            var currentPersonId = currentPersonService.GetCurrentPersonId();



            // The presence of a Guid query key, not its value, selects the guest path. A key whose
            // value does not bind as a Guid leaves guid null and ends in 404, rather than falling
            // through to the signed-in view.
            if (Request.Query.ContainsKey(nameof(Guid)))
            {
                if (!guid.HasValue)
                    throw new CustomHttpException(HttpStatusCode.NotFound);

                return await GuestIndexAsync(guid.Value, cancellationToken);
            }

            // AllowAnonymous lets the guest branch above run. Past it, an anonymous caller
            // receives the authentication challenge instead of the detail.
            if (currentPersonId == 0)
                return Challenge();

            TicketDetailModel model = null;
            try
            {
                // The catch below treats an InvalidOperationException from this load as meaning
                // that no ticket exists under this id.
                model = await ticketDetailService.GetTicketDetailModelAsync(id, tab, tabMode, cancellationToken);

            }
            catch (InvalidOperationException)
            {
                // A ticket merged into another still resolves. A nonzero merged id redirects to
                // the Index action for the surviving ticket; for example, 17 merged into 25
                // redirects with id 25. A result of 0 means no merge and ends in 404, with the id
                // in the localized message.
                var mergedTicketId = await apiTicketService.GetMergedTicketIdAsync(id.Value, cancellationToken);
                if (mergedTicketId != 0)
                    return RedirectToAction("Index", "TicketDetail", new { id = mergedTicketId });

                throw new CustomHttpException(HttpStatusCode.NotFound, string.Format(Localization.TicketDoesntExistsText, id));
            }
            

            // The read check runs only when an id is given. Because it follows the load, missing
            // and merged tickets produce a 404 or a redirect before any 403 is raised.
            if (id.HasValue && ! await ticketService.CanPersonReadTicketCachedAsync(id.Value, currentPersonId, cancellationToken))
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedText, id.Value));


            base.ViewBag.HelpUrl = Help.GetUrl("ui/requests/request");
            // GetActualTabOrDefault receives the requested tab plus the current ViewBag.Tab as its
            // fallback. Its result becomes the tab the views read.
            base.ViewBag.Tab = ticketDetailService.GetActualTabOrDefault(tab, ViewBag.Tab);

            if (id != null)
            {
                // When the ticket's section has a non-empty sHdSectionHdTicketCustomWorkflowUrl
                // and useCustomWorkflow is left at 1, the caller is redirected there instead of
                // seeing the standard detail. Any other useCustomWorkflow value skips the
                // redirect.
                var ticketCustomWorkflowUrl = (await apiSectionService.GetByTicketIdAsync(id.Value, cancellationToken)).sHdSectionHdTicketCustomWorkflowUrl;
                if (useCustomWorkflow == 1 && !string.IsNullOrEmpty(ticketCustomWorkflowUrl))
                {
                    var url = Url.Content(ticketCustomWorkflowUrl);
                    // A DisplayMode request parameter, when present, is carried onto the workflow
                    // URL so the target page receives the same display mode.
                    if (HttpContext.GetParam(nameof(DisplayMode)) != null)
                        url = Mimerex.WebApp.Infrastructure.UrlHelper.Content(ticketCustomWorkflowUrl, new { DisplayMode = HttpContext.GetParam(nameof(DisplayMode)) });
                    // The URL is used as a format string whose {0} receives the ticket id. For
                    // example, a stored "~/Workflow/{0}" for ticket 42 yields a path ending in
                    // /Workflow/42.
                    return new RedirectResult(string.Format(url, id));
                }
            }

            // Ajax calls receive only the detail fragment for in-page loading. Other requests get
            // the full page around the same model.
            if (IsAjaxRequest)
                return PartialView("~/Views/Shared/Detail/_Detail.cshtml", model);

            return View("~/Views/Shared/Detail/Index.cshtml", model);
        }



        /// <summary>
        /// Serves a ticket to the holder of its guest GUID. The access lookup decides whether the
        /// ticket exists, whether to redirect to a regular ticket detail instead, and which guest
        /// person the log is rendered for.
        /// </summary>
        private async Task<ActionResult> GuestIndexAsync(Guid guid, CancellationToken cancellationToken)
        {

            var currentPersonId = currentPersonService.GetCurrentPersonId();

            var access = await ticketService.GetGuestTicketAccessAsync(guid, currentPersonId, cancellationToken);

            if (access.NotFound)
                throw new CustomHttpException(HttpStatusCode.NotFound);

            if (access.RedirectToTicketId.HasValue)
                return RedirectToAction("Index", "TicketDetail", new { id = access.RedirectToTicketId.Value });

            var ticket = access.TicketDetails;
            var guestPerson = access.GuestPerson;

            // The guest view is fixed to the communication tab whatever the request asks for, and
            // its log is built with no search query.
            ticket.TabMode = DetailTabMode.Communication;

            var log = await ticketLogService.GetTicketLogModelAsync(ticket, null, guestPerson, cancellationToken);

            // These ViewBag values are read by the guest views. The navigation uses the command
            // set defined for the guest ticket page.
            ViewBag.ShowCommandsBar = true;
            ViewBag.IsGuestMode = true;
            ViewBag.GuestTicketGuid = guid;
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.GuestTicketDetail, ticket);

            var model = new GuestTicketDetailViewModel
            {
                Ticket = ticket,
                LogModel = log,
                Header = new TicketDetailHeaderModel(ticket)
                {
                    IsGuestMode = true
                }
            };

            return View("~/Views/SD/Ticket/GuestDetail.cshtml", model);
        }

        /// <summary>
        /// Shares the GET index routes but answers POST. It returns one page of the communication
        /// log as a partial, with query passed to the log service, either for a reader of the
        /// ticket or for a guest holding its GUID.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        [Route("~/Ticket/{id:int?}")]
        [Route("~/Ticket/Index/{id:int?}")]
        public async Task<ActionResult> IndexAsync(int id, Guid? guid, DetailTabMode tabMode = DetailTabMode.None, string query = null, CancellationToken cancellationToken = default)
        {
            var currentPersonId = currentPersonService.GetCurrentPersonId();


            // tabMode is replaced by what GetDefaultTabNameAsync returns for it and the Outlook
            // add-in flag. A missing ViewBag.OutlookAddin counts as false.
            tabMode = await ticketDetailService.GetDefaultTabNameAsync(tabMode, (bool?)ViewBag.OutlookAddin ?? false, cancellationToken);
            base.ViewBag.HelpUrl = Help.GetUrl("ui/requests/request");

            // The read check is skipped for an anonymous caller, so person id 0 never reaches the
            // cached permission lookup.
            var isPersonReaderCached = currentPersonId != 0 && await ticketService.CanPersonReadTicketCachedAsync(id, currentPersonId, cancellationToken);

            if (currentPersonId == 0 || !isPersonReaderCached) //User call ajax request but who is not ticket solver/requester/approver/follower yet (external user)
            {
                if (!guid.HasValue)
                    throw new CustomHttpException(HttpStatusCode.NotFound);

                var access = await ticketService.GetGuestTicketAccessAsync(guid.Value, currentPersonId, cancellationToken);
                // A guest's GUID must resolve to an access record for exactly this ticket id.
                // Without the id comparison, a valid GUID for one ticket could be paired with any
                // other id. Each mismatch ends in 404 rather than 403.
                if (access.NotFound || access.TicketDetails == null || access.TicketDetails.iHdTicketId != id)
                    throw new CustomHttpException(HttpStatusCode.NotFound);

                ticketService.GetGuestPersonIdIfAuthorized(id, guid);

                var guestPerson = tPerson.GetGuest();
                // Guest ticket details are loaded with the generic guest person, and a null result
                // is again treated as not found.
                var ticket = await ticketService.GetTicketDetailCachedAsync(id, guestPerson, cancellationToken);

                if (ticket == null)
                    throw new CustomHttpException(HttpStatusCode.NotFound);

                ticket.TabMode = tabMode;

                // The guest response forces the log tab and clears the requester-only flag, then
                // renders the same log list partial that signed-in readers get.
                ViewBag.Tab = "logCommunication";
                ViewBag.OnlyAnyRequesterRole = false;
                ViewBag.IsGuestMode = true;

                var logModel = await ticketLogService.GetTicketLogModelAsync(ticket, query, guestPerson, cancellationToken);
                return PartialView("~/Views/Ticket/_TicketLogList.cshtml", logModel);
            }


            // From here the caller is a signed-in reader, and the ticket is loaded with their own
            // person object rather than the guest.
            var person = currentPersonService.GetCurrentPerson();
            var model = await ticketService.GetTicketDetailCachedAsync(id, person, cancellationToken);
            if (model == null)
                throw new CustomHttpException(HttpStatusCode.NotFound, string.Format(Localization.TicketDoesntExistsText, id));

            model.TabMode = tabMode;

            ViewBag.Tab = "logCommunication";
            ViewBag.OnlyAnyRequesterRole = person.IsOnlyTicketAnyRequesterRole(model.iHdTicketId);

            var tabModel = await ticketLogService.GetTicketLogModelAsync(model, query, person, cancellationToken);
            // Diary mode sets the solver history on the ticket model and renders a separate
            // next-page partial. Every other mode uses the log list partial.
            if (tabMode == DetailTabMode.CommunicationDiary)
            {
                model.SolverHistory = await ticketService.GetSolverHistoryAsync(model.iHdTicketId, cancellationToken);
                return PartialView("~/Views/SD/Ticket/Detail/_DiaryNextPage.cshtml", tabModel);
            }

            return PartialView("~/Views/Ticket/_TicketLogList.cshtml", tabModel);
        }

        /// <summary>
        /// Method is responsible for loading commands in new ticket detail page.
        /// </summary>
        /// <param name="ticketId">Id of ticket to which we want to list actions</param>
        /// <param name="tab">Active tab in detail</param>
        [HttpGet]
        public async Task<ActionResult> GetDetailCommandsAsync(int ticketId, string tab, bool openInPopup, CancellationToken cancellationToken)
        {
            var person = currentPersonService.GetCurrentPerson();
            var ticketModel = await ticketService.GetTicketDetailCachedAsync(ticketId, person, cancellationToken);

            var isPersonReaderCached = await ticketService.CanPersonReadTicketCachedAsync(ticketId, person.iPersonId, cancellationToken);
            // A failed read check returns a bare 403 status instead of throwing, so the caller
            // receives no error page body.
            if (!isPersonReaderCached)
                return new StatusCodeResult(403);

            // The header model is built here only for the active tab it settles on. fromDetail is
            // false for this call, while the header action below uses the default.
            var model = headerDetailService.GetHeaderDetailModel(ticketModel, tab, fromDetail: false);

            tab = ticketDetailService.GetActualTabOrDefault(model.ActiveTab, ViewBag.Tab);
            // The commands wrapper is built for the normalized tab, the ticket, and whether the
            // page is shown in a popup.
            var commandWrapper = ticketDetailService.GetCommandsWrapper(tab, ticketId, ticketModel, openInPopup);


            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", commandWrapper);
        }

        /// <summary>
        /// Method is responsible for loading header in new ticket detail page.
        /// </summary>
        /// <param name="ticketId">Id of ticket to which we want to list actions</param>
        /// <param name="tab">Active tab in detail</param>
        [HttpGet]
        public async Task<ActionResult> GetDetailHeaderAsync(int ticketId, string tab, DetailTabMode tabMode = DetailTabMode.None, CancellationToken cancellationToken = default)
        {
            tabMode = await ticketDetailService.GetDefaultTabNameAsync(tabMode, (bool?)ViewBag.OutlookAddin ?? false, cancellationToken);
            var isPersonReaderCached = await ticketService.CanPersonReadTicketCachedAsync(ticketId, currentPersonService.GetCurrentPersonId(), cancellationToken);
            // Unlike the content action, a denied read here returns a plain 403 whatever the
            // request type.
            if (!isPersonReaderCached)
                return StatusCode(403);

            var model = await ticketService.GetTicketDetailCachedAsync(ticketId, currentPersonService.GetCurrentPerson(), cancellationToken);
            // TabMode and ViewBag.Tab are set before the header model is built, so the header
            // model and its view receive the resolved values.
            model.TabMode = tabMode;

            tab = ticketDetailService.GetActualTabOrDefault(tab, ViewBag.Tab);
            ViewBag.Tab = tab;

            var detailModel = headerDetailService.GetHeaderDetailModel(model, tab);

            // The task panel is added only for insider-preview users who also hold one of the
            // SectionSolverTeamRoles on this ticket. Everyone else gets the header without Tasks.
            if (PersonPrincipal.Current.InsiderPreview)
            {
                if (personRightsService.HaveTicketRole(currentPersonService.GetCurrentPersonId(), ticketId, null, personRightsService.SectionSolverTeamRoles(), false))
                {
                    var tasks = await ticketTaskService.GetAllForTicketAsync(ticketId, cancellationToken);
                    var childTickets = await ticketService.GetChildTicketsAsync(ticketId, cancellationToken);

                    // A missing DisplayOrder becomes 0. A task counts as completed once it has a
                    // CompletedDate, and a child ticket once it has a ResolvedDate. The solver
                    // portrait shows a picture only when a portrait hash exists, and the tile
                    // color is converted to a hex string for the section tile.
                    detailModel.Header.Tasks = new TicketTasksViewModel()
                    {
                        TicketId = ticketId,
                        Tasks = tasks.Select(t => new TicketTaskViewModel
                        {
                            Id = t.id,
                            DisplayOrder = t.DisplayOrder.GetValueOrDefault(),
                            Title = t.Title,
                            DueDate = t.DueDate,
                            IsCompleted = t.CompletedDate.HasValue
                        }).ToList(),
                        ChildTickets = childTickets.Select(t => new TicketTaskTicketViewModel()
                        {
                            Id = t.TicketId,
                            Title = t.TicketName,
                            IsCompleted = t.ResolvedDate.HasValue,
                            SectionName = t.SectionName,
                            DueDate = t.DueDate,
                            SolverGroupPortrait = new PortraitModel(t.SolverGroupName, true, t.SolverGroupId, PortraitModel.PortraitSizeEnum.Size20),
                            SolverPortrait = new PortraitModel(t.SolverName, !string.IsNullOrEmpty(t.SolverPortraitHash), t.SolverId,
                                PortraitModel.PortraitSizeEnum.Size20, decoratePersonsOfLoaNetwork: true),
                            SectionTile = new SectionTileViewModel(t.SectionIconId, API.Utils.StringExtensions.GetTileColorHexaString(t.TileColor), t.TileType),
                            TicketId = t.TicketId
                        }).ToList()
                    };
                }

            }

            return PartialView("~/Views/Shared/Detail/_DetailHeader.cshtml", detailModel);
        }

        /// <summary>
        /// Method is responsible for loading content in new ticket detail page.
        /// </summary>
        /// <param name="id">Id of ticket</param>
        /// <param name="tab">Active tab in detail</param>
        [HttpGet]
        public async Task<ActionResult> GetDetailContentAsync(int id, string tab, CancellationToken cancellationToken, DetailTabMode tabMode = DetailTabMode.None, bool newPage = false)
        {
            tabMode = await ticketDetailService.GetDefaultTabNameAsync(tabMode, (bool?)ViewBag.OutlookAddin ?? false, cancellationToken);

            var userCanRead = await ticketService.CanPersonReadTicketCachedAsync(id, currentPersonService.GetCurrentPersonId(), cancellationToken);
            // A denied read depends on the request type. Ajax callers get HTTP 200 with an inline
            // localized notice in place of the content, while direct requests throw a 403.
            if (!userCanRead)
            {
                if (IsAjaxRequest)
                {
                    return Content("<div class=\"detail-no-content\">" + Localization.AccessDeniedToViewTicket + "</div>");
                }
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedText, id));
            }

            // Performance headers are added only after the read check passes. They use the tab as
            // requested, before normalization, so a request that relies on the default tab (tab
            // null) adds none.
            SetUpPerformanceMeasurement(id, tab);

            var model = await ticketService.GetTicketDetailCachedAsync(id, currentPersonService.GetCurrentPerson(), cancellationToken);
            model.TabMode = tabMode;

            tab = ticketDetailService.GetActualTabOrDefault(tab, ViewBag.Tab);
            ViewBag.Tab = tab;

            // The ticket is marked as read before the tab content is built, whichever tab is
            // requested.
            await apiTicketService.MarkAsReadAsync(id, cancellationToken);

            var tabModel = await ticketContentDetailService.GetDetailContentModelAsync(model, tab, newPage, cancellationToken);

            // The partial view path comes from the tab model, so each tab renders its own view.
            return PartialView(tabModel.TabDetail.Path, tabModel.TabDetail);
        }

        /// <summary>
        /// Method is responsible for loading tabs counts
        /// </summary>
        /// <param name="id">Id of ticket</param>
        [HttpGet]
        public async Task<ActionResult> GetTabCountsAsync(int id, string tab = null, CancellationToken cancellationToken = default)
        {
            var person = currentPersonService.GetCurrentPerson();


            var userCanRead = await ticketService.CanPersonReadTicketCachedAsync(id, person.iPersonId, cancellationToken);
            if (!userCanRead)
                return StatusCode(403);

            var ticket = await ticketService.GetTicketDetailCachedAsync(id, person, cancellationToken);

            // Counts are keyed by tab name and include only visible tabs. A null tab asks for all
            // three, a named tab for that one only, and an unknown name returns an empty object.
            // For example, tab = "objects" with the objects tab hidden yields {}.
            var counts = new Dictionary<string, int>();

            if (tab == null || tab == "relations")
            {
                // Relations visibility is decided without the ticket, while objects and approvals
                // visibility is decided from the loaded ticket.
                if (relationsTabDetailService.ShowTab())
                {
                    // Only the relations count is computed for the current person; the other two
                    // counts depend on the ticket alone.
                    counts["relations"] = await ticketRelationService.GetCountAsync(id, person.iPersonId, cancellationToken);
                }
            }

            if (tab == null || tab == "objects")
            {
                if (objectsTabDetailService.ShowTab(ticket))
                {
                    counts["objects"] = await ticketObjectService.GetCountAsync(id, cancellationToken);
                }
            }

            if (tab == null || tab == "approvals")
            {
                if (approvalsTabDetailService.ShowTab(ticket))
                {
                    counts["approvals"] = await ticketService.GetApprovalsCountAsync(id, cancellationToken);
                }
            }

            return Json(counts);
        }

        [HttpGet]
        public async Task<ActionResult> GetUnreadInfoAsync(int id, DetailTabMode tabMode = DetailTabMode.None, CancellationToken cancellationToken = default)
        {
            tabMode = await ticketDetailService.GetDefaultTabNameAsync(tabMode, (bool?)ViewBag.OutlookAddin ?? false, cancellationToken);

            var person = currentPersonService.GetCurrentPerson();

            var userCanRead = await ticketService.CanPersonReadTicketCachedAsync(id, person.iPersonId, cancellationToken);

            // A caller without read access gets position 0 instead of an error status, so the
            // response has the same shape either way.
            if (!userCanRead)
                return Json(new { Position = 0 });

            // The position depends on the resolved tab mode and the person's locale, as well as on
            // the ticket and the person.
            var position = await ticketService.GetLastUnreadActPositionAsync(id, person.iPersonId, tabMode, person.LocaleId(), cancellationToken);

            return Json(new { Position = position });
        }



        #region private methods
        /// <summary>
        /// Maps three tab names to performance operation types. Any other tab, including null,
        /// keeps the default and adds nothing. For example, "objects" adds headers for
        /// TicketDetailTabObjects tagged with TicketId equal to the id.
        /// </summary>
        private void SetUpPerformanceMeasurement(int id, string tab)
        {
            var operationType = default(OperationType);
            if (tab == "communication")
            {
                operationType = OperationType.TicketDetailTabCommunication;
            }
            else if (tab == "relations")
            {
                operationType = OperationType.TicketDetailTabRelations;
            }
            else if (tab == "objects")
            {
                operationType = OperationType.TicketDetailTabObjects;
            }

            if (operationType != default)
            {
                // The headers are written onto the current Response, so this call has to happen
                // before the action result starts writing the body.
                Infrastructure.Middlewares.PerformanceHelper.AddPerformanceHeaders(Response, operationType, new List<Global.Performance.Models.AppOperationData>() { new Global.Performance.Models.AppOperationData("TicketId", id) }, this);
            }
        }
        #endregion

    }
}
