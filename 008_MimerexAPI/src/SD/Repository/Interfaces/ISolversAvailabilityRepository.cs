using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model.SolverAvailability;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Repository for tPerson to access solvers available
    /// </summary>
    public interface ISolversAvailabilityRepository
    {
        /// <summary>
        /// Gets all users to send automatic replies to
        /// </summary>
        /// <param name="tenantId">Client ID</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of users</returns>
        Task<IEnumerable<tPerson>> GetPersonsWithAutoRepliesEnabledAsync(int tenantId, CancellationToken cancellationToken);

        /// <summary>
        /// Updates table tPersonNotificationSetting with automatic replies
        /// </summary>
        /// <param name="personId">User ID</param>
        /// <param name="setting">Automatic replies feature setting</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task UpdateAutoRepliesAsync(int personId, AutomaticRepliesSettingModel setting, CancellationToken cancellationToken);

        /// <summary>
        /// Sets IsOOO flag to true for user
        /// </summary>
        /// <param name="personId">User ID</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task SetOooByAutoRepliesAsync(int personId, CancellationToken cancellationToken);

        /// <summary>
        /// Gets all solvers for whom automatic replies are enabled
        /// </summary>
        /// <param name="tenantId">Client ID</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of persons availability data</returns>
        Task<IEnumerable<SolverAvailabilityModel>> GetPersonsSolverTeamAsync(int tenantId, CancellationToken cancellationToken);

        /// <summary>
        /// Inserts or updates calendar event
        /// </summary>
        /// <param name="personId">Person ID</param>
        /// <param name="calendarEvent">Calendar event data</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task <see cref="Task"/></returns>
        Task UpsertCalendarEventAsync(int personId, CalendarEventModel calendarEvent, CancellationToken cancellationToken);

        /// <summary>
        /// Updates CalendarLastUpdated in tPersonNotificationSetting on current date
        /// </summary>
        /// <param name="personId">User ID</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task UpdateCalendarLastUpdatedAsync(int personId, CancellationToken cancellationToken);

        /// <summary>
        /// Updates DeltaLink in tCalendarDeltaLink
        /// </summary>
        /// <param name="personId">User ID</param>
        /// <param name="deltaLink">Delta link</param>
        /// <param name="deltaStart">Start of synchronization time window</param>
        /// <param name="deltaEnd">End of synchronization time window</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task UpdateDeltaLinkAsync(int personId, string deltaLink, DateTime? deltaStart, DateTime? deltaEnd, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes invalid calendar events
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="eventIds">List of valid ids of events</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task DeleteInvalidEventsAsync(int personId, List<string> eventIds, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes invalid calendar events
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="eventIds">List of valid ids of events</param>
        /// <param name="start">Start of synchronization time window</param>
        /// <param name="end">End of synchronization time window</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task DeleteInvalidEventsAsync(int personId, List<string> eventIds, DateTime start, DateTime end, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes invalid calendar events
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="seriesMasterId">Series master Id</param>
        /// <param name="eventIds">List of valid ids of events</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task DeleteInvalidSeriesEventsAsync(int personId, string seriesMasterId, List<string> eventIds, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes old events from the database
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task DeleteOldEventsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Inserts or updates shift
        /// </summary>
        /// <param name="personId">Person ID</param>
        /// <param name="teamsShift">Shift data</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task UpsertTeamsShiftAsync(int personId, TeamsShiftModel teamsShift, CancellationToken cancellationToken);

        /// <summary>
        /// Updates ShiftsLastUpdated in tPersonNotificationSetting on current date
        /// </summary>
        /// <param name="personId">Person ID</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task UpdateShiftsLastUpdatedAsync(int personId, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes invalid shifts
        /// </summary>
        /// <param name="personId">Person ID</param>
        /// <param name="shiftIds">List of valid ids of shifts</param>
        /// <param name="start">Start of synchronization time window</param>
        /// <param name="end">End of synchronization time window</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task DeleteInvalidShiftsAsync(int personId, List<string> shiftIds, DateTime start, DateTime end, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes old shifts from the database
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task result</returns>
        Task DeleteOldShiftsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the number of clients whose settings are turned on
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Number of clients</returns>
        Task<int> GetNumberOfAutoRepliesTenantsEnabledAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the number of users whose settings are turned on
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Number of users</returns>
        Task<int> GetNumberOfAutoRepliesUsersEnabledAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the number of clients who have at least one user whose settings are turned on
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Number of clients</returns>
        Task<int> GetNumberOfCalendarEventsTenantsEnabledAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the number of users who have calendar events imported
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Number of users</returns>
        Task<int> GetNumberOfCalendarEventsImportedUsersAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the number of clients whose settings are turned on
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Number of clients</returns>
        Task<int> GetNumberOfTeamsShiftsTenantsEnabledAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the number of users who have at least one user whose settings are turned on
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Number of users</returns>
        Task<int> GetNumberOfTeamsShiftsImportedUsersAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets number of open hours for LI SLA agreement (if ticket is not in parameter, SD deadEnd calendar is used instead)
        /// </summary>
        /// <param name="ticketId">Ticket id</param>
        /// <param name="today">Today date</param>
        /// <param name="timeZone">Selected time zone</param>
        /// <param name="workDays">Work days</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Open hours</returns>
        Task<IEnumerable<DateTimeRangeModel>> GetOpeningHoursAsync(int? ticketId, DateTime today, TimeZoneInfo timeZone, int workDays, CancellationToken cancellationToken);

        /// <summary>
        /// Gets calendar events for supportEmployee and applySolverFeatureFlags
        /// </summary>
        /// <param name="solvers">Solvers to get for</param>
        /// <param name="ticketId">Handled ticket Id</param>
        /// <param name="start">Start DateTime</param>
        /// <param name="end">End DateTime</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of calendar events</returns>
        Task<CalendarInfoModel> GetCalendarInfoAsync(IEnumerable<SolverFeatureFlagsModel> solvers, int? ticketId, DateTime start, DateTime end, CancellationToken cancellationToken);

        /// <summary>
        /// Get information about solvers and their absence
        /// </summary>
        /// <param name="solvers">Solvers IDs and feature flags</param>
        /// <param name="ticketId">Ticket ID for request target period</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Collection of solvers information with their out of office events</returns>
        Task<IEnumerable<OutOfOfficeInfoModel>> GetMessageInfoAsync(IEnumerable<SolverFeatureFlagsModel> solvers, int? ticketId, CancellationToken cancellationToken);
    }
}
