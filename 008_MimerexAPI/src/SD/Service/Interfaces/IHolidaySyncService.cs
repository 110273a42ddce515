/*
 * Declares holiday synchronization for all regions or for one region, plus a refresh status query
 * that accepts a null region id. UpdateRegionHolidaysJobAsync takes no cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.SD.Model.Holidays;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface IHolidaySyncService
    {
        Task UpdateHolidaysAsync(CancellationToken cancellationToken);
        Task UpdateRegionHolidaysAsync(int bankHolidayRegionId, CancellationToken cancellationToken);
        Task UpdateRegionHolidaysJobAsync(int bankHolidayRegionId);
        Task<HolidayRegionRefreshStatusModel> GetRegionRefreshStatusAsync(int? bankHolidayRegionId, CancellationToken cancellationToken);
    }
}
