/*
 * Reads and writes the Microsoft 365 availability data kept per person: automatic replies
 * settings, calendar events with their delta link, Teams shifts, usage counts, and the views
 * callers read back. Writes are upserts keyed by person, and by Graph event or shift id within the
 * person's Calendar or TeamsSchedule row, which the upserts create on first use. The delete
 * methods remove what a sync no longer reports or what is too old. The two last-updated stamps and
 * the delta link record how far a sync got. SetOooByAutoRepliesAsync reads what
 * UpdateAutoRepliesAsync stored, so it must run after it to reflect new settings.
 */
using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model.SolverAvailability;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Repository;

/// <summary>
/// Solvers' availability synchronized from Microsoft 365: automatic replies and sync times
/// (tPersonNotificationSetting), calendars (Calendar, CalendarEvent, tCalendarDeltaLink) and Teams
/// shifts (TeamsSchedule, TeamsShift). A person synchronizes automatic replies when the profile
/// value OutOfOfficeOutlookSyncEnabled is 1 and the person's Entra tenant has the feature on.
/// </summary>
internal class SolversAvailabilityRepository(IDbContext dbContext) : RepositoryBase(dbContext), ISolversAvailabilityRepository
{
    private const string AutoRepliesProfileKey = "OutOfOfficeOutlookSyncEnabled";

    /// <summary>Events and shifts that ended longer ago than this are deleted.</summary>
    private const int KeepDays = 30;

    /// <summary>
    /// One row per person from GetPersonsSolverTeamAsync's second query. Settings and delta link
    /// are left-joined, so their columns are null when the person has no such row.
    /// </summary>
    private class AvailabilityRow
    {
        public int PersonId { get; set; }
        public DateTime? CalendarLastUpdated { get; set; }
        public string? DeltaLink { get; set; }
        public DateTime? DeltaStart { get; set; }
        public DateTime? DeltaEnd { get; set; }
        public DateTime? ShiftsLastUpdated { get; set; }
    }

    /// <summary>
    /// A person's out-of-office fields with the left-joined automatic replies settings, read by
    /// GetMessageInfoAsync. The settings columns are null when the person has no
    /// tPersonNotificationSetting row.
    /// </summary>
    private class MessageInfoRow
    {
        public int PersonId { get; set; }
        public bool IsOutOfOffice { get; set; }
        public DateTime? OutOfOfficeSince { get; set; }
        public DateTime? OutOfOfficeUntil { get; set; }
        /// <summary>
        /// The int value of AutomaticRepliesStatus.Status. GetMessageInfoAsync reads null as
        /// Disabled.
        /// </summary>
        public int? AutoRepliesStatusId { get; set; }
        public DateTime? AutoRepliesStart { get; set; }
        public DateTime? AutoRepliesEnd { get; set; }
        public string? AutoRepliesMessage { get; set; }
    }

    /// <summary>
    /// Persons of one Entra tenant who are not removed and whose profile value is 1. The tenant's
    /// own AutomaticReplies switch is not checked here, unlike in
    /// GetNumberOfAutoRepliesUsersEnabledAsync.
    /// </summary>
    public async Task<IEnumerable<tPerson>> GetPersonsWithAutoRepliesEnabledAsync(int tenantId, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        return await scope.Connection.QueryAsync<tPerson>(new CommandDefinition(@"
SELECT P.* FROM tPerson P
WHERE P.AzureAdTenantId = @tenantId AND P.dPersonRemoved IS NULL
  AND EXISTS (SELECT 1 FROM ProfileValue PV WHERE PV.PersonId = P.iPersonId AND PV.ValueName = @profileKey AND PV.IntValue = 1)",
            new { tenantId, profileKey = AutoRepliesProfileKey }, scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task UpdateAutoRepliesAsync(int personId, AutomaticRepliesSettingModel setting, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"
UPDATE tPersonNotificationSetting SET AutoRepliesStatusId = @status, AutoRepliesMessage = @message, AutoRepliesStart = @start, AutoRepliesEnd = @end
WHERE PersonId = @personId;
IF @@ROWCOUNT = 0
    INSERT tPersonNotificationSetting (PersonId, AutoRepliesStatusId, AutoRepliesMessage, AutoRepliesStart, AutoRepliesEnd)
    VALUES (@personId, @status, @message, @start, @end);",
            new { personId, status = (int)setting.Status, message = setting.InternalReplyMessageHtml, start = setting.ScheduledStart, end = setting.ScheduledEnd },
            scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Takes the person's out-of-office state from the stored automatic replies: always on sets
    /// the flag, a schedule sets the range (the flag while now is inside it), off clears both.
    /// </summary>
    public async Task SetOooByAutoRepliesAsync(int personId, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        // The inner join leaves a person without a settings row unchanged. Example: status
        // Scheduled with a start an hour ago and no end sets IsOutOfOffice to 1, OutOfOfficeSince
        // to that start and OutOfOfficeUntil to null. Once a stored end has passed, the next call
        // sets the flag to 0 but keeps the range. Times are compared with GETUTCDATE, so stored
        // times are read as UTC.
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"
UPDATE P SET
    IsOutOfOffice = CASE WHEN S.AutoRepliesStatusId = @alwaysEnabled THEN 1
                         WHEN S.AutoRepliesStatusId = @scheduled AND (S.AutoRepliesStart IS NULL OR S.AutoRepliesStart <= GETUTCDATE()) AND (S.AutoRepliesEnd IS NULL OR S.AutoRepliesEnd > GETUTCDATE()) THEN 1
                         ELSE 0 END,
    OutOfOfficeSince = CASE WHEN S.AutoRepliesStatusId = @scheduled THEN S.AutoRepliesStart ELSE NULL END,
    OutOfOfficeUntil = CASE WHEN S.AutoRepliesStatusId = @scheduled THEN S.AutoRepliesEnd ELSE NULL END
FROM tPerson P JOIN tPersonNotificationSetting S ON S.PersonId = P.iPersonId
WHERE P.iPersonId = @personId",
            new { personId, alwaysEnabled = (int)AutomaticRepliesStatus.Status.AlwaysEnabled, scheduled = (int)AutomaticRepliesStatus.Status.Scheduled },
            scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// The tenant's persons on any section's solver team, with their calendar and shift sync state.
    /// </summary>
    public async Task<IEnumerable<SolverAvailabilityModel>> GetPersonsSolverTeamAsync(int tenantId, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        // Solver team members are persons listed in vHdSectionSolver for any section; removed
        // persons are skipped.
        var persons = (await scope.Connection.QueryAsync<tPerson>(new CommandDefinition(@"
SELECT P.* FROM tPerson P
WHERE P.AzureAdTenantId = @tenantId AND P.dPersonRemoved IS NULL
  AND EXISTS (SELECT 1 FROM vHdSectionSolver S WHERE S.liHdSectionSolverPersonId = P.iPersonId)",
            new { tenantId }, scope.Transaction, cancellationToken: cancellationToken))).ToList();

        var ids = persons.Select(p => p.iPersonId).ToList();
        // Sync state is read in a second query, keyed by person id. The query is skipped when the
        // first one found no one.
        var rows = ids.Count == 0 ? new Dictionary<int, AvailabilityRow>() : (await scope.Connection.QueryAsync<AvailabilityRow>(new CommandDefinition(@"
SELECT P.iPersonId AS PersonId, S.CalendarLastUpdated, D.DeltaLink, D.DeltaStart, D.DeltaEnd, S.ShiftsLastUpdated
FROM tPerson P
LEFT JOIN tPersonNotificationSetting S ON S.PersonId = P.iPersonId
LEFT JOIN tCalendarDeltaLink D ON D.PersonId = P.iPersonId
WHERE P.iPersonId IN @ids",
            new { ids }, scope.Transaction, cancellationToken: cancellationToken))).ToDictionary(r => r.PersonId);

        return persons.Select(p =>
        {
            // r stays null when the person has no row, so every availability value becomes null
            // through the null-conditional reads.
            rows.TryGetValue(p.iPersonId, out var r);
            return new SolverAvailabilityModel
            {
                Person = p,
                Availability = new SolverAvailabilityModel.AvailabilityModel(r?.CalendarLastUpdated, r?.DeltaLink, r?.DeltaStart, r?.DeltaEnd, r?.ShiftsLastUpdated),
            };
        }).ToList();
    }

    /// <summary>
    /// Creates the person's Calendar row on first use, taking its id from SCOPE_IDENTITY, then
    /// matches the event by calendar and Graph event id. A missing start becomes now in UTC. A
    /// missing end becomes the start, or now, so an event with neither time is stored as
    /// zero-length at the time of the call.
    /// </summary>
    public async Task UpsertCalendarEventAsync(int personId, CalendarEventModel calendarEvent, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"
DECLARE @calendarId int = (SELECT TOP 1 Id FROM Calendar WHERE PersonId = @personId);
IF @calendarId IS NULL
BEGIN
    INSERT Calendar (PersonId) VALUES (@personId);
    SET @calendarId = SCOPE_IDENTITY();
END;
UPDATE CalendarEvent SET GraphSeriesMasterId = @seriesMasterId, [Start] = @start, [End] = @end, ShowAsId = @showAs, IsAllDay = @isAllDay
WHERE CalendarId = @calendarId AND GraphEventId = @eventId;
IF @@ROWCOUNT = 0
    INSERT CalendarEvent (CalendarId, GraphEventId, GraphSeriesMasterId, [Start], [End], ShowAsId, IsAllDay)
    VALUES (@calendarId, @eventId, @seriesMasterId, @start, @end, @showAs, @isAllDay);",
            new
            {
                personId,
                eventId = calendarEvent.GraphEventId,
                seriesMasterId = calendarEvent.GraphSeriesMasterId,
                start = calendarEvent.Start ?? DateTime.UtcNow,
                end = calendarEvent.End ?? calendarEvent.Start ?? DateTime.UtcNow,
                showAs = (byte)calendarEvent.ShowAsId,
                isAllDay = calendarEvent.IsAllDay,
            }, scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task UpdateCalendarLastUpdatedAsync(int personId, CancellationToken cancellationToken)
    {
        await UpdateLastUpdatedAsync(personId, "CalendarLastUpdated", cancellationToken);
    }

    public async Task UpdateShiftsLastUpdatedAsync(int personId, CancellationToken cancellationToken)
    {
        await UpdateLastUpdatedAsync(personId, "ShiftsLastUpdated", cancellationToken);
    }

    /// <summary>
    /// Sets the named column to GETUTCDATE with the same update-then-insert upsert. The column name
    /// is spliced into the SQL text rather than sent as a parameter, because SQL Server cannot
    /// parameterize a column name.
    /// </summary>
    private async Task UpdateLastUpdatedAsync(int personId, string column, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition($@"
UPDATE tPersonNotificationSetting SET {column} = GETUTCDATE() WHERE PersonId = @personId;
IF @@ROWCOUNT = 0
    INSERT tPersonNotificationSetting (PersonId, {column}) VALUES (@personId, GETUTCDATE());",
            new { personId }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// A null start and end keep the window stored with the last full read.
    /// </summary>
    public async Task UpdateDeltaLinkAsync(int personId, string deltaLink, DateTime? deltaStart, DateTime? deltaEnd, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        // ISNULL keeps the stored window when a bound is null. On a first insert, however, a null
        // bound is stored as null. Example: a later call with null start and end replaces only the
        // link.
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"
UPDATE tCalendarDeltaLink SET DeltaLink = @deltaLink, DeltaStart = ISNULL(@deltaStart, DeltaStart), DeltaEnd = ISNULL(@deltaEnd, DeltaEnd)
WHERE PersonId = @personId;
IF @@ROWCOUNT = 0
    INSERT tCalendarDeltaLink (PersonId, DeltaLink, DeltaStart, DeltaEnd) VALUES (@personId, @deltaLink, @deltaStart, @deltaEnd);",
            new { personId, deltaLink, deltaStart, deltaEnd }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Deletes the person's events with the given ids (those the delta reported removed).
    /// </summary>
    public async Task DeleteInvalidEventsAsync(int personId, List<string> eventIds, CancellationToken cancellationToken)
    {
        // A null or empty list deletes nothing, and the database is not called.
        if (eventIds == null || eventIds.Count == 0)
            return;

        using var scope = dbContext.GetScope();
        // The join to Calendar limits the delete to this person's events, so the same Graph id
        // under another person is untouched.
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"
DELETE E FROM CalendarEvent E JOIN Calendar C ON C.Id = E.CalendarId
WHERE C.PersonId = @personId AND E.GraphEventId IN @eventIds",
            new { personId, eventIds }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Deletes the person's events inside the window whose ids are not in the keep list.
    /// </summary>
    public async Task DeleteInvalidEventsAsync(int personId, List<string> eventIds, DateTime start, DateTime end, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        // A null keep list is treated as empty.
        var keep = eventIds ?? new List<string>();
        // An empty keep list drops the NOT IN filter, so every event of the person overlapping the
        // window is deleted. Overlap means End > start and Start < end, so an event ending exactly
        // at start is kept. With a keep list, events without a Graph id are deleted too, because
        // NOT IN alone never matches a null.
        await scope.Connection.ExecuteAsync(new CommandDefinition($@"
DELETE E FROM CalendarEvent E JOIN Calendar C ON C.Id = E.CalendarId
WHERE C.PersonId = @personId AND E.[End] > @start AND E.[Start] < @end
  {(keep.Count > 0 ? "AND (E.GraphEventId IS NULL OR E.GraphEventId NOT IN @keep)" : "")}",
            new { personId, start, end, keep }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Deletes the occurrences of the series that are not in the keep list.
    /// </summary>
    public async Task DeleteInvalidSeriesEventsAsync(int personId, string seriesMasterId, List<string> eventIds, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        var keep = eventIds ?? new List<string>();
        // Uses the same keep rule as the windowed delete, limited to events carrying this series
        // master id. With no keep list, all of them are deleted.
        await scope.Connection.ExecuteAsync(new CommandDefinition($@"
DELETE E FROM CalendarEvent E JOIN Calendar C ON C.Id = E.CalendarId
WHERE C.PersonId = @personId AND E.GraphSeriesMasterId = @seriesMasterId
  {(keep.Count > 0 ? "AND (E.GraphEventId IS NULL OR E.GraphEventId NOT IN @keep)" : "")}",
            new { personId, seriesMasterId, keep }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Purges events of all persons at once. Example: an event that ended 31 days before now is
    /// deleted, and one that ended 29 days before now is kept.
    /// </summary>
    public async Task DeleteOldEventsAsync(CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(
            "DELETE CalendarEvent WHERE [End] < DATEADD(DAY, -@keepDays, GETUTCDATE())",
            new { keepDays = KeepDays }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Works like UpsertCalendarEventAsync, except that the TeamsSchedule row also records
    /// LastUpdate. LastUpdate is set when the row is created and refreshed on every call for an
    /// existing schedule. Missing times default the same way: start to now, end to start or now.
    /// </summary>
    public async Task UpsertTeamsShiftAsync(int personId, TeamsShiftModel teamsShift, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"
DECLARE @scheduleId int = (SELECT TOP 1 Id FROM TeamsSchedule WHERE PersonId = @personId);
IF @scheduleId IS NULL
BEGIN
    INSERT TeamsSchedule (PersonId, LastUpdate) VALUES (@personId, GETUTCDATE());
    SET @scheduleId = SCOPE_IDENTITY();
END
ELSE
    UPDATE TeamsSchedule SET LastUpdate = GETUTCDATE() WHERE Id = @scheduleId;
UPDATE TeamsShift SET [Start] = @start, [End] = @end WHERE TeamsScheduleId = @scheduleId AND GraphShiftId = @shiftId;
IF @@ROWCOUNT = 0
    INSERT TeamsShift (TeamsScheduleId, GraphShiftId, [Start], [End]) VALUES (@scheduleId, @shiftId, @start, @end);",
            new
            {
                personId,
                shiftId = teamsShift.GraphShiftId,
                start = teamsShift.Start ?? DateTime.UtcNow,
                end = teamsShift.End ?? teamsShift.Start ?? DateTime.UtcNow,
            }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Shift counterpart of the windowed event delete. A null or empty keep list deletes every
    /// overlapping shift of the person; otherwise shifts without a Graph id, or not in the list,
    /// are deleted.
    /// </summary>
    public async Task DeleteInvalidShiftsAsync(int personId, List<string> shiftIds, DateTime start, DateTime end, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        var keep = shiftIds ?? new List<string>();
        await scope.Connection.ExecuteAsync(new CommandDefinition($@"
DELETE T FROM TeamsShift T JOIN TeamsSchedule S ON S.Id = T.TeamsScheduleId
WHERE S.PersonId = @personId AND T.[End] > @start AND T.[Start] < @end
  {(keep.Count > 0 ? "AND (T.GraphShiftId IS NULL OR T.GraphShiftId NOT IN @keep)" : "")}",
            new { personId, start, end, keep }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Deletes shifts of all persons that ended more than KeepDays days before the database's UTC
    /// now.
    /// </summary>
    public async Task DeleteOldShiftsAsync(CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(
            "DELETE TeamsShift WHERE [End] < DATEADD(DAY, -@keepDays, GETUTCDATE())",
            new { keepDays = KeepDays }, scope.Transaction, cancellationToken: cancellationToken));
    }

    public Task<int> GetNumberOfAutoRepliesTenantsEnabledAsync(CancellationToken cancellationToken)
        => CountAsync("SELECT COUNT(*) FROM AzureAdTenant WHERE AutomaticReplies = 1", cancellationToken);

    public Task<int> GetNumberOfAutoRepliesUsersEnabledAsync(CancellationToken cancellationToken)
        => CountAsync(@"
SELECT COUNT(*) FROM tPerson P JOIN AzureAdTenant T ON T.id = P.AzureAdTenantId AND T.AutomaticReplies = 1
WHERE P.dPersonRemoved IS NULL
  AND EXISTS (SELECT 1 FROM ProfileValue PV WHERE PV.PersonId = P.iPersonId AND PV.ValueName = @profileKey AND PV.IntValue = 1)", cancellationToken);

    public Task<int> GetNumberOfCalendarEventsTenantsEnabledAsync(CancellationToken cancellationToken)
        => CountAsync("SELECT COUNT(*) FROM AzureAdTenant WHERE Calendar = 1", cancellationToken);

    /// <summary>
    /// DISTINCT counts a person with several calendars holding events only once.
    /// </summary>
    public Task<int> GetNumberOfCalendarEventsImportedUsersAsync(CancellationToken cancellationToken)
        => CountAsync("SELECT COUNT(DISTINCT C.PersonId) FROM Calendar C WHERE EXISTS (SELECT 1 FROM CalendarEvent E WHERE E.CalendarId = C.Id)", cancellationToken);

    public Task<int> GetNumberOfTeamsShiftsTenantsEnabledAsync(CancellationToken cancellationToken)
        => CountAsync("SELECT COUNT(*) FROM AzureAdTenant WHERE Shifts = 1", cancellationToken);

    public Task<int> GetNumberOfTeamsShiftsImportedUsersAsync(CancellationToken cancellationToken)
        => CountAsync("SELECT COUNT(DISTINCT S.PersonId) FROM TeamsSchedule S WHERE EXISTS (SELECT 1 FROM TeamsShift T WHERE T.TeamsScheduleId = S.Id)", cancellationToken);

    /// <summary>
    /// ExecuteScalarAsync&lt;int&gt; reads the first column of the first row, which is the count.
    /// </summary>
    private async Task<int> CountAsync(string sql, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, new { profileKey = AutoRepliesProfileKey }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// The opening intervals of the ticket's SLA hours from today on, for workDays days that are
    /// open (cached in tOpeningHoursCache, UTC). With no ticket, or a ticket whose SLA has no
    /// opening hours, each day from today counts whole in the given time zone.
    /// </summary>
    public async Task<IEnumerable<DateTimeRangeModel>> GetOpeningHoursAsync(int? ticketId, DateTime today, TimeZoneInfo timeZone, int workDays, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        // openingHoursId stays null when there is no ticket id, when no ticket has that id, or
        // when its SLA has no opening hours.
        int? openingHoursId = ticketId == null ? null : await scope.Connection.ExecuteScalarAsync<int?>(new CommandDefinition(@"
SELECT S.liOpeningHoursId FROM tHdTicket T JOIN tSla S ON S.iSlaId = T.liHdTicketSlaId WHERE T.iHdTicketId = @ticketId",
            new { ticketId }, scope.Transaction, cancellationToken: cancellationToken));

        if (openingHoursId == null)
        {
            // today is taken as UTC whatever its Kind, and its local date starts the range.
            // Example: in a zone at UTC+2 each whole day runs from 22:00 UTC of the previous day
            // to 22:00 UTC. With workDays 3, three such ranges are returned, weekends included.
            var localToday = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(today, DateTimeKind.Utc), timeZone).Date;
            return Enumerable.Range(0, workDays).Select(i => new DateTimeRangeModel
            {
                Start = TimeZoneInfo.ConvertTimeToUtc(localToday.AddDays(i), timeZone),
                End = TimeZoneInfo.ConvertTimeToUtc(localToday.AddDays(i + 1), timeZone),
            }).ToList();
        }

        // Cached intervals that end after today, in start order, so the distinct days taken below
        // are the earliest ones.
        var intervals = (await scope.Connection.QueryAsync<DateTimeRangeModel>(new CommandDefinition(@"
SELECT dFrom AS [Start], dTo AS [End] FROM tOpeningHoursCache
WHERE liOpeningHoursId = @openingHoursId AND dTo > @today
ORDER BY dFrom",
            new { openingHoursId, today }, scope.Transaction, cancellationToken: cancellationToken))).ToList();

        // Takes the local dates of the interval starts, keeping the first workDays of them.
        // Example: workDays 2 and intervals starting on local Monday, Monday, Tuesday and
        // Wednesday return both Monday intervals and the Tuesday one. An interval is placed by its
        // start alone.
        var days = intervals.Select(i => TimeZoneInfo.ConvertTimeFromUtc(i.Start!.Value, timeZone).Date).Distinct().Take(workDays).ToHashSet();
        return intervals.Where(i => days.Contains(TimeZoneInfo.ConvertTimeFromUtc(i.Start!.Value, timeZone).Date)).ToList();
    }

    public async Task<CalendarInfoModel> GetCalendarInfoAsync(IEnumerable<SolverFeatureFlagsModel> solvers, int? ticketId, DateTime start, DateTime end, CancellationToken cancellationToken)
    {
        var solverList = solvers.ToList();
        // Events are read only for solvers with the calendar feature and shifts only for solvers
        // with the shifts feature. Each list is empty, without a query, when no solver has that
        // feature.
        var calendarIds = solverList.Where(s => s.CalendarEnabled).Select(s => s.PersonId).ToList();
        var shiftIds = solverList.Where(s => s.ShiftsEnabled).Select(s => s.PersonId).ToList();

        using var scope = dbContext.GetScope();
        // Overlap test End > start and Start < end, sorted by start across all persons together.
        var events = calendarIds.Count == 0 ? new List<EventInfoModel>() : (await scope.Connection.QueryAsync<EventInfoModel>(new CommandDefinition(@"
SELECT C.PersonId, E.ShowAsId AS ShowAs, E.[Start], E.[End], E.IsAllDay
FROM CalendarEvent E JOIN Calendar C ON C.Id = E.CalendarId
WHERE C.PersonId IN @calendarIds AND E.[End] > @start AND E.[Start] < @end
ORDER BY E.[Start]",
            new { calendarIds, start, end }, scope.Transaction, cancellationToken: cancellationToken))).ToList();

        var shifts = shiftIds.Count == 0 ? new List<ShiftInfoModel>() : (await scope.Connection.QueryAsync<ShiftInfoModel>(new CommandDefinition(@"
SELECT S.PersonId, T.[Start], T.[End]
FROM TeamsShift T JOIN TeamsSchedule S ON S.Id = T.TeamsScheduleId
WHERE S.PersonId IN @shiftIds AND T.[End] > @start AND T.[Start] < @end
ORDER BY T.[Start]",
            new { shiftIds, start, end }, scope.Transaction, cancellationToken: cancellationToken))).ToList();

        // Null when there is no ticket id or no ticket has that id.
        DateTime? dueDate = ticketId == null ? null : await scope.Connection.ExecuteScalarAsync<DateTime?>(new CommandDefinition(
            "SELECT dHdTicketDeadline FROM tHdTicket WHERE iHdTicketId = @ticketId",
            new { ticketId }, scope.Transaction, cancellationToken: cancellationToken));

        // Out-of-office data covers every solver given, whatever their calendar and shift flags.
        return new CalendarInfoModel
        {
            OutOfOffice = await GetMessageInfoAsync(solverList, ticketId, cancellationToken),
            Shifts = shifts,
            Events = events,
            TicketDueDate = dueDate,
        };
    }

    public async Task<IEnumerable<OutOfOfficeInfoModel>> GetMessageInfoAsync(IEnumerable<SolverFeatureFlagsModel> solvers, int? ticketId, CancellationToken cancellationToken)
    {
        // Duplicate person ids keep the first flags seen. With no solvers, the database is not
        // queried.
        var flags = solvers.GroupBy(s => s.PersonId).ToDictionary(g => g.Key, g => g.First());
        if (flags.Count == 0)
            return new List<OutOfOfficeInfoModel>();

        using var scope = dbContext.GetScope();
        var rows = await scope.Connection.QueryAsync<MessageInfoRow>(new CommandDefinition(@"
SELECT P.iPersonId AS PersonId, P.IsOutOfOffice, P.OutOfOfficeSince, P.OutOfOfficeUntil,
       S.AutoRepliesStatusId, S.AutoRepliesStart, S.AutoRepliesEnd, S.AutoRepliesMessage
FROM tPerson P LEFT JOIN tPersonNotificationSetting S ON S.PersonId = P.iPersonId
WHERE P.iPersonId IN @ids",
            new { ids = flags.Keys.ToList() }, scope.Transaction, cancellationToken: cancellationToken));

        // One result for each person found in tPerson; ids without a tPerson row are dropped.
        return rows.Select(r =>
        {
            var autoReplies = flags[r.PersonId].AutoRepliesEnabled;
            // A person without a settings row reads as Disabled.
            var status = (AutomaticRepliesStatus.Status)(r.AutoRepliesStatusId ?? (int)AutomaticRepliesStatus.Status.Disabled);
            // AutoReplies is true only when the person's feature is on and the status is not
            // Disabled. With the feature off, the reply dates and message are null, but the
            // out-of-office fields still come from tPerson.
            return new OutOfOfficeInfoModel
            {
                PersonId = r.PersonId,
                OutOfOffice = r.IsOutOfOffice,
                OutOfOfficeStart = r.OutOfOfficeSince,
                OutOfOfficeEnd = r.OutOfOfficeUntil,
                AutoReplies = autoReplies && status != AutomaticRepliesStatus.Status.Disabled,
                Status = status,
                AutoRepliesStart = autoReplies ? r.AutoRepliesStart : null,
                AutoRepliesEnd = autoReplies ? r.AutoRepliesEnd : null,
                AutoRepliesMessage = autoReplies ? r.AutoRepliesMessage : null,
                SyncAvailability = autoReplies,
            };
        }).ToList();
    }
}
