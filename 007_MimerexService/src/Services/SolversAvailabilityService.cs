/*
 * Synchronises availability data for people in each enabled tenant from Microsoft Graph into the
 * solvers availability repository: automatic-reply settings, calendar events and Teams shifts.
 * Each of the two public runs first checks a global feature switch, then walks the tenants whose
 * flags enable that feature, so a failure in one tenant is logged and the next tenant still runs.
 * For each tenant it builds an HTTP client tagged with low throttle priority and a user agent,
 * wraps it in a Graph client using that tenant's application credentials, and processes people one
 * at a time. Calendars are read through a stored delta link while it is fresh, otherwise by a full
 * window sync. Shifts are read from the beta endpoint with a v1 fallback. The calendar and shifts
 * run finishes by purging old events and shifts.
 */
using static Mimerex.API.Common.MSEntraTenant;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.SD.Model.SolverAvailability;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.Service.Services.Interfaces;
using Azure.Core;
using Azure.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Teams.Item.Schedule.Shifts;
using Microsoft.Graph.Users.Item.CalendarView.Delta;
using Microsoft.Graph.Users.Item.Events.Item;
using Microsoft.Graph.Users.Item.JoinedTeams;
using Microsoft.Graph.Users.Item.MailboxSettings;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;


namespace Mimerex.Service.Services
{
	public class SolversAvailabilityService : ServiceBase, ISolversAvailabilityService
	{
		private IMSEntraTenantService msEntraTenantService;
		private IAzureAdService azureAdService;
		private ITenantDiagnosticsLogService tenantDiagnosticsLogService;

        private readonly IHttpClientFactory httpClientFactory;

        private readonly ISolversAvailabilityRepository solversAvailabilityRepository;

        /// <summary>
        /// Shared retry limit. It is the MaxRetry of the Kiota retry handler on every SDK call, and
        /// the cap on 429 responses in the hand-written beta shifts loop.
        /// </summary>
        const int MaxAttempts = 5;

		public SolversAvailabilityService(
            ILogger<SolversAvailabilityService> _logger,
			IMSEntraTenantService msEntraTenantService,
			IAzureAdService azureAdService,
			ITenantDiagnosticsLogService tenantDiagnosticsLogService,
			IHttpClientFactory httpClientFactory,
			ISolversAvailabilityRepository solversAvailabilityRepository
		) : base(_logger) {
			this.msEntraTenantService = msEntraTenantService;
			this.azureAdService = azureAdService;
			this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
            this.httpClientFactory = httpClientFactory;
            this.solversAvailabilityRepository = solversAvailabilityRepository;
        }

		public async Task RunAutoRepliesAsync(CancellationToken cancellationToken)
		{
			logger.LogTrace("");

            // Returns before any tenant is read when AAD login is off or the automatic replies
            // feature is disabled.
            if (!IsSynchronizationActive(Feature.AutomaticReplies))
                return;

            logger.LogTrace("Automatic replies synchronization started");

            // The global switch above must be on, and the tenant's own AutomaticReplies flag must
            // also be set.
            var tenants = msEntraTenantService.GetAll().Where(t => t.AutomaticReplies);

            foreach (var tenant in tenants)
            {
                // Any exception escaping a tenant, including a non-ODataError thrown while one
                // person is processed, ends only that tenant. It is logged as a warning and the
                // loop moves to the next tenant.
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    await SyncTenantAutoRepliesAsync(tenant, cancellationToken);
                }
                catch (Exception e)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(e, "Error during automatic replies synchronization of tenant {Name}", tenant.Name);
                    continue;
                }
            }
        }

		public async Task RunCalendarsShiftsAsync(CancellationToken cancellationToken)
		{
			logger.LogTrace("");

            // Runs when either feature is active. The per-tenant Calendar and Shifts flags then
            // decide which halves SyncTenantCalendarsShiftsAsync actually performs.
            if (!IsSynchronizationActive(Feature.Calendar) && !IsSynchronizationActive(Feature.Shifts))
                return;

            logger.LogTrace("Calendars and shifts synchronization started");

            var tenants = msEntraTenantService.GetAll().Where(t => t.Calendar || t.Shifts);

            foreach (var tenant in tenants)
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    await SyncTenantCalendarsShiftsAsync(tenant, cancellationToken);
                }
                catch (Exception e)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(e, "Error during calendars and shifts synchronization of tenant {Name}", tenant.Name);
                    continue;
                }
            }

            // Runs once after the tenant loop, so the purge still happens when some tenants
            // failed, because their exceptions are caught inside the loop.
            await solversAvailabilityRepository.DeleteOldEventsAsync(cancellationToken);
            await solversAvailabilityRepository.DeleteOldShiftsAsync(cancellationToken);
        }

		#region Auto Replies

		private async Task SyncTenantAutoRepliesAsync(AzureAdTenant tenant, CancellationToken cancellationToken)
		{
			logger.LogTrace("Syncing automatic replies from tenant {Name}", tenant.Name);

            // Disposed when the method ends, after every person of the tenant has been processed
            // through the Graph client built on it.
            using var httpClient = httpClientFactory.CreateClient();

            // Headers are set on the client itself, so each Graph request sent through it carries
            // the low throttle priority and the product user agent.
            httpClient.DefaultRequestHeaders.Add("x-ms-throttle-priority", "Low");
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(System.Reflection.Assembly.GetExecutingAssembly())));

            // People are loaded before the credential lookup. When the tenant has no automatic
            // replies application setting, the method returns without touching them.
            var persons = await solversAvailabilityRepository.GetPersonsWithAutoRepliesEnabledAsync(tenant.id, cancellationToken);

            var aadSetting = azureAdService.GetApiAuthProvider().GetAadSetting(IWebServiceAuthenticationProvider.ApplicationType.AutomaticReplies, tenant.AzureTenantId);
            if (aadSetting == null)
                return;

            var clientSecretCredential = new ClientSecretCredential(aadSetting.TenantId, aadSetting.ApplicationId, aadSetting.Secret);
			GraphServiceClient graphClient = new GraphServiceClient(httpClient, clientSecretCredential);

			// Null entries and people without an Azure AD object id are skipped, since the Graph
			// user path needs that id.
			foreach (var person in persons.Where(p => !string.IsNullOrWhiteSpace(p?.AzureAdObjectId)))
			{
				cancellationToken.ThrowIfCancellationRequested();

				await ProcessOnePersonAutoRepliesAsync(person, graphClient, cancellationToken);
            }
		}

		private async Task ProcessOnePersonAutoRepliesAsync(tPerson person, GraphServiceClient graphClient, CancellationToken cancellationToken)
		{
			try
			{
				// A null response or a null AutomaticRepliesSetting leaves the stored data
				// unchanged for this person.
				var mailboxResponse = await graphClient.Users[person.AzureAdObjectId].MailboxSettings.GetAsync(config =>
				{
					config.Options.Add(new RetryHandlerOption { MaxRetry = MaxAttempts });
				}, cancellationToken);

				var settings = mailboxResponse?.AutomaticRepliesSetting;
                if (settings != null)
                {
					// Fields are cleared by status. With Disabled, the message, start and end are
					// all null. With AlwaysEnabled, the message and start are kept and end is
					// null. With Scheduled, all three are kept. Times are converted to UTC
					// DateTime.
					var autoReplies = new AutomaticRepliesSettingModel
					{
						Status = Mimerex.API.Common.Model.Database.AutomaticRepliesStatus.GetDbStatus(settings.Status),
						InternalReplyMessageHtml = settings.Status == global::Microsoft.Graph.Models.AutomaticRepliesStatus.Disabled ? null : settings.InternalReplyMessage,
						ScheduledStart = settings.Status == global::Microsoft.Graph.Models.AutomaticRepliesStatus.Disabled ? null : settings.ScheduledStartDateTime?.ToDateTimeOffset().UtcDateTime,
						ScheduledEnd = settings.Status != global::Microsoft.Graph.Models.AutomaticRepliesStatus.Scheduled ? null : settings.ScheduledEndDateTime?.ToDateTimeOffset().UtcDateTime,
					};

					if (autoReplies != null)
					{
						// The new settings are written first, and SetOooByAutoRepliesAsync runs
						// only after they are stored.
						await solversAvailabilityRepository.UpdateAutoRepliesAsync(person.iPersonId, autoReplies, cancellationToken);
						await solversAvailabilityRepository.SetOooByAutoRepliesAsync(person.iPersonId, cancellationToken);
                    }
				}
			}
			catch (ODataError oDataError) when (((ApiException)oDataError).ResponseStatusCode == 429)
			{
				// A 429 reaching here means the retry handler has used its MaxAttempts retries.
				// The person is skipped and the loop continues with the next one. Only ODataError
				// is caught, so other exception types end the whole tenant.
				tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Too many attempts during automatic replies synchronization.");
				return;
			}
			catch (ODataError oDataError)
			{
				tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Error during automatic replies synchronization");
				return;
			}
		}

		#endregion

		#region Calendars

		/// <summary>
		/// One tenant's calendar and shift sync. The person list is read once and shared by both
		/// halves, and each half runs only when the tenant flag is set and its application setting
		/// exists.
		/// </summary>
		private async Task SyncTenantCalendarsShiftsAsync(AzureAdTenant tenant, CancellationToken cancellationToken)
		{
            logger.LogTrace("Syncing calendars and shifts from tenant {Name}", tenant.Name);

            // One client backs both Graph clients and the raw beta shift requests, so all of them
            // carry the headers added below.
            var httpClient = httpClientFactory.CreateClient();

            httpClient.DefaultRequestHeaders.Add("x-ms-throttle-priority", "Low");
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(System.Reflection.Assembly.GetExecutingAssembly())));

            var personsToProcess = await solversAvailabilityRepository.GetPersonsSolverTeamAsync(tenant.id, cancellationToken);

            if (tenant.Calendar)
            {
                var calendarSetting = azureAdService.GetApiAuthProvider().GetAadSetting(IWebServiceAuthenticationProvider.ApplicationType.Calendar, tenant.AzureTenantId);
                if (calendarSetting != null)
                {
                    var clientSecretCredential = new ClientSecretCredential(calendarSetting.TenantId, calendarSetting.ApplicationId, calendarSetting.Secret);
                    GraphServiceClient graphClient = new GraphServiceClient(httpClient, clientSecretCredential);

                    // A person is processed only when never synced or last synced more than an
                    // hour ago. For example, a last update 45 minutes ago is skipped, and one 61
                    // minutes ago is synced again.
                    foreach (var person in personsToProcess.Where(p => !string.IsNullOrEmpty(p.Person?.AzureAdObjectId) && 
                        (p.Availability.CalendarLastUpdate is { } calendarLastUpdate ? calendarLastUpdate < DateTime.UtcNow.AddHours(-1) : true)))
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        await ProcessOnePersonCalendarAsync(person, graphClient, cancellationToken);
                    }
                }
            }

            if (tenant.Shifts)
            {
                var shiftSetting = azureAdService.GetApiAuthProvider().GetAadSetting(IWebServiceAuthenticationProvider.ApplicationType.Shifts, tenant.AzureTenantId);
                if (shiftSetting != null)
                {
                    // The bearer header is fetched once per tenant for the hand-written beta
                    // calls. If it is blank the method returns, which skips shifts for the whole
                    // tenant, while the calendar half has already run.
                    var authHeader = GetAuthorization(shiftSetting.TenantId, IWebServiceAuthenticationProvider.ApplicationType.Shifts);
                    if (string.IsNullOrWhiteSpace(authHeader))
                        return;
                    var clientSecretCredential = new ClientSecretCredential(shiftSetting.TenantId, shiftSetting.ApplicationId, shiftSetting.Secret);
                    GraphServiceClient graphClient = new GraphServiceClient(httpClient, clientSecretCredential);

                    // Uses the same one-hour staleness rule as calendars, applied to
                    // ShiftsLastUpdate.
                    foreach (var person in personsToProcess.Where(p => !string.IsNullOrEmpty(p.Person?.AzureAdObjectId) &&
                        (p.Availability.ShiftsLastUpdate is { } shiftsLastUpdate ? shiftsLastUpdate < DateTime.UtcNow.AddHours(-1) : true)))
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        await ProcessOnePersonShiftsAsync(person, httpClient, authHeader, graphClient, cancellationToken);
                    }
				}
            }
		}

        /// <summary>
        /// Result of reading one calendar response. Events is what to upsert and is null only when
        /// there was no response. EventsToDelete is filled in delta mode, EventsToKeep in full
        /// mode, and SeriesEventsToKeep maps a series master id to the occurrence ids seen in delta
        /// mode. DeltaLink is the link to store for the next run.
        /// </summary>
        private record CalendarEvents(
			List<CalendarEventModel> Events,
			List<string> EventsToDelete,
			List<string> EventsToKeep,
            Dictionary<string, List<string>> SeriesEventsToKeep,
			string DeltaLink
		);

		private async Task ProcessOnePersonCalendarAsync(
			SolverAvailabilityModel person,
			GraphServiceClient graphClient,
			CancellationToken cancellationToken
		)
		{
			// Stays null unless the delta request returns a response, and null is what triggers
			// the full sync further down.
			DeltaGetResponse? eventsResponse = null;

            // The delta path is used only with a non-blank stored link whose CalendarDeltaStart is
            // within the last 14 days. For example, a start 10 days ago uses the link, while one
            // 15 days ago or missing forces a full sync.
            if (!String.IsNullOrWhiteSpace(person.Availability.CalendarDeltaLink) && person.Availability.CalendarDeltaStart is { } deltaStart && deltaStart > DateTime.UtcNow.AddDays(-14))
            {
                try
                {
                    // The stored link replaces the request URL. The Prefer header asks Graph for
                    // UTC times, which GetCalendarEventsAsync relies on when it marks parsed times
                    // as UTC.
                    eventsResponse = await graphClient.Users[person.Person.AzureAdObjectId].CalendarView.Delta
                        .WithUrl(person.Availability.CalendarDeltaLink)
                        .GetAsDeltaGetResponseAsync(config =>
                        {
                            config.Options.Add(new RetryHandlerOption { MaxRetry = MaxAttempts });
                            config.Headers.Add("Prefer", "outlook.timezone=\"UTC\"");
                        }, cancellationToken);

                    CalendarEvents events = await GetCalendarEventsAsync(eventsResponse, graphClient, person.Person.AzureAdObjectId, true, cancellationToken);

                    // Null only when Graph returned no response; in that case nothing is written,
                    // and the full sync below then runs because eventsResponse is still null.
                    if (events.Events != null)
                    {
                        foreach (var ev in events.Events)
                        {
                            await solversAvailabilityRepository.UpsertCalendarEventAsync(person.Person.iPersonId, ev, cancellationToken);
                        }

                        if (!events.EventsToDelete.IsNullOrEmpty())
                        {
                            await solversAvailabilityRepository.DeleteInvalidEventsAsync(person.Person.iPersonId, events.EventsToDelete, cancellationToken);
                        }

                        // For each series master seen in this delta, the repository receives the
                        // occurrence ids that arrived with it.
                        foreach (var seriesEvent in events.SeriesEventsToKeep)
                        {
                            await solversAvailabilityRepository.DeleteInvalidSeriesEventsAsync(person.Person.iPersonId, seriesEvent.Key, seriesEvent.Value, cancellationToken);
                        }

                        await solversAvailabilityRepository.UpdateCalendarLastUpdatedAsync(person.Person.iPersonId, cancellationToken);
                        // The delta path stores the new link with null window bounds; only the
                        // full sync passes a start and end.
                        await solversAvailabilityRepository.UpdateDeltaLinkAsync(
                            person.Person.iPersonId,
                            events.DeltaLink,
                            null,
                            null,
                            cancellationToken
                        );
                    }
                }
                catch (ODataError oDataError) when (((ApiException)oDataError).ResponseStatusCode == 429)
                {
                    // None of these delta handlers returns. If the first delta request failed,
                    // eventsResponse is still null and the full sync below runs instead. If the
                    // failure came after the response was assigned, the full sync is skipped and
                    // nothing is stored this run.
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Too many attempts during calendar delta synchronization.");
                }
                catch (ODataError oDataError) when (((ApiException)oDataError).ResponseStatusCode == 400)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Invalid delta link during calendar synchronization");
                }
                catch (ODataError oDataError)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Error during calendar delta synchronization");
                }
            }

            if (eventsResponse == null)
            {
                try
                {

                    // The full sync window runs from 7 days back to 1 year ahead of now, in UTC.
                    var dateStart = DateTime.UtcNow.AddDays(-7);
                    var dateEnd = DateTime.UtcNow.AddYears(1);

                    eventsResponse = await graphClient.Users[person.Person.AzureAdObjectId].CalendarView.Delta.GetAsDeltaGetResponseAsync(config =>
                    {
                        // Only the fields GetCalendarEventsAsync reads are requested. type and
                        // seriesMasterId drive the occurrence and series handling.
                        config.QueryParameters.Select = new[] { "id", "start", "end", "showAs", "isAllDay", "seriesMasterId", "type" };
                        config.QueryParameters.StartDateTime = dateStart.ToString("o");
                        config.QueryParameters.EndDateTime = dateEnd.ToString("o");
                        config.Options.Add(new RetryHandlerOption { MaxRetry = MaxAttempts });
                        config.Headers.Add("Prefer", "outlook.timezone=\"UTC\"");
                    }, cancellationToken);

                    CalendarEvents events = await GetCalendarEventsAsync(eventsResponse, graphClient, person.Person.AzureAdObjectId, false, cancellationToken);

                    if (events.Events != null)
                    {
                        foreach (var ev in events.Events)
                        {
                            await solversAvailabilityRepository.UpsertCalendarEventAsync(person.Person.iPersonId, ev, cancellationToken);
                        }

                        // Within the same window, stored events whose ids are not in EventsToKeep
                        // are removed. Tentative, unknown and master-less occurrences are never
                        // added to that list, so they are removed here too.
                        await solversAvailabilityRepository.DeleteInvalidEventsAsync(person.Person.iPersonId, events.EventsToKeep, dateStart, dateEnd, cancellationToken);
                        await solversAvailabilityRepository.UpdateCalendarLastUpdatedAsync(person.Person.iPersonId, cancellationToken);
                        // The fresh delta link is stored together with the window it was created
                        // for.
                        await solversAvailabilityRepository.UpdateDeltaLinkAsync(person.Person.iPersonId, events.DeltaLink, dateStart, dateEnd, cancellationToken);
                    }
                }
                catch (ODataError oDataError) when (((ApiException)oDataError).ResponseStatusCode == 429)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Too many attempts during calendar synchronization.");
                    // On any Graph error the person keeps their previous data and last-update
                    // time, so the one-hour filter retries them on the next run.
                    return;
                }
                catch (ODataError oDataError)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Error during calendar synchronization");
                    return;
                }
            }
        }

        /// <summary>
        /// Turns a delta response, followed through all its pages by the helper, into upserts and
        /// delete or keep lists. fromDelta chooses between incremental bookkeeping (delete lists)
        /// and full-sync bookkeeping (keep list).
        /// </summary>
        private async Task<CalendarEvents> GetCalendarEventsAsync(DeltaGetResponse? eventsResponse, GraphServiceClient graphClient, string personAzureId, bool fromDelta, CancellationToken cancellationToken)
        {
            // A null response yields null Events, which callers read as "write nothing".
            if (eventsResponse == null)
                return new CalendarEvents(null, new List<string>(), new List<string>(), new Dictionary<string, List<string>>(), null);

            var events = await GraphApiHelper.ExtractItemsWithDeltaAsync<Event, DeltaGetResponse>(eventsResponse, graphClient, cancellationToken);

            var returnValue = new CalendarEvents(new List<CalendarEventModel>(), new List<string>(), new List<string>(), new Dictionary<string, List<string>>(), events.DeltaLink);

            foreach (var ev in events.Items)
            {
                // Only delta responses carry the @removed marker. Such an event is queued for
                // deletion and is not mapped.
                if (fromDelta && ev.AdditionalData?.ContainsKey("@removed") == true)
                {
                    returnValue.EventsToDelete.Add(ev.Id);
                    continue;
                }

                Event? masterEvent;
                // Every delta item with a series master is recorded under that master, even if it
                // is later filtered out below.
                if (fromDelta && !string.IsNullOrWhiteSpace(ev.SeriesMasterId))
                {
                    if (!returnValue.SeriesEventsToKeep.TryGetValue(ev.SeriesMasterId, out _))
                    {
                        returnValue.SeriesEventsToKeep[ev.SeriesMasterId] = new List<string>();
                    }
                    returnValue.SeriesEventsToKeep[ev.SeriesMasterId].Add(ev.Id);
                }

                // Occurrences take ShowAs and IsAllDay from their series master, which is looked
                // up in this batch first and then in Graph.
                if (ev.Type == EventType.Occurrence)
                {
                    masterEvent = await GetMasterEventAsync(ev, events.Items, personAzureId, graphClient, cancellationToken);
                    if (masterEvent == null)
                    {
                        // When the master is not found, the occurrence is never stored; in delta
                        // mode any stored copy is also deleted.
                        if (fromDelta)
                            returnValue.EventsToDelete.Add(ev.Id);
                        continue;
                    }
                    
                    ev.ShowAs = masterEvent.ShowAs;
                    ev.IsAllDay = masterEvent.IsAllDay;
                }

                // Tentative and Unknown events are not stored. Any other status, including a null
                // ShowAs, is kept, and the mapping below turns null or unlisted values into Busy.
                if (ev.ShowAs != FreeBusyStatus.Tentative && ev.ShowAs != FreeBusyStatus.Unknown)
				{
                    // Start and End strings are parsed with the invariant culture and marked UTC,
                    // which is correct only because every request sends the outlook.timezone UTC
                    // preference.
                    returnValue.Events.Add(new CalendarEventModel
                    {
                        GraphEventId = ev.Id,
                        GraphSeriesMasterId = ev.SeriesMasterId,
                        Start = ev.Start?.DateTime == null ? null : DateTime.SpecifyKind(DateTime.Parse(ev.Start.DateTime, CultureInfo.InvariantCulture), DateTimeKind.Utc),
                        End = ev.End?.DateTime == null ? null : DateTime.SpecifyKind(DateTime.Parse(ev.End.DateTime, CultureInfo.InvariantCulture), DateTimeKind.Utc),
                        ShowAsId = ev.ShowAs switch
                        {
                            FreeBusyStatus.Free => CalendarEvent.ShowAs.Free,
                            FreeBusyStatus.Busy => CalendarEvent.ShowAs.Busy,
                            FreeBusyStatus.Oof => CalendarEvent.ShowAs.OutOfOffice,
                            FreeBusyStatus.WorkingElsewhere => CalendarEvent.ShowAs.WorkingElsewhere,
                            _ => CalendarEvent.ShowAs.Busy,
                        },
                        IsAllDay = ev.IsAllDay ?? false,
                    });

                    // Only full syncs collect kept ids, for the window-based deletion in the
                    // caller.
                    if (!fromDelta)
                        returnValue.EventsToKeep.Add(ev.Id);
                }
                else
                {
                    // In delta mode a changed event that is now Tentative or Unknown must be
                    // removed from the store.
                    if (fromDelta)
                    {    
                        returnValue.EventsToDelete.Add(ev.Id);
                    }    
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Finds an occurrence's series master, using the master from the current batch when
        /// present so no extra request is made.
        /// </summary>
        private async Task<Event?> GetMasterEventAsync(Event ev, List<Event> events, string azurePersonId, GraphServiceClient graphClient, CancellationToken cancellationToken)
        {
			var masterEvent = events.FirstOrDefault(e => e.Id == ev.SeriesMasterId);

            // Otherwise the master is fetched from Graph and cached for 10 minutes under a key
            // built from the person and master id, so occurrences of the same series share one
            // request.
            return masterEvent ?? await CacheUtil.GetOrCreateCachedItemAsync<Event?>($"CalendarEvent_{azurePersonId}_{ev.SeriesMasterId}", async () =>
            {
                try
                {
                    return await graphClient.Users[azurePersonId].Events[ev.SeriesMasterId].GetAsync(config =>
                    {
                        config.Options.Add(new RetryHandlerOption { MaxRetry = MaxAttempts });
                        config.Headers.Add("Prefer", "outlook.timezone=\"UTC\"");
                    }, cancellationToken);
                }
                catch (ODataError oDataError) when (((ApiException)oDataError).ResponseStatusCode == 429)
                {
                    // A 429 or 404 is logged and yields null, so the caller drops the occurrence.
                    // Any other ODataError propagates out of the lookup.
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Too many attempts when getting master event during calendar synchronization");
                }
                catch (ODataError oDataError) when (((ApiException)oDataError).ResponseStatusCode == 404)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(oDataError, "Master event not found during calendar synchronization");
                }

                return null;
            }, TimeSpan.FromMinutes(10));
        }
        #endregion

        #region Shifts

        /// <summary>
        /// One person's Teams shifts. It reads shifts in a fixed window, upserts the ones changed
        /// since the last sync, removes stored shifts in the window that Graph no longer returns,
        /// and records the sync time.
        /// </summary>
        private async Task ProcessOnePersonShiftsAsync(
            SolverAvailabilityModel person,
            HttpClient httpClient,
            string authHeader,
            GraphServiceClient graphClient,
            CancellationToken cancellationToken
        )
		{
            try
            {
                // The window runs from 1 day back to 30 days ahead of now, in UTC.
                var startDate = DateTime.UtcNow.AddDays(-1);
                var endDate = DateTime.UtcNow.AddDays(30);

                // Shifts modified after this instant are upserted. It is the last sync time, or 7
                // days back when the person was never synced.
                var filterDate = new DateTimeOffset(person.Availability.ShiftsLastUpdate ?? DateTime.UtcNow.AddDays(-7), TimeSpan.Zero);

                // The beta call returns null on any failure, and only then is the v1 path tried.
                var response = await GetPersonShiftsBetaAsync(person.Person.AzureAdObjectId, startDate, endDate, httpClient, authHeader, cancellationToken) ??
                    await GetPersonShiftsV1Async(person.Person.AzureAdObjectId, startDate, endDate, graphClient, cancellationToken);


                // Both paths failed, so stored shifts and the last-update time stay unchanged for
                // a retry on the next run.
                if (response == null)
                    return;

                List<string> shiftIds = new List<string>();
                foreach (var shift in response)
                {
                    // For example, with a last sync at 09:00, a shift modified at 08:30 is not
                    // rewritten and one modified at 09:10 is upserted. A null LastModifiedDateTime
                    // compares false and is never upserted.
                    if (shift.LastModifiedDateTime > filterDate)
                    {
                        await solversAvailabilityRepository.UpsertTeamsShiftAsync(person.Person.iPersonId, shift, cancellationToken);
                    }
                    // Every returned id is kept, changed or not, so unchanged shifts survive the
                    // deletion below.
                    shiftIds.Add(shift.GraphShiftId);
                }

                // An empty but non-null shift list reaches here, so all stored shifts in the
                // window are removed.
                await solversAvailabilityRepository.DeleteInvalidShiftsAsync(person.Person.iPersonId, shiftIds, startDate, endDate, cancellationToken);
                await solversAvailabilityRepository.UpdateShiftsLastUpdatedAsync(person.Person.iPersonId, cancellationToken);
            }
            catch (ODataError oDataError) when (((ApiException)oDataError).ResponseStatusCode == 429)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Too many attempts during shifts synchronization");
                return;
            }
            catch (ODataError oDataError)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Error during shifts synchronization");
                return;
            }
        }

        /// <summary>
        /// Calls the beta getShifts endpoint directly with the tenant's bearer header, outside the
        /// Graph SDK, so throttling retries are handled by hand. It returns null on any failure,
        /// which makes the caller fall back to v1.
        /// </summary>
        private async Task<List<TeamsShiftModel>?> GetPersonShiftsBetaAsync(
			string userObjectId,
            DateTime dateStart,
			DateTime dateEnd,
			HttpClient httpClient,
			string authHeader,
			CancellationToken cancellationToken
		)
        {
			var retryAttempt = 0;
			// The request is rebuilt on each pass, because an HttpRequestMessage cannot be sent
			// twice.
			while (true)
			{
				// The query filters to the user's own shifts whose shared start and end both fall
				// inside the window, formatted as round-trip "o" timestamps.
				using var request = new HttpRequestMessage(HttpMethod.Get, $"https://graph.microsoft.com/beta/users/{userObjectId}/joinedTeams/getShifts?$select=id,sharedShift,lastModifiedDateTime&$filter=userId eq '{userObjectId}' and sharedShift/startDateTime ge {dateStart:o} and sharedShift/endDateTime le {dateEnd:o}");
                request.Headers.Add("Authorization", authHeader);
                using var response = await httpClient.SendAsync(request, cancellationToken);

                // Only a 429 that carries a Retry-After header is retried. A 429 without that
                // header falls through to the failure branch below.
                if (response.StatusCode == HttpStatusCode.TooManyRequests && response.Headers.RetryAfter != null)
				{
					retryAttempt++;
					// Counts 429s. Responses one to four are waited out and retried, and the fifth
					// ends the call with null, so at most five requests are sent.
					if (retryAttempt >= MaxAttempts)
					{
						logger.LogInformation("Too many attempts during shifts synchronization.");
                        return null;
					}

					var retryAfter = response.Headers.RetryAfter;
					TimeSpan? delayNeeded = null;

					// A relative delay is used as given. An absolute date becomes the time left
					// until then, clamped at zero, so a date already passed retries at once. With
					// neither, there is no wait.
					if (retryAfter.Delta is { } delay)
					{
						delayNeeded = delay;
					}
					else if (retryAfter.Date is { } retryDate)
					{
						var untilRetry = retryDate.UtcDateTime - DateTime.UtcNow;
						delayNeeded = untilRetry > TimeSpan.Zero ? untilRetry : TimeSpan.Zero;
					}

					await Task.Delay(delayNeeded ?? TimeSpan.Zero, cancellationToken);
                    continue;
                }

                // Any other non-success status returns null, which triggers the v1 fallback.
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogInformation("Shifts synchronization failed with code {Code}", (int)response.StatusCode);
                    return null;
                }

                using var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken);
                var graphResponse = await JsonSerializer.DeserializeAsync<ShiftCollectionBetaResponseModel>(responseStream, cancellationToken: cancellationToken);

                // A body without a value array also returns null and triggers the fallback. An
                // empty array returns an empty list, which counts as success.
                return graphResponse?.Value?.Select(s => new TeamsShiftModel
                {
                    GraphShiftId = s.Id,
                    Start = s.SharedShift?.StartDateTime?.UtcDateTime,
                    End = s.SharedShift?.EndDateTime?.UtcDateTime,
                    LastModifiedDateTime = s.lastModifiedDateTime?.UtcDateTime,
                }).ToList();

            }
        }

        /// <summary>
        /// v1 fallback. It lists the user's joined teams, reads each team's schedule shifts in the
        /// window, and keeps the shifts assigned to this user. It returns null when any Graph call
        /// fails.
        /// </summary>
        private async Task<List<TeamsShiftModel>?> GetPersonShiftsV1Async(
            string userObjectId,
            DateTime dateStart,
            DateTime dateEnd,
            GraphServiceClient graphClient,
            CancellationToken cancellationToken
        )
        {
            try
            {
                var joinedTeamsResponse = await graphClient.Users[userObjectId].JoinedTeams.GetAsync(config =>
                {
                    config.Options.Add(new RetryHandlerOption { MaxRetry = MaxAttempts });
                }, cancellationToken);

                // No teams response gives an empty, non-null list, so the caller treats it as "no
                // shifts" and deletes stored ones in the window.
                if (joinedTeamsResponse == null)
                    return new List<TeamsShiftModel>();

                var joinedTeams = await GraphApiHelper.ExtractItemsAsync<Team, TeamCollectionResponse>(joinedTeamsResponse, graphClient, cancellationToken);

                List<Shift> shifts = new List<Shift>();
                foreach (var team in joinedTeams)
                {
                    // Cached per team for 10 minutes and keyed only by team id, so colleagues in
                    // the same team reuse one fetch. This is why the result is filtered by user
                    // below.
                    var teamsShiftsResponse = await CacheUtil.GetOrCreateCachedItemAsync<List<Shift>?>($"Shifts_{team.Id}", async () =>
                    {
                        try
                        {
                            var shiftsResponse = await graphClient.Teams[team.Id].Schedule.Shifts.GetAsync(config =>
                            {
                                // Keeps shifts whose shared start and end both fall inside the
                                // window.
                                config.QueryParameters.Filter = $"sharedShift/startDateTime ge {dateStart:o} and sharedShift/endDateTime le {dateEnd:o}";
                                config.Options.Add(new RetryHandlerOption { MaxRetry = MaxAttempts });
                            }, cancellationToken);

                            if (shiftsResponse == null)
                                return new List<Shift>();

                            return await GraphApiHelper.ExtractItemsAsync<Shift, ShiftCollectionResponse>(shiftsResponse, graphClient, cancellationToken);
                        }
                        catch (ODataError oDataError) when (oDataError.ResponseStatusCode == 429)
                        {
                            // A 429 here is logged, then rethrown to the outer handler, which logs
                            // it again and returns null.
                            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Too many attempts during shifts synchronization");
                            throw;
                        }
                        catch (ODataError oDataError) when (oDataError.ResponseStatusCode == 404 && oDataError.Message?.Contains("TeamNotFound") == true)
                        {
                            // A 404 whose message mentions TeamNotFound counts as a team with no
                            // shifts instead of a failure.
                            return new List<Shift>();
                        }
                        catch (ODataError oDataError)
                        {
                            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Error during shifts synchronization");
                            throw;
                        }
                    }, TimeSpan.FromMinutes(10));

                    shifts.AddRange(teamsShiftsResponse);
                }

                // Team schedules contain everyone's shifts, so only those assigned to this user's
                // object id are returned.
                return shifts.Where(s => s.UserId == userObjectId)
                                .Select(s => new TeamsShiftModel()
                                {
                                    GraphShiftId = s.Id,
                                    Start = s.SharedShift?.StartDateTime?.UtcDateTime,
                                    End = s.SharedShift?.EndDateTime?.UtcDateTime,
                                    LastModifiedDateTime = s.LastModifiedDateTime?.UtcDateTime
                                })
                                .ToList();
            }
            catch (ODataError oDataError) when (((ApiException)oDataError).ResponseStatusCode == 429)
            {
                // Any Graph failure, including one rethrown from a team's shift fetch, makes the
                // method return null so the caller changes nothing.
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Too many attempts while getting teams during shifts synchronization");
            }
            catch (ODataError oDataError)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(oDataError, "Error while getting teams during shifts synchronization");
            }

			return null;
        }

		#endregion

		/// <summary>
		/// Builds the Authorization header value for the Graph default scope, using the given
		/// application type's registration in the tenant.
		/// </summary>
		private string GetAuthorization(string azureTenantId, IWebServiceAuthenticationProvider.ApplicationType applicationType) => azureAdService.GetApiAuthProvider().GetAuthorizationHeaderValue("https://graph.microsoft.com/.default", applicationType, azureTenantId);

		/// <summary>
		/// A feature counts as active only when AAD login is in use and the feature is enabled in
		/// the tenant service.
		/// </summary>
		private bool IsSynchronizationActive(Feature feature) => azureAdService.ShouldUseAADLogin() && msEntraTenantService.IsFeatureEnabled(feature);
    }
}
