/*
 * Admin MVC controller for operating-hour sets: it shows a set, edits the set itself, and edits
 * its weekly intervals and dated exceptions through partial views. Reads and writes go through
 * static model helpers, while the injected services build page commands, look up bank holiday
 * regions and check or run holiday syncs. The edit POST handlers collect errors in ModelState and
 * save only when it is valid; the partial editors then return the saved id as JSON, or re-render
 * the partial with its errors. Saving a set that has a bank holiday region checks that region's
 * refresh status and may queue a background holiday update.
 */
namespace Mimerex.WebApp.Controllers.Admin;

using Mimerex.API.SD.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.OpeningHours;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Resources;
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.Threading;

/// <summary>
/// Access is gated by the custom AccessAuthorize attribute, with the listed roles and the SD module
/// combination.
/// </summary>
[AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
public class OpeningHourController : Infrastructure.Controller
{
    private readonly IHolidaySyncService holidaySyncService;
    private readonly IHolidayRegionService holidayRegionService;
    private readonly API.Common.Service.Interfaces.IBackgroundJobService backgroundJobService;

    private readonly ICommandsWrapperService commandsWrapperService;

    public OpeningHourController(IHolidaySyncService holidaySyncService,
        IHolidayRegionService holidayRegionService,
        API.Common.Service.Interfaces.IBackgroundJobService backgroundJobService,
        ICommandsWrapperService commandsWrapperService)
        : base("openingHours", AppIds.Admin)
    {
        this.commandsWrapperService = commandsWrapperService;
        this.holidaySyncService = holidaySyncService;
        this.holidayRegionService = holidayRegionService;
        this.backgroundJobService = backgroundJobService;
    }

    public ActionResult Index(int id)
    {
        // Ids of zero or below get an empty response instead of the detail page.
        if (id > 0)
        {
            OpeningHourModel model = OpeningHourModel.GetOpeningHour(id);
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OpeningHoursIndex, id, 2);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/detail");
            return View(model);
        }
        return new EmptyResult();
    }

    public ActionResult Detail(int id)
    {
        if (id > 0)
        {
            return PartialView("~/Views/OpeningHour/_Detail.cshtml", OpeningHourModel.GetOpeningHour(id));
        }
        return new EmptyResult();
    }

    public ActionResult Create()
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/new-operating-hours");
        // Create reuses the Edit view with a model loaded for id 0, which EditAsync below also
        // treats as a new set when choosing the help page.
        return View("Edit", OpeningHourEditModel.GetOpeningHour(0));
    }

    public ActionResult Edit(int id)
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/detail/edit");
        return View(OpeningHourEditModel.GetOpeningHour(id));
    }

    public ActionResult OpeningHoursExceptions(int id)
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OpeningHoursExceptions);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/detail/exceptions-operating-hours");
        // The view model gets the set's id and its name, read from tOpeningHours.
        return View(new OpeningHoursExceptionsModel(id, tOpeningHours.Get(id).sOpeningHours));
    }

    public ActionResult WeekOpeningHours(int id)
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.WeekOpeningHours);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/detail/working-hours");
        return View(new WeekOpeningHoursModel(id, tOpeningHours.Get(id).sOpeningHours));
    }

    public ActionResult EditWeekOpeningHours(int selectWeekOpeningHoursId, int openingHoursId)
    {
        var model = WeekOpeningHourModel.Get(selectWeekOpeningHoursId, openingHoursId);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/detail/working-hours/working-hour");
        return PartialView("~/Views/OpeningHour/_EditWeekOpeningHours.cshtml", model);
    }

    [HttpPost]
    public ActionResult EditWeekOpeningHours(WeekOpeningHourModel model)
    {
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/detail/working-hours/working-hour");
        // Both values start at zero so they are definitely assigned; openedTo stays zero when the
        // end of day is chosen.
        var openedFrom = new TimeSpan();
        var openedTo = new TimeSpan();
        // Because && short-circuits, Hours.Validate runs only on text that TimeSpan already
        // parsed, and both must pass.
        bool openedFromValid = TimeSpan.TryParse(model.OpenedFrom, out openedFrom) &&
           Hours.Validate(model.OpenedFrom);

        // Malformed dates are reported per field; the order check below runs only when both dates
        // have a value.
        if (!model.ValidSince.Validate())
        {
            this.ModelState.AddModelError("ValidSince", Localization.InvalidFormat);
        }
        if (!model.InvalidSince.Validate())
        {
            this.ModelState.AddModelError("InvalidSince", Localization.InvalidFormat);
        }
        DateTime? validSince = model.ValidSince.Value;
        DateTime? invalidSince = model.InvalidSince.Value;
        // The check is strict, so a validity range may start and end on the same day.
        if ((validSince != null) && (invalidSince != null) && (validSince > invalidSince))
        {
            this.ModelState.AddModelError("InvalidSince", string.Format(Localization.MustBeSmallerThan, Localization.ValidFrom, Localization.ValidTo));
        }
        // An empty value and a malformed value get different messages.
        if (!openedFromValid)
        {
            if (string.IsNullOrEmpty(model.OpenedFrom))
            {
                this.ModelState.AddModelError("OpenedFrom", Localization.FillInThisField);
            }
            else
            {
                this.ModelState.AddModelError("OpenedFrom", Localization.InvalidFormat);
            }
        }
        // "24:00" is the end of the day, stored as 24 hours; TimeSpan doesn't parse it.
        bool endOfDay = model.OpenedTo == "24:00";
        // With "24:00", parsing and the order check are both skipped, so any valid start time is
        // accepted against the end of day.
        if (!endOfDay && (!TimeSpan.TryParse(model.OpenedTo, out openedTo) ||
           !Hours.Validate(model.OpenedTo)))
        {
            if (string.IsNullOrEmpty(model.OpenedTo))
            {
                this.ModelState.AddModelError("OpenedTo", Localization.FillInThisField);
            }
            else
            {
                this.ModelState.AddModelError("OpenedTo", Localization.InvalidFormat);
            }
        }
        else if (!endOfDay && openedFromValid && openedFrom > openedTo)
        {
            this.ModelState.AddModelError("OpenedTo", string.Format(Localization.MustBeSmallerThan, Localization.OpenedFrom, Localization.OpenedTo));
        }

        if (this.ModelState.IsValid)
        {
            // The JSON reply is the id the model carries after CreateOrUpdate has run.
            WeekOpeningHourModel.CreateOrUpdate(model);
            return Json(model.iWeekOpeningHoursId);
        }
        return PartialView("~/Views/OpeningHour/_EditWeekOpeningHours.cshtml", model);
    }

    public ActionResult EditOpeningHoursExceptions(int selectOpeningHoursExceptionsId, int openingHoursId)
    {
        var model = OpeningHourExceptionModel.Get(selectOpeningHoursExceptionsId, openingHoursId);

        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/detail/exceptions-operating-hours/exception-operating-hours");
        return PartialView("~/Views/OpeningHour/_EditOpeningHoursExceptions.cshtml", model);
    }

    [HttpPost]
    public ActionResult EditOpeningHoursExceptions(OpeningHourExceptionModel model)
    {
        if (!model.From.Validate())
        {
            this.ModelState.AddModelError("From", Localization.InvalidFormat);
        }
        if (!model.To.Validate())
        {
            this.ModelState.AddModelError("To", Localization.InvalidFormat);
        }
        DateTime? from = model.From.Value;
        DateTime? to = model.To.Value;
        // Unlike the weekly intervals, an exception needs From strictly before To, so equal values
        // are rejected.
        if ((from != null) && (to != null) && (from >= to))
        {
            this.ModelState.AddModelError("To", string.Format(Localization.MustBeSmallerThan, Localization.Start, Localization.End));
        }

        if (this.ModelState.IsValid)
        {
            OpeningHourExceptionModel.CreateOrUpdate(model);
            return Json(model.iOpeningHoursExceptionId);
        }
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/detail/exceptions-operating-hours");
        return PartialView("~/Views/OpeningHour/_EditOpeningHoursExceptions.cshtml", model);
    }

    [HttpPost]
    public async Task<ActionResult> EditAsync(OpeningHourEditModel model, bool isPopup, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(model.sOpeningHours))
        {
            this.ModelState.AddModelError("sOpeningHours", Localization.FillInThisField);
        }

        // A null name skips this check, since the null-conditional length compares as false; an
        // empty name was already caught above.
        if (model.sOpeningHours?.Length > 255)
        {
            this.ModelState.AddModelError("sOpeningHours", string.Format(Localization.StringMaxLength, string.Empty, 255));
        }

        if (this.ModelState.IsValid)
        {
            // The set is saved before the region check, so a cancelled or failing status call
            // leaves it stored with no job queued.
            OpeningHourModel.CreateOrUpdate(model);
            bool holidayRegionRefreshQueued = false;
            if (model.BankHolidayRegionId.HasValue)
            {
                var bankHolidayRegionId = model.BankHolidayRegionId.Value;
                var refreshStatus = await holidaySyncService.GetRegionRefreshStatusAsync(bankHolidayRegionId, cancellationToken);
                if (refreshStatus.RequiresRefresh)
                {
                    // Hangfire stores the call expression with the captured region id and resolves
                    // IHolidaySyncService when the job runs; the request does not wait for the
                    // update.
                    backgroundJobService.BackgroundJobClient.Enqueue<IHolidaySyncService>(s => s.UpdateRegionHolidaysJobAsync(bankHolidayRegionId));
                    holidayRegionRefreshQueued = true;
                }
            }
            // In a popup the redirect passes the new id and popup selectors to PopupEmpty; the
            // toast fields are filled only when a refresh was queued and are null otherwise.
            if (isPopup)
            {
                return RedirectToAction("Index", "PopupEmpty", new
                {
                    idNewItemForSelection = model.iOpeningHoursId,
                    popupIdForSelection = "openingHour",
                    popupIdForSuggest = "openinghourssuggest",
                    toastTitle = holidayRegionRefreshQueued ? Localization.HolidayRegionRefreshQueuedToastTitle : null,
                    toastMessage = holidayRegionRefreshQueued ? Localization.HolidayRegionRefreshQueuedToastMessage : null,
                    toastType = holidayRegionRefreshQueued ? "info" : null
                });
            }
            return RedirectToAction("Index", "OpeningHour", new { id = model.iOpeningHoursId });
        }

        // The failure path rebuilds the view state that the redirects did not need; an id of 0
        // picks the new-set help page, any other id the edit page.
        ViewBag.NoNav = true;
        if(model.iOpeningHoursId == 0)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/new-operating-hours");
        }
        else
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/operating-hours/detail/edit");
        }
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
        ViewBag.isPopup = isPopup;
        return View(model);
    }

    [HttpPost]
    public ActionResult Delete(string ids)
    {
        // The reply is whatever OpeningHourModel.Delete returns for the given ids string,
        // serialized as JSON.
        return Json(OpeningHourModel.Delete(ids));
    }

    [HttpPost]
    public ActionResult DeleteWeekOpeningHours(string ids, int openingHoursId)
    {
        // Weekly intervals are deleted within the given set, and an empty response signals
        // completion.
        WeekOpeningHourModel.Delete(ids, openingHoursId);
        return new EmptyResult();
    }

    [HttpPost]
    public ActionResult DeleteOpeningHoursExceptions(string ids, int openingHoursId)
    {
        // Exceptions are deleted within the given set, in the same way as weekly intervals.
        OpeningHourExceptionModel.Delete(ids, openingHoursId);
        return new EmptyResult();
    }

    public async Task<JsonResult> SuggestBankHolidayRegionsAsync(SuggestQueryModel model, CancellationToken cancellationToken)
    {
        // "suggestion" runs a text search on the query, while "value" turns a list of ids back
        // into display entries.
        if (model.Type == "suggestion")
        {
            var regions = await holidayRegionService.FindRegionSuggestionsAsync(model.Query, cancellationToken);
            return Json(regions.Select(region => new { id = region.Id, data = region.Name }));
        }
        else if (model.Type == "value")
        {

            List<int> ids = new List<int>();
            if (!string.IsNullOrEmpty(model.Query))
            {
                // Only the first character of Delimiter splits the query; for example, "3,x,0,7"
                // with "," gives ids 3 and 7, because non-numbers and non-positive values are
                // dropped.
                var idsString = model.Query.Split(model.Delimiter[0]);
                foreach (var idString in idsString)
                {

                    int id;
                    if (int.TryParse(idString, out id) && id > 0)
                    {
                        ids.Add(id);
                    }
                }
            }
            // An empty or fully invalid query still calls the service, with an empty id list.
            var regions = await holidayRegionService.GetRegionSuggestionsByIdsAsync(ids, cancellationToken);
            return Json(regions.Select(region => new { id = region.Id, data = region.Name }));
        }
        else
        {
            // Any other type is answered with HTTP 400 and the type in the message.
            throw new CustomHttpException(HttpStatusCode.BadRequest, "Unrecognized suggest type " + model.Type);
        }
    }

    [HttpGet]
    public async Task<ActionResult> HolidayRegionRefreshStatusAsync(int? bankHolidayRegionId, CancellationToken cancellationToken)
    {
        // The nullable region id goes to the service unchanged, and its status object is returned
        // as JSON.
        var result = await holidaySyncService.GetRegionRefreshStatusAsync(bankHolidayRegionId, cancellationToken);
        return Json(result);
    }
}
