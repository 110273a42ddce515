/*
 * Declares holiday storage. Regions are read, upserted from HolidayRegionModel values, and
 * filtered to used ones. Holidays are synchronized per region entity, marked loaded for a set of
 * years with a revision time, and the latest revision is read back. Every member is async and
 * takes a CancellationToken.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model.Holidays;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IHolidayRepository
{
	Task<IReadOnlyCollection<tBankHolidayRegion>> GetRegionsAsync(CancellationToken cancellationToken);
	Task<tBankHolidayRegion> GetRegionByIdAsync(int bankHolidayRegionId, CancellationToken cancellationToken);
	Task UpsertRegionsAsync(IReadOnlyCollection<HolidayRegionModel> regions, CancellationToken cancellationToken);
	Task<IReadOnlyCollection<tBankHolidayRegion>> GetUsedRegionsAsync(CancellationToken cancellationToken);
	/// <summary>
	/// Returns the opening-hours ids linked to one region id.
	/// </summary>
	Task<IReadOnlyCollection<int>> GetOpeningHoursIdsByRegionAsync(int bankHolidayRegionId, CancellationToken cancellationToken);
	Task SynchronizeHolidaysAsync(tBankHolidayRegion region, IReadOnlyCollection<HolidayModel> holidays, CancellationToken cancellationToken);
	/// <summary>
	/// Takes the region id, the years covered, and a revision DateTime, whereas
	/// GetLatestHolidayRevisionAsync returns a nullable DateTime for the same id.
	/// </summary>
	Task MarkHolidaysLoadedAsync(int bankHolidayRegionId, IReadOnlyCollection<int> years, DateTime revision, CancellationToken cancellationToken);
	Task<DateTime?> GetLatestHolidayRevisionAsync(int bankHolidayRegionId, CancellationToken cancellationToken);
	/// <summary>
	/// Suggestions come either from a free-text query or from a collection of region ids, both as
	/// HolidayRegionSuggestModel.
	/// </summary>
	Task<IReadOnlyCollection<HolidayRegionSuggestModel>> FindRegionSuggestionsAsync(string query, CancellationToken cancellationToken);
	Task<IReadOnlyCollection<HolidayRegionSuggestModel>> GetRegionSuggestionsByIdsAsync(IReadOnlyCollection<int> regionIds, CancellationToken cancellationToken);
}
