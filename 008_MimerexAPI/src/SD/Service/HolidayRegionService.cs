/*
 * Answers region suggestion requests, either by search text or by a set of ids. It hands both
 * straight to the holiday repository and adds no filtering or caching of its own.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Model.Holidays;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service;

internal class HolidayRegionService : ServiceBase, IHolidayRegionService
{
    private readonly IHolidayRepository holidayRepository;

    public HolidayRegionService(IHolidayRepository holidayRepository)
    {
        this.holidayRepository = holidayRepository;
    }

    /// <summary>
    /// The query reaches the repository exactly as given, so any handling of empty or null text
    /// happens there.
    /// </summary>
    public Task<IReadOnlyCollection<HolidayRegionSuggestModel>> FindRegionSuggestionsAsync(string query, CancellationToken cancellationToken)
        => holidayRepository.FindRegionSuggestionsAsync(query, cancellationToken);

    public Task<IReadOnlyCollection<HolidayRegionSuggestModel>> GetRegionSuggestionsByIdsAsync(IReadOnlyCollection<int> regionIds, CancellationToken cancellationToken)
        => holidayRepository.GetRegionSuggestionsByIdsAsync(regionIds, cancellationToken);
}
