/*
 * An MVC controller for the ticket list: it serves the list page and its dashboard, JSON helpers
 * for priority, SLA and solver or solver-group suggestions, and bulk actions on several selected
 * tickets. Most bulk actions take a comma-separated selectedTickets string. With a single id,
 * several of them redirect to the single-ticket Ticket controller; otherwise they build a bulk
 * model and show its form. The form post then refills the model's ticket list, validates, calls
 * Execute, and either returns an empty drawer view or redirects to Index. ViewBag.Navigation is
 * rebuilt on each request through the commands wrapper, and the list display mode is kept in the
 * profile key that IndexAsync reads and UpdatePageModeAsync writes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Internal;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Mimerex.WebApp.ViewModels.SD.Tickets;

namespace Mimerex.WebApp.Controllers.SD
{
    /// <summary>
    /// Set on the class, so this module requirement covers every action below, including the JSON
    /// helpers and the suggestion endpoints.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class TicketsController : WebApp.Infrastructure.Controller
    {
        /// <summary>
        /// Read only by SuggestTicketsSolversAsync, which uses it to add availability details to
        /// solver suggestions before mapping them to view models.
        /// </summary>
        private readonly ISolversAvailabilityService _solversAvailabilityService;
        /// <summary>
        /// Produces the toolbar command set put into ViewBag.Navigation. ViewBag lives for one
        /// request, so form post actions set it again before they can re-render a view.
        /// </summary>
        private readonly ICommandsWrapperService _commandsWrapperService;
        /// <summary>
        /// Profile key under which TableViewSettings stores the list display mode. IndexAsync reads
        /// it to decide on the dashboard redirect, UpdatePageModeAsync writes it, and Dashboard
        /// passes it in place of a grid name when building its commands.
        /// </summary>
        private const string TicketsIndexProfileValueName = "Software\\ALC\\Service Desk\\Layout\\Console\\HdTicketListCtrl_AllRequest";
        /// <summary>
        /// Passes the controller key "tickets" and the SD app id to the base controller and keeps
        /// both services for the actions below.
        /// </summary>
        public TicketsController(
            ISolversAvailabilityService solversAvailabilityService,
            ICommandsWrapperService commandsWrapperService)
            : base("tickets", AppIds.SD)
        {
            _solversAvailabilityService = solversAvailabilityService;
            _commandsWrapperService = commandsWrapperService;
        }

        #region common

        /// <summary>
        /// Returns as JSON the priority that follows from the chosen impact and urgency values, or
        /// the default priority when the selected sections do not use impact or urgency.
        /// sectionIdList holds comma-separated section ids from the selected tickets.
        /// </summary>
        public JsonResult PriorityCalculator(int impactColumnValueId, int urgencyColumnValueId, string sectionIdList = "")
        {
            // The -1 start value is never returned: every path below either returns the default
            // priority or overwrites it with the calculated one.
            int iPriority = -1;

            // An empty list means the request has no section yet, so there is nothing to check and
            // the default priority is returned.
            if (sectionIdList.Length == 0)//prazdny sectionIdList
            {
                //pokud je prazdny sectionIdList => request nema byt nikam ulozen > priprava pro prioritu
                return Json(TicketPriority.Default());
            }
            else
            {
                // int.Parse throws FormatException on any entry that is not a whole number, so a
                // list such as "3,,5" or one with a trailing comma fails the request instead of
                // being skipped.
                var sectionArray = sectionIdList.Split(',').Select(int.Parse).ToList();

                foreach (int sectionId in sectionArray)
                {
                    // Ids of zero or below are skipped. One positive section that hides impact and
                    // urgency is enough to return the default priority for the whole selection,
                    // whatever the other sections allow.
                    if (sectionId > 0 && !tHdSection.IsShowingImpactOrUrgency(sectionId))
                    {
                        iPriority = TicketPriority.Default();
                        return Json(iPriority);
                    }
                }

                // Reached only when every positive section shows impact or urgency. For example,
                // "4,7" with both sections showing them returns PriorityCalculator(impact,
                // urgency) for the whole selection.
                iPriority = TicketPriority.PriorityCalculator(impactColumnValueId, urgencyColumnValueId);
                return Json(iPriority);
            }
        }

        /// <summary>
        /// Returns as JSON the id of the one SLA shared by all selected tickets, or null when there
        /// is no section, a value is missing, a section has impact and urgency off, or the tickets
        /// resolve to different SLAs. personIdList and sectionIdList are parallel comma-separated
        /// lists, one entry per ticket.
        /// </summary>
        public JsonResult SlaCalculator(string personIdList, int impactColumnValueId,
            int urgencyColumnValueId, string sectionIdList = "")
        {
            tSla currentSla = null;

            // With no sections, null is serialized straight away and the person list is not
            // parsed.
            if (sectionIdList.Length == 0)//prazdny sectionIdList
            {
                //pokud je prazdny sectionIdList => request nema byt nikam ulozen > priprava pro SLA
                return Json(currentSla);
            }
            else
            {
                var sectionArray = sectionIdList.Split(',').Select(int.Parse).ToList();
                // The person list is parsed only when it is non-empty. Its positions line up with
                // the section list, so the i-th person belongs to the i-th section.
                var personArray = personIdList.Length == 0 ? new List<int>() : personIdList.Split(',').Select(int.Parse).ToList();

                // A missing requester list or an impact or urgency id of zero gives null.
                // currentSla is still null here, so the expression below always yields null.
                if (personIdList.Length == 0 || impactColumnValueId == 0 || urgencyColumnValueId == 0)
                {
                    currentSla = null;
                    return Json(currentSla == null ? null : new { currentSla.iSlaId });
                }
                else
                {
                    // The index is carried along with each section id so that the person at the
                    // same position can be read from personArray.
                    foreach (var item in sectionArray.Select((x, i) => new { Value = x, Index = i }))
                    {
                        // Precondition: personArray needs at least as many entries as
                        // sectionArray. A shorter person list makes this indexer throw
                        // ArgumentOutOfRangeException.
                        var currentPersonId = personArray[item.Index];

                        // One section with impact and urgency switched off cancels the shared SLA
                        // for the whole selection, even when earlier sections already matched.
                        if (!tSla.IsImpactOrUrgencyOn(item.Value))
                        {
                            currentSla = null;
                            break;
                        }

                        // The first computed SLA becomes the reference. Each later pair is
                        // computed again and compared by its sSla value, and the first mismatch
                        // clears the result and stops the loop.
                        if (currentSla == null)
                        {
                            currentSla = tSla.SlaCalculator(currentPersonId, item.Value, impactColumnValueId, urgencyColumnValueId);
                        }
                        else if (currentSla.sSla != tSla.SlaCalculator(currentPersonId, item.Value, impactColumnValueId, urgencyColumnValueId).sSla)
                        {
                            currentSla = null;
                            break;
                        }
                    }
                }

                // Example: sections "3,5" and persons "10,11". The SLA for person 10 in section 3
                // is computed first, then the one for person 11 in section 5; equal sSla values
                // return the first one's iSlaId, different ones return null.
                return Json(currentSla == null ? null : new { currentSla.iSlaId });
            }
        }

        #endregion

        #region Index

        /// <summary>
        /// Shows the ticket grid, or redirects to the dashboard when the saved display mode is
        /// Dash. Callers that must reach the grid regardless, such as a switch back from the
        /// dashboard, pass avoidDashboard=true. id is handed to the list model as ticketId.
        /// </summary>
        public async Task<ActionResult> IndexAsync(int? id, bool avoidDashboard = false, CancellationToken cancellationToken = default)
        {
            if (!avoidDashboard && TableViewSettings.GetDisplaySettings(TicketsIndexProfileValueName) == TableDisplayMode.Dash)
                return RedirectToAction("Dashboard", "Tickets");

            // Checked only after the redirect decision, so a cancelled request may still be
            // redirected to the dashboard.
            cancellationToken.ThrowIfCancellationRequested();

            TicketsListModel model = new TicketsListModel(TicketsListTypes.TicketsIndex, ticketId: id);

            // The grid's full name ties the commands to this grid. The final true is the same flag
            // Dashboard passes; Communication and RequesterTickets leave it out.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.TicketsIndex, model.Grid.FullName, true);

            ViewBag.HelpUrl = Help.GetUrl("ui/requests");
            // The view is built synchronously; Task.FromResult only wraps it to fit the async
            // signature.
            return await Task.FromResult(View("~/Views/SD/Tickets/TicketsList.cshtml", model));
        }

        /// <summary>
        /// Saves the display mode chosen on the page. The next IndexAsync call without
        /// avoidDashboard follows it, redirecting to Dashboard when the mode is Dash.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> UpdatePageModeAsync(TableDisplayMode mode, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            TableViewSettings.SetDisplaySettings(TicketsIndexProfileValueName, mode);
            // The JSON body is a constant 1. Failures from SetDisplaySettings propagate as
            // exceptions instead of being reported in the result.
            return await Task.FromResult(Json(1));
        }

        /// <summary>
        /// Lists the communication tickets filtered by personId or sharedEmail. It reuses the
        /// shared list view with the same command page as the main index, but without the extra
        /// true flag.
        /// </summary>
        public ActionResult Communication(int? personId, string sharedEmail, int? id)
        {
            TicketsListModel model = new TicketsListModel(TicketsListTypes.Communication, ticketId: id,
                personId: personId, sharedEmail: sharedEmail);

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.TicketsIndex, model.Grid.FullName);

            return View("~/Views/SD/Tickets/TicketsList.cshtml", model);
        }

        /// <summary>
        /// Lists tickets of one requester, with id passed as the third positional constructor
        /// argument instead of the named ticketId used above. It uses the same shared list view.
        /// </summary>
        public ActionResult RequesterTickets(int? id)
        {
            TicketsListModel model = new TicketsListModel(TicketsListTypes.RequesterTickets, null, id);

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.TicketsIndex, model.Grid.FullName);

            return View("~/Views/SD/Tickets/TicketsList.cshtml", model);
        }
        #endregion

        #region Dashboard

        /// <summary>
        /// Funkcia definuje "rozhranie" (commandy) pre samotny pohlad (dashboard)
        /// V pripade dashboardu odovzdavame true, kedze sa jedna o "solverske" rozhranie
        /// </summary>
        public ActionResult Dashboard()
        {
            // Passes the profile key instead of a grid name, because the dashboard has no grid
            // model to take a full name from.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.TicketsIndex, TicketsIndexProfileValueName, true);
            // Created with null, so the initial page gets a model without the solver or operator
            // choice. The data itself comes later through DashboardDataUpdate.
            var viewModel = TicketsDashboardViewModel.Create(null);
            return View("~/Views/SD/Tickets/Dashboard.cshtml", viewModel);
        }

        /// <summary>
        /// Funkcia dodava data potrobne k zobrazeniu daneho pohladu na koktretnom zariadeni
        /// V pripade dashboardu rozdelujeme na "dashboard solvera" (ak je solver true) a "dashboard operátora" (v opacnom pripade)
        /// </summary>
        /// <param name="solver">true = pohlad solvera</param>
        /// <returns>Resturn dashboard so zaznamami</returns>
        public ActionResult DashboardDataUpdate(bool solver)
        {
           // Returns the model as JSON instead of a view, so the dashboard page can refresh its
           // records without a full reload.
           var viewModel = TicketsDashboardViewModel.Create(solver);
            return Json(viewModel);
        }
        #endregion

        #region Model runner 

        /// <summary>
        /// Shared validate-and-execute path for bulk models: Deadline calls it after its own
        /// checks. View(model) without a name uses the current action name, so when called from
        /// Deadline it renders the Deadline view.
        /// </summary>
        public ActionResult RunModel(TicketsActionModel model)
        {
            // Cost validation runs only when the cost section is present and visible. Its first
            // ValidationException goes onto the named field and stops processing before Execute.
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

            // Catches binding and attribute validation errors, plus any added by the caller before
            // this method was called.
            if (!ModelState.IsValid)
                return View(model);

            try
            {

                // Execute may also throw ValidationException. It is caught below and shown on the
                // named field with the form filled in.
                model.Execute();

                // Drawer requests get an empty result view instead of a redirect, so the page that
                // hosts the drawer stays in place.
                if (IsDrawerRequest)
                    return EmptyResultView();

                return RedirectToAction("Index");
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
        }

        #endregion

        #region Resolve

        /// <summary>
        /// Entry point from the list. It carries RequireMode("tickets"), while the form post
        /// overload below takes the bound model and uses RequireMode("resolve").
        /// </summary>
        [HttpPost]
        [RequireMode("tickets")]
        public ActionResult Resolve(string selectedTickets)
        {
            // A list without a comma is treated as a single id and sent to the single-ticket
            // Resolve page. int.Parse throws FormatException on an empty or non-numeric value.
            if (!selectedTickets.Contains(","))
            {
                int ticketId = int.Parse(selectedTickets);
                return RedirectToAction("Resolve", "Ticket", new { id = ticketId });
            }

            // The form offers OK and attachment commands, and the help link points at the resolve
            // help page.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/resolve");

            TicketsResolveModel model = new TicketsResolveModel(selectedTickets);

            return View(model);
        }

        /// <summary>
        /// Handles the submitted bulk resolve form. It refills the list, checks cost and back-dated
        /// resolve, executes, and then reports tickets whose state could not be changed.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("resolve")]
        public ActionResult Resolve(TicketsResolveModel model)
        {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/resolve");

            // The list is reloaded from the posted ids and keeps only tickets that are not
            // removed. Without this, a re-rendered form after a validation error would have no
            // tickets to show.
            model.FillList(FillTicketList.OnlyNotRemoved);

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

            // The back-resolve date is checked only when that option is ticked; an unticked option
            // ignores whatever date was posted.
            if (model.BackResolveUsed && !model.BackResolveDate.Validate())
                ModelState.AddModelError("BackResolveDate", Localization.InvalidValue);

            if (!ModelState.IsValid)
                return View(model);

            try
            {

                model.Execute();
                // Set by Execute when some tickets kept their state. The fixed key travels as a
                // route value to Index, or through ViewData for a drawer, where the page turns it
                // into a message.
                if (model.ShowTicketStateCannotBeChangedMessage)
                {
                    const string afterTicketsActionMessage = "showTicketStateCannotBeChangedMessage";
                    if (IsDrawerRequest)
                    {
                        ViewData["afterTicketsActionMessage"] = afterTicketsActionMessage;
                        return EmptyResultView();
                    }
                    return RedirectToAction("Index", new { afterTicketsActionMessage });
                }

                if (IsDrawerRequest)
                    return EmptyResultView();

                return RedirectToAction("Index");
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
        }

        #endregion

        #region Reopen

        /// <summary>
        /// Same single-or-bulk split as Resolve: one id goes to the single-ticket Reopen page,
        /// several open the bulk reopen form.
        /// </summary>
        [HttpPost]
        [RequireMode("tickets")]
        public ActionResult Reopen(string selectedTickets)
        {
            if (!selectedTickets.Contains(","))
            {
                int ticketId = int.Parse(selectedTickets);
                return RedirectToAction("Reopen", "Ticket", new { id = ticketId });
            }

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/reopen");

            TicketsReopenModel model = new TicketsReopenModel(selectedTickets);

            return View(model);
        }

        /// <summary>
        /// Handles the submitted bulk reopen form. Unlike Resolve, it stays on the form when any
        /// ticket failed or was skipped, so the error counts in model.Error can be shown.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("reopen")]
        public ActionResult Reopen(TicketsReopenModel model)
        {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/reopen");

            model.FillList(FillTicketList.OnlyNotRemoved);

            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (ValidationException ex)
                {
                    // The cost error does not return at once. The IsValid check below then
                    // re-shows the form, so the end result matches the early return used
                    // elsewhere.
                    ModelState.AddModelError(ex.Field, ex.Message);
                }
            }

            if (!ModelState.IsValid)
                return View(model);

            try
            {
                model.Execute();

                // Both counters must be zero for the action to finish. One skipped ticket, for
                // example, keeps the user on the form with the results.
                if (model.Error.ErrorTickets == 0 && model.Error.SkippedTickets == 0)
                {
                    if (IsDrawerRequest)
                        return EmptyResultView();

                    return RedirectToAction("Index");
                }
                else
                    return View(model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
        }

        #endregion

        #region CumulativeError

        /// <summary>
        /// Parameterless post with mode cumulativeerror, reached from the summary that follows a
        /// bulk operation with errors. It only closes the drawer or returns to the list. Although
        /// named Reopen, it sits in the cumulative error region next to similar Assign,
        /// MoveToService and Act overloads.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("cumulativeerror")]
        public ActionResult Reopen()
        {
            if (IsDrawerRequest)
                return EmptyResultView();

            return RedirectToAction("Index");
        }

        #endregion

        #region Edit

        /// <summary>
        /// Builds the bulk edit model first and decides by its loaded ticket count. Exactly one
        /// ticket redirects to the single-ticket Edit page with that ticket's id, whether or not
        /// the input had commas.
        /// </summary>
        [HttpPost]
        [RequireMode("tickets")]
        public ActionResult Edit(string selectedTickets)
        {
            TicketsEditModel model = new TicketsEditModel(selectedTickets);

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit");

            if(model.TicketList.Count == 1)
                return RedirectToAction("Edit", "Ticket", new { id = model.TicketList[0].iHdTicketId });

            return View(model);
        }

        /// <summary>
        /// Validates and saves a bulk edit. Errors are collected in submitError instead of
        /// returning early, so the user sees all field messages at once. On error the model's
        /// lookups and the custom column set are restored before re-rendering.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("edit")]
        public ActionResult Edit(TicketsEditModel model)
        {
            // Becomes true on any failed check and, when true, stops Execute and leads to the
            // re-render branch at the end.
            bool submitError = false;

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit");

            // No posted ticket ids means there is nothing to edit, so the request fails with HTTP
            // 404 instead of re-showing the form.
            if (model.TicketIds.Length == 0)
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
            }
            else
            {
                model.FillList(FillTicketList.OnlyNotRemoved);

                // Reading TicketList[0] relies on FillList having found at least one not-removed
                // ticket among the posted ids.
                model.customCols = model.TicketList[0].CustomColumns();

                if (model.liHdTicketSlaIdEnabled && model.liHdTicketSlaId == 0)
                {
                    ModelState.AddModelError("liHdTicketSlaId", Localization.ChooseSla);
                    submitError = true;
                }

                if (model.liHdTicketUserPersonIdEnabled)
                {
                    // A requester is required when that field is enabled, unless the
                    // unregistered-user option is chosen instead. That case is checked separately
                    // below, where a typed name is needed.
                    if (!model.liHdTicketUserPersonId.HasValue && !model.UnregisteredUser)
                    {
                        ModelState.AddModelError("liHdTicketUserPersonId", Localization.ChoosePerson);
                        submitError = true;
                    }
                }

                if (model.RequestedForEnabled)
                {
                    if (!(model.RequestedForSuggestionHelper.HasValue))
                    {
                        ModelState.AddModelError("RequestedForSuggestionHelper", Localization.FillInThisField);
                        submitError = true;
                    }
                }

                if (model.RequestedForEnabled)
                {
                    if (model.RequestedForSuggestionHelper.HasValue && model.liHdTicketUserPersonIdEnabled)
                    {
                        // When no registered requester is selected, the guest person's authority
                        // is checked instead, so unregistered requesters are held to the guest's
                        // rights.
                        if (!tPerson.IsPersonTicketRequesterAuthority(model.liHdTicketUserPersonId ?? tPerson.GetGuestPersonId()))
                        {
                            ModelState.AddModelError(string.Empty, Localization.RequesterIsNotTicketRequestAuthority);
                            submitError = true;
                        }
                    }
                }

                if (model.liHdTicketUserPersonIdEnabled && model.UnregisteredUser)
                {
                    // Sets userNameIsEmpty in addition to the model error, for the view to use
                    // when it re-renders the unregistered user fields.
                    if (model.sHdTicketUser == null || model.sHdTicketUser.Length == 0)
                    {
                        ModelState.AddModelError("sHdTicketUser", Localization.EnterNameAndSurname);
                        model.userNameIsEmpty = true;
                        submitError = true;
                    }
                }

                // Intersecting with every ticket's columns leaves only the custom columns that all
                // selected tickets share. The first ticket is intersected with itself, which does
                // not change the set.
                foreach (var ticket in model.TicketList)
                {
                    model.customCols = model.customCols.Intersect(ticket.CustomColumns());
                }

                // Keeps the intersected set before ValidateValues and FetchValues change it, so
                // the error branch can put this version back into the model for the view.
                CustomColumns oldCustomCols = model.customCols;

                // Internal target and custom column checks run only when everything above passed,
                // so a form with basic errors shows those first.
                if (!ModelState.IsValid)
                    submitError = true;
                else
                {
                    if (model.InternalTarget != null)
                    {
                        if (model.InternalTarget.IsSet && (model.InternalTarget.Name == null || model.InternalTarget.Name == ""))
                        {
                            ModelState.AddModelError("InternalTarget.Name", Localization.EnterNameOfInternalTarget);
                            submitError = true;
                        }

                        if (model.InternalTarget.IsSet && !model.InternalTarget.Deadline.Validate())
                        {
                            ModelState.AddModelError("InternalTarget.Deadline", Localization.InvalidFormat);
                            submitError = true;
                        }
                    }

                    // Writes a semicolon-separated list of failing inputs into InvalidFormat,
                    // which is read in pairs below.
                    model.customCols.ValidateValues(ControllerContext.HttpContext, "customCols");

                    if (!string.IsNullOrEmpty(model.customCols.InvalidFormat))
                    {
                        var invalidFormats = model.customCols.InvalidFormat.Split(';');
                        // Entries are read in pairs and only the even positions are used as
                        // ModelState keys; the bound Length - 1 skips a trailing entry that has no
                        // partner. For example, "col5_Suggest;x;col7;y" adds errors for "col5" and
                        // "col7".
                        for (int i = 0; i < invalidFormats.Length - 1; i += 2)
                        {
                            string element = invalidFormats[i];
                            if (invalidFormats[i].Contains("_Suggest"))
                            {
                                // Cuts the last 8 characters, the length of "_Suggest", so the
                                // error is attached to the base field key instead of its
                                // suggestion input.
                                element = invalidFormats[i].Substring(0, invalidFormats[i].Length - 8);
                            }
                            ModelState.AddModelError(element, Localization.InvalidValue);
                        }

                        submitError = true;
                    }

                    try
                    {
                        // FetchValues runs even when submitError is already set, so the posted
                        // custom column values are read into the model for the re-rendered form.
                        // Execute runs only when nothing has failed.
                        model.customCols.FetchValues(ControllerContext.HttpContext, "customCols", ModelState);

                        if (!submitError)
                        {
                            model.Execute();
                        }
                    }
                    catch (FormatException ex)
                    {
                        // The marker message means FetchValues has already recorded its own model
                        // errors. The fetched column state is kept for the view as oldCustomCols,
                        // and no extra message is added.
                        if (ex.Message.Equals(CustomColumns.ModelErrorException))
                        {
                            oldCustomCols = model.customCols;
                            submitError = true;
                        }
                        else
                        {
                            ModelState.AddModelError(string.Empty, ex.Message);
                            submitError = true;
                        }
                    }
                   
                }

                if (submitError)
                {
                    // LoadStuff refills the model's lookup data for the view. The custom column
                    // set is assigned afterwards so the saved version is the one shown.
                    model.LoadStuff();
                    model.customCols = oldCustomCols;
                    ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                    return View(model);
                }
                else
                {
                    // Either flag means Execute left some tickets unchanged. AfterEditMessage
                    // picks the message key, which is passed to the list the same way as in
                    // Resolve.
                    if (model.ShowTicketStateCannotBeChangedMessage || model.ShowTicketCannotBeChangedMessage)
                    {
                        string afterTicketsActionMessage = model.AfterEditMessage();
                        if (IsDrawerRequest)
                        {
                            ViewData["afterTicketsActionMessage"] = afterTicketsActionMessage;
                            return EmptyResultView();
                        }
                        return RedirectToAction("Index", new { afterTicketsActionMessage });
                    }

                    if (IsDrawerRequest)
                        return EmptyResultView();

                    return RedirectToAction("Index");
                }
            }
        }

        #endregion

        #region TicketsFromMails

        /// <summary>
        /// Opens the form for creating tickets from the selected mail items, with only the OK
        /// command.
        /// </summary>
        public ActionResult TicketsFromMails(string selectedTickets)
        {
            TicketsFromMailsModel model = new TicketsFromMailsModel(selectedTickets);

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            return View(model);
        }

        /// <summary>
        /// Creates tickets from mail items after checking the creator name, section and the
        /// creator's right to request in that section. On success it redirects to another
        /// controller's Index with the string returned by Execute.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult TicketsFromMails(TicketsFromMailsModel model)
        {
            try
            {
                ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                ViewBag.canUseTemplates = true;

                // A typed name is required only for an unregistered creator when the mail sender
                // is not used as the creator.
                if (!model.mailSender && model.UnregisteredCreator && string.IsNullOrEmpty(model.SenderPerson.sPerson))
                    ModelState.AddModelError("SenderPerson.sPerson", Localization.EnterNameAndSurname);

                // Section ids below 1 count as not chosen.
                if (model.liHdTicketHdSectionId < 1)
                    ModelState.AddModelError("liHdTicketHdSectionId", Localization.ChooseSection);

                if (ModelState.IsValid)
                {
                    // Checked only after field validation passes. When the sender is not used, an
                    // unregistered creator is checked as the guest person and a registered one by
                    // SectionRequesterId.
                    if (!model.mailSender && !tPerson.IsSectionRequester(model.UnregisteredCreator ? tPerson.GetGuestPersonId() : model.SectionRequesterId, model.liHdTicketHdSectionId))
                    {
                        ModelState.AddModelError("liHdTicketSectionId", Localization.RequesterHasNoSlaForService);
                        return View(model);
                    }
                }
                else
                    return View(model);
                
                // The returned string is passed as the senderEmail route value. An empty or null
                // result keeps the user on the form instead of redirecting.
                string newestTicketId = model.Execute();
              if (!string.IsNullOrEmpty(newestTicketId))
                    return RedirectToAction("Index", "OutlookAddin", new { senderEmail = newestTicketId });
                else
                    return View(model);


            }
            catch (Mimerex.API.SD.Exceptions.RequiredFieldsException ex)
            {
                ModelState.AddModelError("", ex.GetNewTicketMessage());
                return View(model);
            }
            catch (FormatException ex)
            {
                // The marker message means the errors are already in ModelState, so only other
                // format errors are added as a general message.
                if (!ex.Message.Equals(CustomColumns.ModelErrorException))
                    ModelState.AddModelError(string.Empty, ex.Message);

                return View(model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
        }
        #endregion

        #region Merge

        /// <summary>
        /// Opens the merge form for the selected tickets. Unlike most list entry points it is not
        /// limited to POST and has no single-ticket redirect.
        /// </summary>
        public ActionResult Merge(string selectedTickets)
        {
            TicketsMergeModel model = new TicketsMergeModel(selectedTickets);

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/merge-request");

            return View(model);
        }

        /// <summary>
        /// Merges the source tickets into MergeToTicketId after validating the target and sources,
        /// warning about cyclic relations and filtering out tickets in approval. On success it
        /// opens the target ticket.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("merge")]
        public ActionResult Merge(TicketsMergeModel model)
        {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/merge-request");

            if (!model.MergeToTicketId.HasValue)
            {
                ModelState.AddModelError("MergeToTicketId", Localization.ChooseTicket);
            }

            // ParseSourceTickets must succeed before MergingIntoItself is checked, so a target
            // that is also a source is reported only for a parsable source list.
            if (!model.ParseSourceTickets())
            {
                ModelState.AddModelError("SourceTicketId", Localization.ChooseTicket);
            }
            else if (model.MergingIntoItself())
            {
                ModelState.AddModelError("SourceTicketId", Localization.CantMergeTicketIntoItself);
            }

            if (!ModelState.IsValid)
                return View(model);

            // Runs only on a valid model, so MergeToTicketId.Value is set here. When cycles are
            // found, the form returns with a warning until it is posted again with RemoveRelations
            // set.
            if (Tickets.CheckCyclicRelationsBeforeMergingTicket(model.SourceTicketIdsList, model.MergeToTicketId.Value) && !model.RemoveRelations)
            {
                model.ShowCyclicRelationsWarning = true;
                return View(model);
            }

            // Tickets in approval are moved out of the merge. When any remain in
            // InvalidTicketList, the form is shown again before anything is executed.
            model.FilterOutTicketsInApproval();
            if (model.InvalidTicketList.Any())
                return View(model);

            try
            {
                model.Execute();
                if (IsDrawerRequest)
                    return EmptyResultView();

                // A non-drawer success opens the merge target's detail page instead of the list.
                return RedirectToAction("Index", "Ticket", new { id = model.MergeToTicketId });
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
        }

        #endregion

        #region Deadline

        /// <summary>
        /// Same single-or-bulk split as Resolve: one id goes to the single-ticket Deadline page,
        /// several open the bulk deadline form.
        /// </summary>
        [HttpPost]
        [RequireMode("tickets")]
        public ActionResult Deadline(string selectedTickets)
        {
            if (!selectedTickets.Contains(","))
            {
                int ticketId = int.Parse(selectedTickets);
                return RedirectToAction("Deadline", "Ticket", new { id = ticketId });
            }

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/deadline");

            TicketsDeadlineModel model = new TicketsDeadlineModel(selectedTickets);

            return View(model);
        }

        /// <summary>
        /// Requires a reason message and a valid deadline, then hands the model to RunModel for
        /// cost validation, Execute and the redirect.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("deadline")]
        public ActionResult Deadline(TicketsDeadlineModel model)
        {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/deadline");

            model.FillList(FillTicketList.OnlyNotRemoved);

            // A reason is mandatory. Each failed check here returns at once, so only one of these
            // two errors is shown at a time.
            if (string.IsNullOrEmpty(model.Message))
            {
                ModelState.AddModelError("Message", Localization.EnterReasonOfOperation);
                return View(model);
            }
            
            if (!model.Deadline.Validate())
            {
                ModelState.AddModelError("Deadline", Localization.InvalidValue);
                return View(model);
            }
            
            // RunModel renders with the current action name, so its error paths show this Deadline
            // view with the model.
            return RunModel(model);
        }

        #endregion

        #region MoveToService
        
        /// <summary>
        /// Same single-or-bulk split as the other actions. The bulk form uses the
        /// MoveToServiceMulti view, so the name is always given explicitly.
        /// </summary>
        [HttpPost]
        [RequireMode("tickets")]
        public ActionResult MoveToService(string selectedTickets)
        {
            if (!selectedTickets.Contains(","))
            {
                int ticketId = int.Parse(selectedTickets);
                return RedirectToAction("MoveToService", "Ticket", new { id = ticketId });
            }

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/move-to-another-service");

            TicketsMoveToService model = new TicketsMoveToService(selectedTickets);
            // "noChange" is the starting solver choice, so the form opens without a new solver.
            // The post handler checks for "newSolver" before asking for solver fields.
            model.Solver = "noChange";

            return View("MoveToServiceMulti", model);
        }

        /// <summary>
        /// Renders the required columns partial for one section with a fresh model. It is not
        /// limited to POST and does not load any ticket list.
        /// </summary>
        public ActionResult MoveToServiceRequiredFields(int sectionId)
        {
            TicketsMoveToService model = new TicketsMoveToService();
            model.RequiredColumns = new Models.SD.Ticket.RequiredColumnsModel();
            model.RequiredColumns.LoadStuff(sectionId);

            return PartialView("~/Views/Tickets/_RequiredColumns.cshtml", model);
        }

        /// <summary>
        /// Parameterless cumulativeerror post for the move action. It only closes the drawer or
        /// goes back to the list.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("cumulativeerror")]
        public ActionResult MoveToService()
        {
            if (IsDrawerRequest)
                return EmptyResultView();

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Moves the selected tickets to another section. When the database setting requires it, it
        /// first checks the target section's mandatory columns and reads their custom values. It
        /// then checks the section, solver and cost fields before executing.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("movetoservice")]
        public ActionResult MoveToService(TicketsMoveToService model)
        {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/move-to-another-service");

            model.FillList(FillTicketList.OnlyNotRemoved);

            // With this setting off, required columns are neither loaded nor checked, and no
            // custom column values are read from the request.
            if (DbProperty.ServiceDesk_MoveToService_RequireMandatoryFields)
            {
                try
                {
                    // A missing section loads columns for id 0. The missing-section error itself
                    // is added only after this block.
                    model.RequiredColumns.LoadStuff(model.liHdSectionId.GetValueOrDefault());
                    model.RequiredColumns.CheckRequiredColumns(ModelState, "RequiredColumns.");

                    // ResolveState is set before FetchValues so that the fetch applies it to the
                    // values it reads.
                    model.RequiredColumns.CustomCols.ResolveState = true;
                    model.RequiredColumns.CustomCols.FetchValues(ControllerContext.HttpContext, "RequiredColumns.CustomCols", ModelState);
                }
                catch (Models.Exceptions.RequiredFieldsException ex)
                {
                    ModelState.AddModelError(string.Empty, ex.MessageNoLink);
                    return View("MoveToServiceMulti", model);
                }
                catch (FormatException)
                {
                    return View("MoveToServiceMulti", model);
                }
            }
          
            // Zero, negative or missing section ids are rejected with a section error.
            if (model.liHdSectionId.GetValueOrDefault() <= 0)
            {
                ModelState.AddModelError("liHdSectionId", Localization.ChooseHdSection);
                return View("MoveToServiceMulti", model);
            }

            //vyplnena volba solvera a je zaskrtnuta hodnota "Zvoleny solver/skupina solverov..."
            if (model.Solver == "newSolver" && model.SolverAssignMode == 2)
            {
                // Reached only for the "newSolver" choice with assign mode 2, where a specific
                // solver id above zero must be chosen.
                if (model.NewSolverId.GetValueOrDefault() <= 0)
                {
                    ModelState.AddModelError("NewSolverId", Localization.ChooseNewSolver);
                    return View("MoveToServiceMulti", model);
                }
            }

            // When the solver group field is shown for a new solver, a group must be chosen. Zero
            // counts as chosen because only HasValue is checked.
            if (model.Solver == "newSolver" && model.ShowSolverGroup)
            {
                if (!model.NewSolverGroupId.HasValue)
                {
                    ModelState.AddModelError("NewSolverGroupId", Localization.ChooseSolverGroup);
                    return View("MoveToServiceMulti", model);
                }
            }

            if (model.Cost != null && model.Cost.Visible)
            {
                try
                {
                    model.Cost.TryValidate();
                }
                catch (ValidationException ex)
                {
                    ModelState.AddModelError(ex.Field, ex.Message);
                    return View("MoveToServiceMulti", model);
                }
            }

            if (!ModelState.IsValid)
                return View("MoveToServiceMulti", model);

            try
            {
                model.Execute();

                // As in Reopen, any failed or skipped ticket keeps the user on the form with the
                // results.
                if (model.Error.ErrorTickets == 0 && model.Error.SkippedTickets == 0)
                {
                    if (IsDrawerRequest)
                        return EmptyResultView();

                    return RedirectToAction("Index");
                }
                else
                    return View("MoveToServiceMulti", model);
            }
            catch (Models.Exceptions.RequiredFieldsException ex)
            {
                ModelState.AddModelError(string.Empty, ex.MessageNoLink);
                return View("MoveToServiceMulti", model);
            }
            catch (FormatException)
            {
                return View("MoveToServiceMulti", model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return View("MoveToServiceMulti", model);
            }
        }
        #endregion

        #region Take this

        /// <summary>
        /// Assigns the selected tickets to the current user. One id is forwarded to the
        /// single-ticket TakeThis action; several return a JSON confirmation with a rendered
        /// partial.
        /// </summary>
        [HttpPost]
        public ActionResult TakeThisMultiselect(string selectedTickets, bool ignoreSolvers = false)
        {
            // RedirectToActionPreserveMethod answers with a redirect that keeps the POST method
            // and body, so the single-ticket TakeThis action receives a POST with the id and the
            // current person.
            if (!selectedTickets.Contains(","))
            {
                int ticketId = int.Parse(selectedTickets);
                return RedirectToActionPreserveMethod("TakeThis", "Ticket", new { id = ticketId, Person = PersonPrincipal.CurrentPersonId });
            }

            TicketsTakeThisModel model = new TicketsTakeThisModel(selectedTickets);
            // ignoreSolvers skips the existing-solver check and always produces the plain
            // confirmation text. Otherwise the warning about an existing solver or solver group is
            // put in front of it.
            if (!ignoreSolvers)
            {
                if (model.TicketsHaveSolver || model.TicketsHaveSolverGroup)
                {
                    model.Warning = $"{Localization.OneOrMoreOfSelectedTicketsAlreadyHasSolverOrSolverGroup} {string.Format(Localization.TakeThisMultiselectConfirmation, model.SelectedTicketsCount)}";
                }
                else
                {
                    model.Warning = string.Format(Localization.TakeThisMultiselectConfirmation, model.SelectedTicketsCount);
                }
            }
            else
            {
                model.Warning = string.Format(Localization.TakeThisMultiselectConfirmation, model.SelectedTicketsCount);
            }

            // The JSON carries the rendered partial and the list Index URL for the client to use.
            // The partial gets a copy of ViewData, so changes made while rendering do not reach
            // this controller's ViewData.
            return Json(new { type = "multiselect", htmlData = RenderPartialView("_TakeThis", model, new ViewDataDictionary(ViewData)), actionUrl = UrlHelper.DefaultAction("Index", "Tickets") });
        }

        /// <summary>
        /// Executes the take-over that the confirmation from TakeThisMultiselect leads to and
        /// answers in JSON, whether or not it succeeds.
        /// </summary>
        [HttpPost]
        public ActionResult TakeThis(TicketsTakeThisModel model)
        {
            try
            {
                model.Execute();
            }
            catch (Mimerex.API.SD.Exceptions.RequiredFieldsException ex)
            {
                // On missing required fields, the answer has type "exception", the fixed localized
                // message, and the failed ticket count read from the exception's Data under
                // "errorTicketsCount".
                return Json(new
                {
                    type = "exception",
                    message = string.Format(Localization.NotFilledRequiredFieldsForFirstSolverStateChange),
                    errorTicketsCount = ex.Data["errorTicketsCount"]
                });
            }

            // The -1 value is sent as idOfChangedDrawerForm on success, with no ticket id.
            return Json(new { type = "multiselect", idOfChangedDrawerForm = -1 });
        }

        #endregion

        #region Assign

        /// <summary>
        /// Opens the assign form. A single id redirects to the single-ticket Assign page.
        /// returnToMainSolver presets the form so that the tickets go back to the main solver.
        /// </summary>
        [HttpPost]
        [RequireMode("tickets")]
        public ActionResult Assign(string selectedTickets, bool returnToMainSolver = false)
        {
            if (!selectedTickets.Contains(","))
            {
                int ticketId = int.Parse(selectedTickets);
                // The ticket is loaded only to pass its current solver as CheckLastSolverId, with
                // 0 when it has none.
                var ticket = tHdTicket.Get(ticketId);
                return RedirectToAction("Assign", "Ticket", new { id = ticketId, CheckLastSolverId = ticket.liHdTicketSolverPersonId ?? 0 });
            }

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/assign-to-solver");

            TicketsAssignModel model = new TicketsAssignModel(selectedTickets);
            
            // Mode 1 with group id 0 selects the main group entry, which the solver group
            // suggestions also list under id 0.
            if (returnToMainSolver)
            {
                model.SolverAssignMode = 1;
                model.NewSolverGroupId = 0;
            }

            return View(model);
        }

        /// <summary>
        /// Handles the bulk assign form in the same order as Reopen: refill, cost check, Execute,
        /// then leave only if no ticket failed or was skipped.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("assign")]
        public ActionResult Assign(TicketsAssignModel model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/assign-to-solver");

            // ViewBag.Navigation is set after the list is refilled, but before any path can return
            // the view.
            model.FillList(FillTicketList.OnlyNotRemoved);

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.SubmitOkAndAttachment);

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
                return View(model);

            try
            {
                model.Execute();

                if (model.Error.ErrorTickets == 0 && model.Error.SkippedTickets == 0)
                {
                    if (IsDrawerRequest)
                        return EmptyResultView();

                    return RedirectToAction("Index");
                }
                else
                    return View(model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return View(model);
            }
        }

        /// <summary>
        /// Parameterless cumulativeerror post for assign. It only closes the drawer or goes back to
        /// the list.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("cumulativeerror")]
        public ActionResult Assign()
        {
            if (IsDrawerRequest)
                return EmptyResultView();

            return RedirectToAction("Index");
        }

        #endregion

        #region Solver SUGGEST

        //pre viac ako jeden ticketId

        public async Task<JsonResult> SuggestTicketsSolversAsync(SuggestQueryModel model, string ticketIds, int solverGroupId = 0, CancellationToken cancellationToken = default)
        {
            // Links the action's token with RequestAborted, so a dropped connection also stops the
            // solver lookups that receive this token. The availability call below takes only the
            // action's own token.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            List<SuggestPersonModel> suggests = new List<SuggestPersonModel>();
            IEnumerable<SuggestPersonViewModel> suggestsList;

            // In "suggestion" mode Query is the typed search text. In "value" mode it is a list of
            // person ids to show again as chosen values. Any other type is answered with HTTP 400.
            if (model.Type == "suggestion")
            {
                // A null query is turned into an empty string before it is passed to the lookups.
                model.Query = model.Query ?? string.Empty;

                IEnumerable<object> solvers = null;
                IEnumerable<object> exceptionalSolvers = null;

                // With no group, or with typed text, the solvers and exceptional solvers for the
                // tickets are searched. With a group and no text, only that group's members are
                // listed and exceptionalSolvers stays null.
                if (solverGroupId == 0 || !string.IsNullOrEmpty(model.Query))
                {
                    solvers = await tPerson.SuggestSolversForTicketsAsync(ticketIds, model.Query, cancellationSource.Token);
                    exceptionalSolvers = tPerson.SuggestExceptionalSolversForTickets(ticketIds, model.Query);
                }
                else
                {
                    solvers = tPerson.SuggestRoleMembers(solverGroupId);
                }

                suggests = SuggestPersonModel.GetSuggestions(solvers, exceptionalSolvers);
            }
            else if (model.Type == "value")
            {
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Splits on the first character of Delimiter. Each entry must parse as an int,
                    // and ids for which SuggestOneAsync returns null are left out.
                    foreach (var item in model.Query.Split(model.Delimiter[0]))
                    {
                        dynamic solver = await tPerson.SuggestOneAsync(int.Parse(item), cancellationSource.Token);
                        if (solver != null)
                            suggests.Add(SuggestPersonModel.GetSuggestion(solver));
                    }
                }
            }
            else
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
            }
            // Every collected suggestion, from either mode, goes through the availability service
            // before it is mapped to view models.
            suggests = await _solversAvailabilityService.GetAvailabilityInfoAsync(suggests, null , cancellationToken);
            // Select is lazy, so the mapping runs while the JSON result is written.
            suggestsList = suggests.Select(s =>
            {
                return AvailabilityInfoMapper.ToSuggestPersonViewModel(s);
            });
            return Json(suggestsList);
        }

        /// <summary>
        /// Funkcia pre naseptavacku pri priradzovaní skupiny rieiteov do ticketu
        /// </summary>
        public JsonResult SuggestTicketsSolverGroups(SuggestQueryModel model, bool person, string ticketIds, int sectionId = 0)
        {
            // Suggests solver groups for the tickets. A non-zero sectionId limits the groups to
            // that section. The main group entry, with id 0, is always placed first.
            if (model.Type == "suggestion")
            {
                IEnumerable<object> activeRoles, exceptionalRoles;
                if (sectionId == 0)
                {
                    activeRoles = tRole.GetSolverGroupsForTickets(ticketIds, model.Query);
                    exceptionalRoles = tRole.GetExceptionalSolverGroupsForTickets(ticketIds, model.Query);
                }
                else
                {
                    activeRoles = tRole.GetSolverGroupsTicketsForSection(ticketIds, sectionId, model.Query);
                    exceptionalRoles = tRole.GetExceptionalSolverGroupsTicketsForSection(ticketIds, sectionId, model.Query);
                }

                var suggests = new List<SuggestUserOrGroupModel>();
                // The main group entry is inserted first and is not one of the looked-up roles.
                // The suggestions call is told with isMainGroupShowed that this entry is already
                // listed.
                suggests.Insert(0, new SuggestUserOrGroupModel(0, Localization.Main2, string.Empty, null, null, null, isPerson: false, isMainGroup: true));

                suggests.AddRange(SuggestUserOrGroupModel.GetSuggestions(activeRoles, exceptionalRoles, isMainGroupShowed: true));

                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                var suggests = new List<SuggestUserOrGroupModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // In value mode each id is parsed and shown again. Id 0 turns into the main
                    // group entry without a lookup.
                    foreach (var item in model.Query.Split(model.Delimiter[0]))
                    {
                        int id = int.Parse(item);
                        if (id == 0)
                        {
                            suggests.Add(new SuggestUserOrGroupModel(0, Localization.Main2, string.Empty, null, null, null, isPerson: false, isMainGroup: true));
                        }
                        else
                        {
                            dynamic solverGroup = tRole.SuggestOne(id);
                            if (solverGroup != null)
                            {
                                // Exceptional groups get the "exceptional" marker so the view can
                                // show them apart from regular ones. Ids that do not resolve to a
                                // group are left out.
                                if (!solverGroup.IsExceptionalSolverGroup)
                                    suggests.Add(SuggestUserOrGroupModel.GetSuggestion(solverGroup));
                                else//vyjimocna skupina riesitelov
                                    suggests.Add(SuggestUserOrGroupModel.GetSuggestion(solverGroup, "exceptional"));
                            }
                        }
                    }
                }

                return Json(suggests);
            }
            else
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
            }
        }

        /// <summary>
        /// Reports whether any regular or exceptional solver group applies to the tickets, using
        /// the same section split as SuggestTicketsSolverGroups. The exceptional lookup runs only
        /// when no regular group was found.
        /// </summary>
        public JsonResult IsAnySolverGroup(string ticketIds, int sectionId = 0)
        {
            bool isAnySolver = false;

            if (sectionId == 0)
            {
                isAnySolver = tRole.GetSolverGroupsForTickets(ticketIds).Any() || tRole.GetExceptionalSolverGroupsForTickets(ticketIds).Any();
            }
            else
            {
                isAnySolver = tRole.GetSolverGroupsTicketsForSection(ticketIds, sectionId).Any() || tRole.GetExceptionalSolverGroupsTicketsForSection(ticketIds, sectionId).Any();
            }

            return Json(new { anyValues = isAnySolver });
        }
        #endregion

        #region Act

        /// <summary>
        /// Parameterless cumulativeerror post for the act action. It only closes the drawer or goes
        /// back to the list.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("cumulativeerror")]
        public ActionResult Act()
        {
            if (IsDrawerRequest)
                return EmptyResultView();

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Opens the bulk act form of the given kind. A single id always goes to the single-ticket
        /// SendMessage page with the email form shown, whatever type was requested.
        /// </summary>
        [HttpPost]
        [RequireMode("tickets")]
        public ActionResult Act(string selectedTickets, tActKind.ActKind type)
        {
            if (!selectedTickets.Contains(","))
            {
                int ticketId = int.Parse(selectedTickets);
                return RedirectToAction("SendMessage", "Ticket", new { id = ticketId, showeMailForm = true });

            }

            // The act kind is sent to ActNewHelper as its int value, together with bulkAction set
            // and the ticket ids, so the commands match a bulk act of that kind.
            TicketsNewActModel model = new TicketsNewActModel(selectedTickets, type);
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.NewAct, new ActNewHelper((int)model.Type, 0, 0, bulkAction: true, ticketIds: model.TicketIds));

            return View(model);
        }

        /// <summary>
        /// Creates the act on each selected ticket. Email acts need recipients, and a shared
        /// account needs a sender name; other kinds need a subject, an author and a valid creation
        /// time. It then executes and reports warnings or notes that were not saved.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequireMode("act")]
        public ActionResult Act(TicketsNewActModel model)
        {
            // FillTicketList.All keeps removed tickets in the list as well, unlike the other bulk
            // forms here, which use OnlyNotRemoved.
            model.FillList(FillTicketList.All);
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.NewAct, new ActNewHelper((int)model.Type, 0, 0, bulkAction: true, ticketIds: model.TicketIds));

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

            if (ModelState.IsValid)
            {
                try
                {
                    // Email needs at least one of To or Cc. The shared person name is checked only
                    // when the current account is a shared one.
                    if (model.Type == tActKind.ActKind.Email)
                    {
                        if (string.IsNullOrEmpty(model.RecipientsCc) && string.IsNullOrEmpty(model.RecipientsTo))
                        {
                            ModelState.AddModelError(string.Empty, Localization.EnterValidEmailOrListWithNames);
                            return View(model);
                        }

                        if (PersonPrincipal.Current.IsShared && !model.SharedPerson.Validate())
                        {
                            ModelState.AddModelError("SharedPerson.name", Localization.EnterNameAndSurname);
                            return View(model);
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(model.Subject))
                        {
                            ModelState.AddModelError("Subject", Localization.FillInThisField);
                            return View(model);
                        }

                        if (model.liActFromPersonId == null)
                        {
                            ModelState.AddModelError("liActFromPersonId", Localization.FillInThisField);
                            return View(model);
                        }

                        // An invalid creation time adds an error without returning, and the
                        // IsValid check below then returns the form.
                        if (!model.DatetimeOfCreate.Validate())
                        {
                            ModelState.AddModelError("DatetimeOfCreate", Localization.InvalidFormat);
                        }
                    }

                    if (ModelState.IsValid)
                    {
                        model.Execute();
                    }
                    else
                    {
                        return View(model);
                    }

                    // A warning message set by Execute keeps the user on the form to read it
                    // instead of leaving.
                    if (!string.IsNullOrEmpty(model.Wmessage))
                    {
                        return View(model);
                    }

                    // Some notes were not saved. For a non-drawer request, the
                    // "someNotesWerentSaved" key is passed to Index as a message.
                    if (model.SomeNotesWerentSaved)
                    {
                        const string afterTicketsActionMessage = "someNotesWerentSaved";
                        if (IsDrawerRequest)
                            return EmptyResultView();

                        return RedirectToAction("Index", new { afterTicketsActionMessage });
                    }

                    if (IsDrawerRequest)
                        return EmptyResultView();

                    return RedirectToAction("Index");

                }
                catch (ValidationException ex)
                {
                    // Validation and permission failures from this block are shown as general form
                    // errors, not on a named field.
                    ModelState.AddModelError(string.Empty, ex.Message);
                    return View(model);
                }

                catch (MissingPermissionException ex)
                {
                    ModelState.AddModelError(string.Empty, ex.Message);
                    return View(model);
                }
            }

            return View(model);
        }
        #endregion

        #region Remove
        /// <summary>
        /// Removes the selected tickets and answers with a constant 1. Failures surface as
        /// exceptions rather than in the JSON.
        /// </summary>
        [HttpPost]
        public JsonResult Remove(string selectedTickets)
        {
            TicketsRemoveModel model = new TicketsRemoveModel(selectedTickets);
            model.Execute();

            return Json(1);
        }

        #endregion 

        #region RestoreRemoved
        /// <summary>
        /// Restores removed tickets among the selected ones and answers with a constant 1. Errors
        /// surface as exceptions.
        /// </summary>
        [HttpPost]
        public JsonResult RestoreRemoved(string selectedTickets)
        {
            TicketsRestoreRemovedModel model = new TicketsRestoreRemovedModel(selectedTickets);
            model.Execute();

            return Json(1);
        }

        #endregion

        #region SetTag
        /// <summary>
        /// Sets the tag type on all selected tickets through the model and answers with a constant
        /// 1. The tag type id is passed on as given, null included.
        /// </summary>
        [HttpPost]
        public JsonResult SetTag(string selectedTickets, int? ticketTagTypeId)
        {
            TicketsSetTagModel model = new TicketsSetTagModel(selectedTickets, ticketTagTypeId);
            model.Execute();

            return Json(1);
        }
        #endregion

        #region Mark as read and unread

        /// <summary>
        /// Marks each selected ticket as read. ToIntList splits the ids on commas.
        /// </summary>
        public ActionResult MarkAsRead(string selectedTickets)
        {
            var ids = selectedTickets.ToIntList(',');

            var person = PersonPrincipal.CurrentPerson;
            foreach (var id in ids)
            {
                // Two separate calls are made for each ticket. The second passes the current
                // person's id and the constant 1 to MarkAsReadAll.
                Mimerex.API.Internal.Ticket.MarkAsRead(id);
                tHdTicket.MarkAsReadAll(id, person.iPersonId, 1);
            }

            return Json(1);
        }
        
        /// <summary>
        /// Marks each selected ticket as unread with one call per id and answers with a constant 1.
        /// </summary>
        public ActionResult MarkAsUnread(string selectedTickets)
        {
            var ids = selectedTickets.ToIntList(',');
            var person = PersonPrincipal.CurrentPerson;
            foreach (var id in ids)
                tHdTicket.MarkAsUnreadTicket(id);

            return Json(1);
        }
        #endregion
    }
}
