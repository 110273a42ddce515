/*
 * Runs object sorting through the API sorting service. A full sort is followed by cycle detection
 * over the whole previous UTC day. An incremental sort starts from a stored last-sort time and
 * moves that time forward once the sort completes.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services
{
    internal class AutomaticObjectSortingService : ServiceBase, Interfaces.IAutomaticObjectSortingService
    {
        private readonly IPropertyService propertyService;
        private readonly API.AM.Service.Interfaces.IAutomaticObjectSortingService automaticObjectSortingService;

        public AutomaticObjectSortingService(
            ILogger<AutomaticObjectSortingService> logger,
            IPropertyService propertyService,
            API.AM.Service.Interfaces.IAutomaticObjectSortingService automaticObjectSortingService)
            : base(logger)
        {
            this.propertyService = propertyService;
            this.automaticObjectSortingService = automaticObjectSortingService;
        }

        public async Task SortAllObjectsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            await automaticObjectSortingService.SortAllObjectsAsync(cancellationToken);

            // From is midnight of the previous UTC day and to is 23:59:59 of that same day,
            // whatever time of day this runs.
            DateTime from = DateTime.UtcNow.Date.AddDays(-1);
            DateTime to = from.AddHours(23).AddMinutes(59).AddSeconds(59);
            await automaticObjectSortingService.DetectCyclesAsync(from, to, cancellationToken);
            logger.LogTrace("The sorting of all the objects has finished.");
        }

        public async Task SortSpecificObjectsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");

            // The time is taken before sorting starts, so the stored starting point never moves
            // past changes made while the sort ran.
            var lastSortingTime = DateTime.UtcNow;
            await automaticObjectSortingService.SortLastChangedObjectsAsync(propertyService.ObjectRules_LastSortTime, cancellationToken);

            // The time is stored only after the sort completes, so an exception leaves the
            // previous value in place.
            propertyService.ObjectRules_LastSortTime = lastSortingTime;
            logger.LogTrace("The sorting of the specific objects has finished.");
        }
    }
}
