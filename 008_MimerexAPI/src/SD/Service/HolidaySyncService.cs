/*
 * Keeps stored holiday data in step with the add-in web and reports whether a region needs
 * reloading. A full run upserts the fetched region list, then runs the per-region update for each
 * region in use. That update replaces the region's holidays, marks the years it received as loaded
 * at the current time, and rebuilds the cache of every opening-hours entry linked to the region.
 * The status check compares only the latest stored load time with the refresh window and never
 * calls the web.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Model.Holidays;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service;

/// <summary>
/// Refreshes the regions from the add-in web, then the holidays of every region an opening-hours
/// schedule uses, and rebuilds those schedules' cache. A region without a country code is the
/// customer's own and is never refreshed.
/// </summary>
internal class HolidaySyncService : ServiceBase, IHolidaySyncService
{
    /// <summary>Holidays loaded longer ago than this want a refresh.</summary>
    private static readonly TimeSpan RefreshAfter = TimeSpan.FromDays(31);

    private readonly IHolidayRepository holidayRepository;
    private readonly IHolidayAddinWebClientService holidayAddinWebClientService;
    private readonly IOpeningHoursRepository openingHoursRepository;

    public HolidaySyncService(IHolidayRepository holidayRepository, IHolidayAddinWebClientService holidayAddinWebClientService, IOpeningHoursRepository openingHoursRepository)
    {
        this.holidayRepository = holidayRepository;
        this.holidayAddinWebClientService = holidayAddinWebClientService;
        this.openingHoursRepository = openingHoursRepository;
    }

    public async Task UpdateHolidaysAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");

        // An empty list, for example when AddinWebUrl is not set, skips the upsert, but the used
        // regions are still refreshed.
        var regions = await holidayAddinWebClientService.GetRegionsAsync(cancellationToken);
        if (regions.Count > 0)
        {
            await holidayRepository.UpsertRegionsAsync(regions, cancellationToken);
        }

        // Regions are refreshed one at a time. Cancellation is checked between regions, and an
        // exception in one region stops the regions after it.
        foreach (var region in await holidayRepository.GetUsedRegionsAsync(cancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            await UpdateRegionHolidaysAsync(region.iBankHolidayRegionId, cancellationToken);
        }
    }

    public async Task UpdateRegionHolidaysAsync(int bankHolidayRegionId, CancellationToken cancellationToken)
    {
        Log.Trace("{BankHolidayRegionId}", bankHolidayRegionId);

        // A region that no longer exists, or one without a country code, returns without fetching
        // anything.
        var region = await holidayRepository.GetRegionByIdAsync(bankHolidayRegionId, cancellationToken);
        if (region == null || string.IsNullOrWhiteSpace(region.CountryCode))
        {
            return;
        }

        // The code is trimmed so that surrounding spaces don't end up escaped inside the URL path.
        var holidays = await holidayAddinWebClientService.GetHolidaysAsync(region.CountryCode.Trim(), cancellationToken);
        // An empty answer leaves the stored holidays untouched instead of clearing them.
        if (holidays.Count == 0)
        {
            Log.Info("No holidays received for region {Region}.", region.sBankHolidayRegion);
            return;
        }

        await holidayRepository.SynchronizeHolidaysAsync(region, holidays, cancellationToken);
        // Only years present in the answer are marked as loaded; for example, holidays spread over
        // two calendar years mark exactly those two years.
        var years = holidays.Select(h => h.Date.Year).Distinct().ToList();
        // This UTC time becomes the revision that GetRegionRefreshStatusAsync later compares
        // against the refresh window.
        await holidayRepository.MarkHolidaysLoadedAsync(bankHolidayRegionId, years, DateTime.UtcNow, cancellationToken);

        // Caches are rebuilt only after the holidays have been synchronized, so the opening hours
        // pick up the new days.
        foreach (var openingHoursId in await holidayRepository.GetOpeningHoursIdsByRegionAsync(bankHolidayRegionId, cancellationToken))
        {
            await openingHoursRepository.UpdateCacheAsync(openingHoursId, cancellationToken);
        }
    }

    /// <summary>
    /// The background job's entry point (Hangfire passes no token).
    /// </summary>
    public Task UpdateRegionHolidaysJobAsync(int bankHolidayRegionId)
        => UpdateRegionHolidaysAsync(bankHolidayRegionId, CancellationToken.None);

    public async Task<HolidayRegionRefreshStatusModel> GetRegionRefreshStatusAsync(int? bankHolidayRegionId, CancellationToken cancellationToken)
    {
        // The reasons are checked in this order: no region selected, region not found, custom
        // region, never loaded, outdated, and up to date.
        if (bankHolidayRegionId == null)
        {
            return new HolidayRegionRefreshStatusModel { Reason = HolidayRegionRefreshStatusReason.NoRegionSelected };
        }

        var region = await holidayRepository.GetRegionByIdAsync(bankHolidayRegionId.Value, cancellationToken);
        if (region == null)
        {
            return new HolidayRegionRefreshStatusModel { Reason = HolidayRegionRefreshStatusReason.RegionNotFound };
        }

        if (string.IsNullOrWhiteSpace(region.CountryCode))
        {
            return new HolidayRegionRefreshStatusModel { Reason = HolidayRegionRefreshStatusReason.CustomRegion };
        }

        var revision = await holidayRepository.GetLatestHolidayRevisionAsync(bankHolidayRegionId.Value, cancellationToken);
        if (revision == null)
        {
            return new HolidayRegionRefreshStatusModel { RequiresRefresh = true, Reason = HolidayRegionRefreshStatusReason.NotLoaded };
        }

        // The comparison is strict. With the 31-day window, a revision 40 days old is outdated,
        // one 10 days old is up to date, and one exactly 31 days old is not yet outdated.
        if (revision.Value < DateTime.UtcNow - RefreshAfter)
        {
            return new HolidayRegionRefreshStatusModel { RequiresRefresh = true, Reason = HolidayRegionRefreshStatusReason.Outdated };
        }

        return new HolidayRegionRefreshStatusModel { RequiresRefresh = false, Reason = HolidayRegionRefreshStatusReason.UpToDate };
    }
}
