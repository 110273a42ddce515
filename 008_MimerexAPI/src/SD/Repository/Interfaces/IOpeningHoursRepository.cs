/*
 * Declares opening-hours reads, a per-id active check, a per-id cache update, and holiday-region
 * country codes in use.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IOpeningHoursRepository
{
	Task<IEnumerable<tOpeningHours>> GetAllAsync(CancellationToken cancellationToken);
	/// <summary>
	/// Synchronous, unlike the other members, which take a CancellationToken.
	/// </summary>
	bool IsCurrentlyActive(int openingHoursId);
	Task UpdateCacheAsync(int id, CancellationToken cancellationToken);
	Task<int> GetConfiguredOpeningHoursCountAsync(CancellationToken cancellationToken);
	Task<IReadOnlyCollection<string>> GetUsedHolidayRegionCountryCodesAsync(CancellationToken cancellationToken);
}
