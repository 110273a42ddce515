/*
 * Enriches a list of suggested solvers with availability data and then ranks them. It finds the
 * current user's time zone and builds fifteen local calendar intervals from the ticket's opening
 * hours, three per day over five working days. It then loads out-of-office, shift, event and
 * message data, and per-solver feature flags decide which of these parts are filled in. Repository
 * times come back in UTC and are converted to the user's zone first, so every later overlap test
 * compares local times. Each interval is coloured and scored per solver, and the summed points
 * drive the final order.
 */
using ShowAs = Mimerex.API.Common.Model.Database.CalendarEvent.ShowAs;
using Mimerex.API.SD.Model.SolverAvailability;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.WebApp.Mappers;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.API.Utils;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket;

public class SolversAvailabilityService : ISolversAvailabilityService
{
    private readonly ISolversAvailabilityRepository _solversAvailabilityRepository;
    private readonly IEntraService _entraService;
    private readonly ICurrentPersonService _currentPersonService;
    private readonly IPropertyRepository _propertyRepository;

    /// <summary>
    /// Together these give the 15 intervals that every calendar row holds. IntervalHours is used
    /// only when there are no opening hours, and then it cuts each day at 00:00, 08:00 and 16:00.
    /// </summary>
    private const int WorkingDaysCount = 5;
    private const int IntervalsPerDay = 3;          // exactly 3 intervals per day
    private const int IntervalHours = 8;            // 3x8 = 24h

    /// <summary>
    /// Points added to TimeToDueDateValue for each green or orange interval that has not yet ended.
    /// Red intervals add nothing, and the total is the first sort key, highest first.
    /// </summary>
    private const int GreenPoints = 2;
    private const int OrangePoints = 1;

    /// <summary>
    /// Ranks ShowAs values when picking the current event, and lower ranks win. A busy or
    /// working-elsewhere event is therefore shown over a tentative one, and a tentative one over a
    /// free one. Only these four values have a rank.
    /// </summary>
    private static readonly Dictionary<ShowAs, int> StatusOrder = new Dictionary<ShowAs, int>
    {
        [ShowAs.WorkingElsewhere] = 1,
        [ShowAs.Busy] = 1,
        [ShowAs.Tentative] = 2,
        [ShowAs.Free] = 3,
    };

    public SolversAvailabilityService(
        ISolversAvailabilityRepository solversAvailabilityRepository,
        IEntraService entraService,
        ICurrentPersonService currentPersonService,
        IPropertyRepository propertyRepository)
    {
        _solversAvailabilityRepository = solversAvailabilityRepository;
        _entraService = entraService;
        _currentPersonService = currentPersonService;
        _propertyRepository = propertyRepository;
    }

    /// <summary>
    /// Returns a new list of the same suggest objects, updated in place and reordered.
    /// </summary>
    public async Task<List<SuggestPersonModel>> GetAvailabilityInfoAsync(List<SuggestPersonModel> suggests, int? ticketId, CancellationToken cancellationToken)
    {
        // Null or empty input gives back a new empty list, not the argument.
        if (suggests == null || suggests.Count == 0)
            return new List<SuggestPersonModel>();

        var timeZone = GetUserTimeZone();
        var localNow = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);

        // The user's local midnight, expressed in UTC, is the lower bound for the repository
        // queries. Example: at 01:00 local on the 10th in UTC+2, this is 22:00 UTC on the 9th.
        var localTodayToUtc = TimeZoneInfo.ConvertTimeToUtc(localNow.Date, timeZone);

        var features = GetFeaturesEnabled(suggests);

        // Opening hours arrive in UTC and are shifted to the user's zone, so that
        // GetCalendarIntervals can split them on local day boundaries.
        var openingHours = await _solversAvailabilityRepository.GetOpeningHoursAsync(ticketId, localTodayToUtc, timeZone, WorkingDaysCount, cancellationToken);
        foreach (var interval in openingHours)
        {
            interval.Start = ToTimeZone(interval.Start.Value, timeZone);
            interval.End = ToTimeZone(interval.End.Value, timeZone);
        }
        var calendarIntervals = GetCalendarIntervals(openingHours, localNow.Date);

        var (outOfOfficeByPerson, shiftsByPerson, eventsByPerson, firstEventByPerson, ticketDueDate) = await GetCalendarInfoAsync(features, calendarIntervals, ticketId, localTodayToUtc, localNow, timeZone, cancellationToken);

        // Fetched once for all solvers and matched to each suggest by PersonId further below.
        var messageInfo = await _solversAvailabilityRepository.GetMessageInfoAsync(features, ticketId, cancellationToken);

        // Each suggest gets a fresh Availability. Suggests without DbInfo are skipped and keep
        // whatever Availability they already had.
        foreach (var suggest in suggests)
        {
            if (suggest.DbInfo == null)
                continue;

            // GetFeaturesEnabled adds one entry per suggest, so a match exists. With duplicate ids
            // the first entry is used.
            var solverFeature = features.FirstOrDefault(s => s.PersonId == suggest.Id);

            SetBasicInfo(suggest);

            // out of office
            outOfOfficeByPerson.TryGetValue(suggest.Id, out var oooInfo);
            // Out of office takes precedence over auto-replies for PresenceValue. All four bounds
            // end up in the local zone after mapping.
            if (oooInfo != null)
            {
                if (!string.IsNullOrEmpty(oooInfo.AutoRepliesMessage))
                    oooInfo.AutoRepliesMessage = HtmlUtils.StripHtml(oooInfo.AutoRepliesMessage);

                suggest.Availability.OutOfOfficeInfo = AvailabilityInfoMapper.ToOutOfOfficeInfoModel(oooInfo);
                suggest.Availability.OutOfOfficeInfo.OutOfOfficeStart = ToTimeZone(oooInfo.OutOfOfficeStart, timeZone);
                suggest.Availability.OutOfOfficeInfo.OutOfOfficeEnd = ToTimeZone(oooInfo.OutOfOfficeEnd, timeZone);
                suggest.Availability.OutOfOfficeInfo.AutoRepliesStart = ToTimeZone(suggest.Availability.OutOfOfficeInfo.AutoRepliesStart, timeZone);
                suggest.Availability.OutOfOfficeInfo.AutoRepliesEnd = ToTimeZone(suggest.Availability.OutOfOfficeInfo.AutoRepliesEnd, timeZone);

                if (oooInfo.OutOfOffice)
                    suggest.Availability.PresenceValue = AvailabilityInfoModel.PresenceStatus.OutOfOffice;
                else if (oooInfo.AutoReplies)
                    suggest.Availability.PresenceValue = AvailabilityInfoModel.PresenceStatus.AutoReplies;
            }

            // shift
            if (solverFeature.ShiftsEnabled)
            {
                // Shifts are sorted by start, so this picks the earliest shift not yet over: the
                // current one or the next one. The lookup yields an empty sequence for people
                // without shifts.
                var shiftInfo = shiftsByPerson[suggest.Id].FirstOrDefault(s => s.End > localNow);

                if (shiftInfo != null)
                {
                    suggest.Availability.ShiftInfo = AvailabilityInfoMapper.ToShiftInfoModel(shiftInfo);
                    suggest.Availability.ShiftInfo.OnShift = shiftInfo.Start < localNow;
                    // GetInDays compares calendar dates only. A shift that started yesterday gives
                    // InDays -1, and one starting the day after tomorrow gives 2.
                    suggest.Availability.ShiftInfo.StartToday = GetInDays(shiftInfo.Start, timeZone) == 0;
                    suggest.Availability.ShiftInfo.EndToday = GetInDays(shiftInfo.End, timeZone) == 0;
                    suggest.Availability.ShiftInfo.InDays = GetInDays(shiftInfo.Start, timeZone);
                }
            }

            // event
            if (solverFeature.CalendarEnabled)
            {
                // The stored value can be null when the person has events but none is running now.
                firstEventByPerson.TryGetValue(suggest.Id, out var eventInfo);
                if (eventInfo != null)
                {
                    suggest.Availability.EventInfo = AvailabilityInfoMapper.ToEventInfoModel(eventInfo);
                    suggest.Availability.EventInfo.StartToday = GetInDays(eventInfo.Start, timeZone) == 0;
                    // One tick is taken off the end, so an event ending exactly at the next
                    // midnight still counts as ending today.
                    suggest.Availability.EventInfo.EndToday = GetInDays(eventInfo.End?.AddTicks(-1), timeZone) == 0;
                }
            }

            // calendar info
            if (solverFeature.ShiftsEnabled || solverFeature.CalendarEnabled)
            {
                // Builds one CalendarInfoModel per calendar interval, 15 in all.
                suggest.Availability.CalendarInfo = new List<AvailabilityInfoModel.CalendarInfoModel>();

                foreach (var interval in calendarIntervals)
                {
                    // For empty intervals Start and End are null, so every lifted comparison below
                    // is false. Such intervals collect no shifts, events, out-of-office data or
                    // due date.
                    var dayStart = interval.Start?.Date;
                    var dayEnd = interval.Start?.Date.AddDays(1);

                    var shifts = shiftsByPerson[suggest.Id]
                        .Where(s => s.Start < interval.End && s.End > interval.Start)
                        .Select(s => AvailabilityInfoMapper.ToShiftInfoModel(s))
                        .ToList();
                    foreach (var shift in shifts)
                    {
                        // Here StartToday means the item starts after this day's midnight, and
                        // EndToday means it ends before the next midnight. A shift starting
                        // exactly at midnight gets StartToday false.
                        shift.StartToday = shift.Start > dayStart;
                        shift.EndToday = shift.End < dayEnd;
                    }

                    // An event with no end counts as still running, so it overlaps every interval
                    // after its start.
                    var events = eventsByPerson[suggest.Id]
                        .Where(e => (e.Start < interval.End && (e.End > interval.Start || e.End == null)))
                        .Select(e => AvailabilityInfoMapper.ToEventInfoModel(e))
                        .ToList();
                    foreach (var ev in events)
                    {
                        ev.StartToday = ev.Start > dayStart;
                        ev.EndToday = ev.End < dayEnd;
                    }

                    // The per-interval copy gets out-of-office or auto-reply bounds only when the
                    // flag is set and the period overlaps this interval. Otherwise those bounds
                    // stay unset, which keeps the red test below from matching.
                    var outOfOffice = suggest.Availability.OutOfOfficeInfo;
                    var calendarOutOfOffice = new AvailabilityInfoModel.OutOfOfficeInfoModel();
                    if (outOfOffice?.OutOfOffice == true &&
                        outOfOffice.OutOfOfficeStart < interval.End &&
                        (outOfOffice.OutOfOfficeEnd > interval.Start || outOfOffice.OutOfOfficeEnd == null))
                    {
                        calendarOutOfOffice.OutOfOffice = outOfOffice.OutOfOffice;
                        calendarOutOfOffice.OutOfOfficeStart = outOfOffice.OutOfOfficeStart;
                        calendarOutOfOffice.OutOfOfficeStartToday = outOfOffice.OutOfOfficeStart > dayStart;
                        calendarOutOfOffice.OutOfOfficeEnd = outOfOffice.OutOfOfficeEnd;
                        calendarOutOfOffice.OutOfOfficeEndToday = outOfOffice.OutOfOfficeEnd < dayEnd;
                    }
                    if (outOfOffice?.AutoReplies == true &&
                        outOfOffice.AutoRepliesStart < interval.End &&
                        (outOfOffice.AutoRepliesEnd > interval.Start || outOfOffice.AutoRepliesEnd == null))
                    {
                        calendarOutOfOffice.AutoReplies = outOfOffice.AutoReplies;
                        calendarOutOfOffice.AutoRepliesStart = outOfOffice.AutoRepliesStart;
                        calendarOutOfOffice.AutoRepliesStartToday = outOfOffice.AutoRepliesStart > dayStart;
                        calendarOutOfOffice.AutoRepliesEnd = outOfOffice.AutoRepliesEnd;
                        calendarOutOfOffice.AutoRepliesEndToday = outOfOffice.AutoRepliesEnd < dayEnd;
                    }
                    // Status, the sync flag and the message are copied whenever the solver has
                    // out-of-office data, overlapping or not.
                    if (outOfOffice != null)
                    {
                        calendarOutOfOffice.Status = outOfOffice.Status;
                        calendarOutOfOffice.SyncAvailability = outOfOffice.SyncAvailability;
                        calendarOutOfOffice.AutoRepliesMessage = outOfOffice.AutoRepliesMessage;
                    }

                    var day = new AvailabilityInfoModel.CalendarInfoModel
                    {
                        Start = interval.Start,
                        End = interval.End,
                        IsEmpty = interval.IsEmpty,
                        ShiftsEnabled = solverFeature.ShiftsEnabled,
                        Shifts = shifts.OrderBy(s => s.Start),
                        Events = events.OrderBy(e => e.Start),
                        OutOfOffice = calendarOutOfOffice
                    };
                    // The due date is attached only when it falls strictly inside the interval. A
                    // due date lying exactly on a boundary is attached to neither neighbouring
                    // interval.
                    day.TicketDueDate = ticketDueDate > interval.Start && ticketDueDate < interval.End
                        ? ticketDueDate
                        : null;

                    suggest.Availability.CalendarInfo.Add(day);
                }

                // Colour rules run in the order red, orange, green, and the first match wins. An
                // interval matching none of them, such as one without a shift while shifts are
                // enabled, keeps its default colour and earns nothing.
                foreach (var day in suggest.Availability.CalendarInfo)
                {
                    // Out of office or auto-replies overlapping the interval, or a busy or
                    // working-elsewhere event, make it red and worth no points. An open-ended
                    // out of office or auto-reply counts as overlapping.
                    if ((day.OutOfOffice?.OutOfOfficeStart < day.End && (day.OutOfOffice?.OutOfOfficeEnd > day.Start || day.OutOfOffice?.OutOfOfficeEnd == null)) ||
                        (day.OutOfOffice?.AutoRepliesStart < day.End && (day.OutOfOffice?.AutoRepliesEnd > day.Start || day.OutOfOffice?.AutoRepliesEnd == null)) ||
                        day.Events.Any(e => e.ShowAs == ShowAs.WorkingElsewhere || e.ShowAs == ShowAs.Busy))
                    {
                        day.Color = CalendarColor.Red;
                        continue;
                    }

                    if (day.Events.Any(e => e.ShowAs == ShowAs.Tentative))
                    {
                        day.Color = CalendarColor.Orange;
                        // Points count only for intervals that have not ended. When a due date is
                        // set and still ahead, they count only for intervals ending before it.
                        // Example: with a due date of 14:00 tomorrow, tomorrow's 08:00-16:00
                        // interval earns nothing, but one ending at 08:00 does.
                        if (day.End > localNow)
                        {
                            if (ticketDueDate != null && !(day.End < ticketDueDate || ticketDueDate < localNow))
                                continue;
                            suggest.Availability.TimeToDueDateValue += OrangePoints;
                        }
                        continue;
                    }

                    // Without the shifts feature, every interval that reaches this test is green.
                    // Example: calendar only, no events, no due date, no opening hours, and it is
                    // 10:00 on day one. The 00:00-08:00 interval has ended, and the other 14 add 2
                    // each, for 28.
                    if (day.Shifts.Any() || !solverFeature.ShiftsEnabled)
                    {
                        day.Color = CalendarColor.Green;
                        if (day.End > localNow)
                        {
                            if (ticketDueDate != null && !(day.End < ticketDueDate || ticketDueDate < localNow))
                                continue;
                            suggest.Availability.TimeToDueDateValue += GreenPoints;
                        }
                        continue;
                    }
                }
            }

            // Message info is filled in for every suggest the repository returned it for, whatever
            // the feature flags say. Its HTML is stripped first.
            var messageSuggest = messageInfo.FirstOrDefault(i => i.PersonId == suggest.Id);
            if (messageSuggest != null)
            {
                if (!string.IsNullOrEmpty(messageSuggest.AutoRepliesMessage))
                    messageSuggest.AutoRepliesMessage = HtmlUtils.StripHtml(messageSuggest.AutoRepliesMessage);

                suggest.Availability.MessageInfo = AvailabilityInfoMapper.ToOutOfOfficeInfoModel(messageSuggest);
            }
        }

        // Sort order is most points first, then ascending PresenceValue, overdue tickets, total
        // tickets and name.
        var regular = suggests
            .Where(s => string.IsNullOrEmpty(s.Section))
            .OrderByDescending(s => s.Availability.TimeToDueDateValue)
            .ThenBy(s => s.Availability.PresenceValue)
            .ThenBy(s => s.Availability.TicketsOverdue)
            .ThenBy(s => s.Availability.TicketsTotal)
            .ThenBy(s => s.Name)
            .ToList();

        // Exceptional suggests without DbInfo keep their input order and sit between the regular
        // suggests and the exceptional ones that have info. Suggests whose Section is neither
        // empty nor "exceptional" are left out of the result.
        var noInfo = suggests
            .Where(s => s.Section == "exceptional" && s.DbInfo == null)
            .ToList();

        var exceptionalWithInfo = suggests
            .Where(s => s.Section == "exceptional" && s.DbInfo != null)
            .OrderByDescending(s => s.Availability.TimeToDueDateValue)
            .ThenBy(s => s.Availability.PresenceValue)
            .ThenBy(s => s.Availability.TicketsOverdue)
            .ThenBy(s => s.Availability.TicketsTotal)
            .ThenBy(s => s.Name)
            .ToList();

        var result = new List<SuggestPersonModel>(regular.Count + noInfo.Count + exceptionalWithInfo.Count);
        result.AddRange(regular);
        result.AddRange(noInfo);
        result.AddRange(exceptionalWithInfo);

        return result;
    }

    /// <summary>
    /// Returns one flag record per suggest, in tenant-group order. Entra settings are read once per
    /// tenant. A feature counts as on only when it is enabled and MissingRights reports nothing
    /// missing.
    /// </summary>
    private List<SolverFeatureFlagsModel> GetFeaturesEnabled(List<SuggestPersonModel> suggests)
    {
        var features = new List<SolverFeatureFlagsModel>(suggests.Count);

        var groupedByTenant = suggests
            .GroupBy(s => s.TenantId, s => s.Id);

        foreach (var group in groupedByTenant)
        {
            if (group.Key == null)
            {
                // A suggest without a tenant has every feature turned off.
                features.AddRange(group.Select(personId => new SolverFeatureFlagsModel
                {
                    PersonId = personId,
                    AutoRepliesEnabled = false,
                    CalendarEnabled = false,
                    ShiftsEnabled = false
                }));
                continue;
            }

            var entraSettings = _entraService.GetSettingsById(group.Key.Value);

            var autoRepliesFeature = _entraService.CreateFeatureModel<AutoRepliesFeatureModel>(entraSettings);
            var calendarFeature = _entraService.CreateFeatureModel<CalendarFeatureModel>(entraSettings);
            var shiftsFeature = _entraService.CreateFeatureModel<ShiftsFeatureModel>(entraSettings);

            var isAutoRepliesFeatureEnabled = autoRepliesFeature?.IsEnabled == true && !_entraService.MissingRights(autoRepliesFeature);
            var isCalendarFeatureEnabled = calendarFeature?.IsEnabled == true && !_entraService.MissingRights(calendarFeature);
            var isShiftsFeatureEnabled = shiftsFeature?.IsEnabled == true && !_entraService.MissingRights(shiftsFeature);

            features.AddRange(group.Select(personId => new SolverFeatureFlagsModel
            {
                PersonId = personId,
                AutoRepliesEnabled = isAutoRepliesFeatureEnabled,
                CalendarEnabled = isCalendarFeatureEnabled,
                ShiftsEnabled = isShiftsFeatureEnabled
            }));
        }

        return features;
    }

    /// <summary>
    /// Loads out-of-office data, shifts, events and the ticket due date in one repository call. It
    /// converts all of them to local time and indexes them by person.
    /// </summary>
    private async Task<(Dictionary<int, OutOfOfficeInfoModel> outOfOffice,
                        ILookup<int, ShiftInfoModel> shifts,
                        ILookup<int, EventInfoModel> events,
                        Dictionary<int, EventInfoModel> firstEvent,
                        DateTime? ticketDueDate)>
        GetCalendarInfoAsync(
            List<SolverFeatureFlagsModel> solvers,
            List<DateTimeRangeModel> calendarIntervals,
            int? ticketId,
            DateTime localTodayToUtc,
            DateTime localNow,
            TimeZoneInfo timeZone,
            CancellationToken cancellationToken)
    {
        // These empty defaults are all replaced once the repository call returns.
        var outOfOffice = new Dictionary<int, OutOfOfficeInfoModel>();
        var shifts = Enumerable.Empty<ShiftInfoModel>().ToLookup(s => s.PersonId);
        var events = Enumerable.Empty<EventInfoModel>().ToLookup(e => e.PersonId);
        var firstEvent = new Dictionary<int, EventInfoModel>();

        // Every day contributes exactly three intervals, so the third-from-last one opens the
        // fifth day. The midnight after that day, in UTC, goes to the repository with
        // localTodayToUtc. Example: for days 10 to 14, this is 00:00 local on the 15th.
        var fromUtc = TimeZoneInfo.ConvertTimeToUtc(calendarIntervals[calendarIntervals.Count - 3].Start.Value.Date.AddDays(1), timeZone);

        var calendarInfo = await _solversAvailabilityRepository.GetCalendarInfoAsync(solvers, ticketId, localTodayToUtc, fromUtc, cancellationToken);

        foreach (var shift in calendarInfo.Shifts)
        {
            shift.Start = ToTimeZone(shift.Start, timeZone);
            shift.End = ToTimeZone(shift.End, timeZone);
        }
        foreach (var e in calendarInfo.Events)
        {
            e.Start = ToTimeZone(e.Start, timeZone);
            e.End = ToTimeZone(e.End, timeZone);
        }
        calendarInfo.TicketDueDate = ToTimeZone(calendarInfo.TicketDueDate, timeZone);

        outOfOffice = calendarInfo.OutOfOffice.ToDictionary(i => i.PersonId, i => i);
        // Sorting by start before building the lookups keeps each person's shifts and events in
        // time order. The shift pick in GetAvailabilityInfoAsync relies on that order.
        shifts = calendarInfo.Shifts
            .OrderBy(s => s.Start)
            .ToLookup(s => s.PersonId);
        events = calendarInfo.Events
            .OrderBy(s => s.Start)
            .ToLookup(e => e.PersonId);
        // For each person with events, keeps the running event with the lowest StatusOrder rank,
        // where running means it starts at or before now and ends at or after now. OrderBy is
        // stable, so ties go to the earliest start. Events with no end are never picked here.
        firstEvent = events.ToDictionary(g => g.Key, g => g
            .Where(e => e.Start <= localNow && e.End >= localNow)  // current event
            .OrderBy(e => StatusOrder[e.ShowAs])
            .FirstOrDefault()
        );

        return (outOfOffice, shifts, events, firstEvent, calendarInfo.TicketDueDate);
    }

    /// <summary>
    /// Replaces Availability with a fresh model, so nothing carries over from earlier values. Blank
    /// solver info becomes null, and DbInfo must not be null.
    /// </summary>
    private static void SetBasicInfo(SuggestPersonModel suggest)
    {
        suggest.Availability = new AvailabilityInfoModel
        {
            SolverInfo = !string.IsNullOrWhiteSpace(suggest.DbInfo.SolverInfo)
                            ? suggest.DbInfo.SolverInfo
                            : null,
            TicketsTotal = suggest.DbInfo.TicketsTotal,
            TicketsOverdue = suggest.DbInfo.TicketsOverdue,
        };
    }

    /// <summary>
    /// Counts whole calendar days from today in the given zone to the date's day. The date must
    /// already be local, and null stays null.
    /// </summary>
    private static int? GetInDays(DateTime? date, TimeZoneInfo timeZone)
    {
        if (!date.HasValue)
            return null;

        var day = date.Value.Date;
        var today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone).Date;
        return (int)(day - today).TotalDays;
    }

    /// <summary>
    /// Uses the current person's time zone id, or the DefaultTimeZone property when that id is
    /// empty. FindSystemTimeZoneById throws if the host does not know the id.
    /// </summary>
    private TimeZoneInfo GetUserTimeZone()
    {
        var currentPerson = _currentPersonService.GetCurrentPerson();
        var userTimeZone = !string.IsNullOrEmpty(currentPerson.TimeZone) ? currentPerson.TimeZone : _propertyRepository.DefaultTimeZone.Value;
        return TimeZoneInfo.FindSystemTimeZoneById(userTimeZone);
    }

    /// <summary>
    /// Always returns WorkingDaysCount times IntervalsPerDay entries, three for each day.
    /// </summary>
    private static List<DateTimeRangeModel> GetCalendarIntervals(IEnumerable<DateTimeRangeModel> openingHours, DateTime localToday)
    {
        const int totalIntervals = WorkingDaysCount * IntervalsPerDay;

        var result = new List<DateTimeRangeModel>(totalIntervals);
        var day = localToday;

        if (openingHours == null || !openingHours.Any())
        {
            while (result.Count < totalIntervals)
            {
                for (int j = 0; j < IntervalsPerDay; j++)
                {
                    result.Add(new DateTimeRangeModel
                    {
                        Start = day.AddHours(j * IntervalHours),
                        End = day.AddHours((j + 1) * IntervalHours)
                    });
                }
                day = day.AddDays(1);
            }
        }
        else
        {
            // Walks forward from today and skips days that no opening range touches, so closed
            // days do not use up any of the five slots. When no range ends after the current day,
            // the search stops and that slot becomes three empty intervals.
            for (int i = 0; i < WorkingDaysCount; i++)
            {
                IEnumerable<DateTimeRangeModel> matching = Array.Empty<DateTimeRangeModel>();
                DateTime dayNext;
                while (true)
                {
                    dayNext = day.AddDays(1);
                    // matching is a deferred query that captures day and dayNext. GetDayIntervals
                    // enumerates it into copies before day moves on, so the filter still sees the
                    // right day.
                    matching = openingHours.Where(oh => oh.Start < dayNext && oh.End > day);
                    if (matching.Any())
                        break;

                    if (!openingHours.Any(oh => oh.End > day))
                        break;

                    day = dayNext;
                };

                var dayIntervals = GetDayIntervals(matching, day, dayNext);
                result.AddRange(dayIntervals);
                day = dayNext;
            }
        }

        return result;
    }

    /// <summary>
    /// Turns one day's opening ranges into exactly three intervals, or three empty ones when there
    /// are no ranges.
    /// </summary>
    private static List<DateTimeRangeModel> GetDayIntervals(IEnumerable<DateTimeRangeModel> intervals, DateTime day, DateTime dayNext)
    {
        var result = new List<DateTimeRangeModel>(3);

        if (intervals == null || !intervals.Any())
        {
            for (int i = 0; i < 3; i++)
                result.Add(new DateTimeRangeModel { IsEmpty = true });

            return result;
        }

        // The ranges are copied, so clipping leaves the source opening hours untouched. A range
        // crossing midnight is cut back to this day.
        var copy = intervals
            .Select(i => new DateTimeRangeModel
            {
                Start = i.Start,
                End = i.End
            })
            .ToList();

        foreach (var interval in copy)
        {
            if (interval.Start < day)
                interval.Start = day;

            if (interval.End > dayNext)
                interval.End = dayNext;
        }

        copy = copy
            .Where(i => i.Start != null && i.End != null && i.Start < i.End)
            .OrderBy(i => i.Start)
            .ToList();

        // With too few ranges, the longest range of at least two hours is split into whole-hour
        // parts until three exist or nothing can be split, and empty intervals fill the rest.
        // Example: 09:00-17:00 alone becomes 09-12, 12-15 and 15-17. 09:00-11:00 becomes 09-10 and
        // 10-11 plus one empty interval.
        if (copy.Count < IntervalsPerDay)
        {
            while (copy.Count < IntervalsPerDay)
            {
                int longestIndex = GetLongestSplittableIndex(copy);
                if (longestIndex < 0)
                    break;

                // parts is capped both by what is still needed to reach three and by the whole
                // hours available, so the count never goes above three.
                int parts = Math.Min(IntervalsPerDay - copy.Count + 1, (int)copy[longestIndex].Length.Value.TotalHours);
                var split = SplitInterval(copy[longestIndex], parts);

                copy.RemoveAt(longestIndex);
                copy.InsertRange(longestIndex, split);
            }

            result.AddRange(copy);

            while (result.Count < IntervalsPerDay)
                result.Add(new DateTimeRangeModel { IsEmpty = true });
        }
        else
        {
            // Three or more ranges are grouped in order into three buckets, with the first r
            // buckets holding one extra range. Each bucket spans from its first start to its last
            // end, gaps included. Example: four ranges give buckets of 2, 1 and 1.
            int q = copy.Count / IntervalsPerDay;
            int r = copy.Count % IntervalsPerDay;

            int index = 0;
            for (int i = 0; i < IntervalsPerDay; i++)
            {
                int count = q + (i < r ? 1 : 0);

                result.Add(new DateTimeRangeModel
                {
                    Start = copy[index].Start,
                    End = copy[index + count - 1].End
                });

                index += count;
            }
        }

        return result;
    }

    /// <summary>
    /// Gives the index of the longest interval lasting at least two hours, or -1 if there is none.
    /// Because the test uses &gt;=, the later interval wins on equal lengths.
    /// </summary>
    private static int GetLongestSplittableIndex(List<DateTimeRangeModel> intervals)
    {
        int index = -1;
        TimeSpan longest = TimeSpan.FromHours(2);

        for (int i = 0; i < intervals.Count; i++)
        {
            if (intervals[i].Length >= longest)
            {
                longest = intervals[i].Length.Value;
                index = i;
            }
        }

        return index;
    }

    /// <summary>
    /// Splits by whole hours: each part gets q hours and the first r parts get one more. The last
    /// part ends at the original End, so leftover minutes land there. Example: 8h30 in three parts
    /// gives 3h, 3h and 2h30.
    /// </summary>
    private static List<DateTimeRangeModel> SplitInterval(DateTimeRangeModel interval, int parts)
    {
        int totalHours = (int)interval.Length.Value.TotalHours;
        int q = totalHours / parts;
        int r = totalHours % parts;

        var result = new List<DateTimeRangeModel>(parts);
        DateTime start = interval.Start.Value;

        for (int i = 0; i < parts; i++)
        {
            var end = i == parts - 1 ? interval.End.Value : start.AddHours(q + (i < r ? 1 : 0));

            result.Add(new DateTimeRangeModel
            {
                Start = start,
                End = end
            });

            start = end;
        }

        return result;
    }

    /// <summary>
    /// Treats the value as UTC whatever its Kind and converts it to the given zone. Null stays
    /// null.
    /// </summary>
    private static DateTime? ToTimeZone(DateTime? utc, TimeZoneInfo timeZone)
    {
        return utc.HasValue
            ? TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc), timeZone)
            : null;
    }
}
