/*
 * Serves a ticket's detail page as partial responses. GetDetailHeader and GetDetailContent each
 * check that the current person may read the ticket. They then load the cached ticket details,
 * settle which tab to show, and pass the model to a header or content service taken from the DI
 * container before rendering a partial view. Content requests also mark the ticket as read and,
 * for three tab names, add performance headers to the response. Resolve builds the resolve form,
 * rejecting missing or unresolvable tickets and limiting the commands when child tickets are still
 * open.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static Mimerex.WebApp.Infrastructure.Help;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Mimerex.WebApp.Infrastructure.Controller
    {
        [HttpGet]
        public async Task<ActionResult> GetDetailHeader(int ticketId, string tab, DetailTabMode tabMode = DetailTabMode.Communication)
        {
            // The permission check runs before any detail is loaded, so a person without read
            // access gets a bare 403 status and nothing is fetched.
            if (!await this.ticketService.CanPersonReadTicketCachedAsync(ticketId, PersonPrincipal.CurrentPersonId, HttpContext.RequestAborted))
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }

            TicketDetailsModel model = await this.ticketService.GetTicketDetailCachedAsync(ticketId, PersonPrincipal.CurrentPerson, HttpContext.RequestAborted);
            // The tab mode from the query is set on the loaded model before the header service
            // builds from it.
            model.TabMode = tabMode;

            if (string.IsNullOrEmpty(tab))
            {
                // An empty tab first falls back to a value already in ViewBag, and only then to
                // "communication". For example, tab=null with no ViewBag value gives
                // "communication".
                tab = string.IsNullOrEmpty(ViewBag.Tab) ? "communication" : ViewBag.Tab;
            }

            // The resolved tab is written back to ViewBag so the rendered view sees the same
            // value.
            ViewBag.Tab = tab;
            TicketHeaderDetailModel detailModel = DIContainerAccessor.Get<ITicketHeaderDetailService>().GetHeaderDetailModel(model, tab, 1, true);

            // Only insider-preview users get the extra tasks section, which costs two more queries
            // for tasks and child tickets.
            if (PersonPrincipal.Current.InsiderPreview)
            {
                var tasks = await Mimerex.API.SD.TicketTask.GetAllForTicketAsync(ticketId, default);
                var childTickets = await ticketService.GetChildTicketsAsync(ticketId, default);
                // Tasks map with a null DisplayOrder becoming 0 and count as completed when a
                // completion date exists. Child tickets count as completed once resolved, and the
                // solver portrait flags an image only when a portrait hash is non-empty.
                detailModel.Header.AdditionalSection = new DetailBaseHeaderAdditionalSectionModel()
                {
                    Path = "~/Views/Ticket/Detail/Tasks/_Tasks.cshtml",
                    Model = new TicketTasksViewModel
                    {
                        TicketId = ticketId,
                        Tasks = tasks.Select(t => new TicketTaskViewModel { Id = t.id, DisplayOrder = t.DisplayOrder.GetValueOrDefault(), Title = t.Title, DueDate = t.DueDate, IsCompleted = t.CompletedDate.HasValue }).ToList(),
                        ChildTickets = childTickets.Select(t => new TicketTaskTicketViewModel
                        {
                            Id = t.TicketId,
                            Title = t.TicketName,
                            IsCompleted = t.ResolvedDate.HasValue,
                            SolverGroupPortrait = new PortraitModel(t.SolverGroupName, false, t.SolverGroupId, PortraitModel.PortraitSizeEnum.Size20, isPerson: false),
                            SolverPortrait = new PortraitModel(t.SolverName, !string.IsNullOrEmpty(t.SolverPortraitHash), t.SolverId, PortraitModel.PortraitSizeEnum.Size20, isPerson: true),
                            SectionName = t.SectionName,
                            SectionTile = new SectionTileViewModel(
                                t.SectionIconId,
                                StringExtensions.GetTileColorHexaString(t.TileColor),
                                t.TileType),
                            DueDate = t.DueDate,
                            TicketId = t.TicketId
                        }).ToList()
                    }
                };
            }

            return PartialView("~/Views/Shared/Detail/_DetailHeader.cshtml", detailModel);
        }

        [HttpGet]
        public async Task<ActionResult> GetDetailContent(int id, string tab, DetailTabMode tabMode = DetailTabMode.Communication, bool newPage = false)
        {
            if (!await this.ticketService.CanPersonReadTicketCachedAsync(id, PersonPrincipal.CurrentPersonId, HttpContext.RequestAborted))
            {
                // Denied AJAX callers get an inline localized message as HTML content. Full-page
                // requests instead throw a Forbidden exception whose text includes the ticket id.
                if (IsAjaxRequest)
                {
                    return Content($"<div class=\"detail-no-content\">{Localization.AccessDeniedToViewTicket}</div>");
                }

                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedText, id));
            }

            // This is called with the raw tab before the fallback below, so a request with an
            // empty tab records no measurement.
            SetUpPerformanceMeasurement(id, tab);

            TicketDetailsModel model = await this.ticketService.GetTicketDetailCachedAsync(id, PersonPrincipal.CurrentPerson, HttpContext.RequestAborted);
            model.TabMode = tabMode;

            if (string.IsNullOrEmpty(tab))
            {
                tab = string.IsNullOrEmpty(ViewBag.Tab) ? "communication" : ViewBag.Tab;
            }

            ViewBag.Tab = tab;

            // The ticket is marked read only after the access check passed, whichever tab is
            // requested.
            Mimerex.API.Internal.Ticket.MarkAsRead(id);

            TicketDetailContentModel detailModel = await DIContainerAccessor.Get<ITicketContentDetailService>().GetDetailContentModelAsync(model, tab, newPage, HttpContext.RequestAborted);
            // The content service picks the view per tab, so the partial rendered is whatever path
            // it sets in TabDetail.
            return PartialView(detailModel.TabDetail.Path, detailModel.TabDetail);
        }

        /// <summary>
        /// Only the exact lowercase names "communication", "relations" and "objects" map to an
        /// operation. Any other value, including null or "Communication", leaves None, and no
        /// headers are added.
        /// </summary>
        private void SetUpPerformanceMeasurement(int id, string tab)
        {
            AppOperation.OperationType operation = AppOperation.OperationType.None;

            if (tab == "communication")
            {
                operation = AppOperation.OperationType.OpenTicket_Tab_Communication;
            }
            else if (tab == "relations")
            {
                operation = AppOperation.OperationType.OpenTicket_Tab_Relations;
            }
            else if (tab == "objects")
            {
                operation = AppOperation.OperationType.OpenTicket_Tab_Objects;
            }

            if (operation != AppOperation.OperationType.None)
            {
                // The ticket id is attached as named operation data so the measurement can be tied
                // to this ticket.
                PerformanceHelper.AddPerformanceHeaders(
                   Response, operation, [new AppOperationData("TicketId", id)], this);
            }
        }

        public ActionResult Resolve(int id)
        {
            // The model loads the ticket by id; a null Ticket afterwards means no such ticket,
            // answered with 404.
            TicketResolveModel model = new TicketResolveModel(id);

            if (model.Ticket == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            // Resolve permission is checked per person and is separate from read access; a failure
            // gives 403 with the extended message.
            if (!model.Ticket.CanResolve(PersonPrincipal.CurrentPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));
            }

            // Open child tickets do not block the form. They add a model-level error, clear
            // HasClosedAllChildRequests and restrict the commands to a plain OK submit without
            // attachments.
            if (!Mimerex.API.SD.Ticket.HasClosedAllChildTickets(id))
            {
                model.HasClosedAllChildRequests = false;
                ModelState.AddModelError(string.Empty, Localization.RequestHasUnclosedChildRequests);
                ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
            }
            else
            {
                ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            }

            ViewBag.HelpUrl = GetUrl("ui/requests/request/resolve");

            return View(model);
        }
    }
}
