/*
 * Runs the API object sorting for scheduled jobs. A full run sorts every object, then detects
 * cycles over the previous UTC day. An incremental run sorts only objects changed since a stored
 * last sort time, then moves that stored time forward.
 */
using Mimerex.Service.Helpers;
using Mimerex.Service.Providers;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Implementation;

/// <summary>
///     Service for AutomaticObjectSorting
/// </summary>
internal class AutomaticObjectSortingService : ServiceBase, IAutomaticObjectSortingService
{
    private readonly IPropertyService propertyService;
    private readonly Mimerex.API.AM.Service.IAutomaticObjectSortingService automaticObjectSortingService;

    public AutomaticObjectSortingService(ILogger<AutomaticObjectSortingService> logger, IPropertyService propertyService, Mimerex.API.AM.Service.IAutomaticObjectSortingService automaticObjectSortingService)
        : base(logger)
    {
        this.propertyService = propertyService;
        this.automaticObjectSortingService = automaticObjectSortingService;
    }

    public async Task SortAllObjectsAsync(CancellationToken cancellationToken)
    {
        Logger.LogTrace("");
        await automaticObjectSortingService.SortAllObjectsAsync(cancellationToken);
        // Run at 08:00 UTC on any day, this yields 23:59:59 of the previous day, and
        // yesterday.Date is that day's midnight, so the window covers the whole prior day.
        DateTime yesterday = DateTime.UtcNow.Date.AddDays(-1).AddHours(23).AddMinutes(59).AddSeconds(59);
        await automaticObjectSortingService.DetectCyclesAsync(yesterday.Date, yesterday, cancellationToken);
        Logger.LogTrace("The sorting of all the objects has finished.");
    }

    public async Task SortSpecificObjectsAsync(CancellationToken cancellationToken)
    {
        Logger.LogTrace("");
        // The time is taken before sorting, so changes made during the sort fall after it and are
        // picked up next run; it is stored only after the sort returns, so an exception keeps the
        // old time.
        var lastSortingTime = DateTime.UtcNow;
        await automaticObjectSortingService.SortLastChangedObjectsAsync(propertyService.ObjectRules_LastSortTime, cancellationToken);
        propertyService.ObjectRules_LastSortTime = lastSortingTime;
        Logger.LogTrace("The sorting of the specific objects has finished.");
    }
}
