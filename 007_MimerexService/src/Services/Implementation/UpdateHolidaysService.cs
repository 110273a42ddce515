/*
 * Refreshes the opening hours cache for every opening hours record the repository returns, using
 * each record's id to select the entry.
 */
using Mimerex.API.SD.Repository;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    internal class UpdateHolidaysService : ServiceBase, IUpdateHolidaysService
    {
        private readonly IOpeningHoursRepository openingHoursRepository;

        public UpdateHolidaysService(
            ILogger<UpdateHolidaysService> logger,
            IOpeningHoursRepository openingHoursRepository) : base(logger)
        {
            this.openingHoursRepository = openingHoursRepository;
        }

        public async Task UpdateOpeningHoursAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            var openingHoursList = await openingHoursRepository.GetAllAsync(cancellationToken);
            // Each cache update is awaited before the next one starts, so records are refreshed
            // one at a time. An exception stops the loop and leaves the later records unrefreshed.
            // An empty list does nothing.
            foreach (var openingHour in openingHoursList)
            {
                await openingHoursRepository.UpdateCacheAsync(openingHour.iOpeningHoursId, cancellationToken);
            }
        }
    }
}
