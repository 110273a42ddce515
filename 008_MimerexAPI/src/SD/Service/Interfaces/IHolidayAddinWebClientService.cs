/*
 * Declares a client that fetches holiday regions, and the holidays for a country code, both
 * asynchronously as read-only collections.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.SD.Model.Holidays;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface IHolidayAddinWebClientService
    {
        Task<IReadOnlyCollection<HolidayRegionModel>> GetRegionsAsync(CancellationToken cancellationToken);

        Task<IReadOnlyCollection<HolidayModel>> GetHolidaysAsync(string countryCode, CancellationToken cancellationToken);
    }
}
