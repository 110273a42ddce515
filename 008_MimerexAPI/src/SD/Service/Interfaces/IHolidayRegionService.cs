/*
 * Declares region suggestion lookups, either by free-text query or by a set of region ids, each
 * returning read-only suggestion models asynchronously.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.SD.Model.Holidays;

namespace Mimerex.API.SD.Service.Interfaces;

public interface IHolidayRegionService
{
    Task<IReadOnlyCollection<HolidayRegionSuggestModel>> FindRegionSuggestionsAsync(string query, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<HolidayRegionSuggestModel>> GetRegionSuggestionsByIdsAsync(IReadOnlyCollection<int> regionIds, CancellationToken cancellationToken);
}
