/*
 * Fetches JSON lists from the add-in web, either the holiday regions or one country's holidays.
 * Both calls go through one helper that builds the URL from the AddinWebUrl property and a
 * relative path.
 */
using System.Net.Http.Json;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Model.Holidays;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service;

/// <summary>
/// Reads holiday regions and holidays from the add-in web (AddinWebUrl). With no AddinWebUrl set
/// there is nowhere to ask: both calls log it and return nothing.
/// </summary>
internal class HolidayAddinWebClientService : ServiceBase, IHolidayAddinWebClientService
{
    /// <summary>
    /// The AddinWebUrl value is read from here on every request.
    /// </summary>
    private readonly IPropertyRepository propertyRepository;
    private readonly IHttpClientFactory httpClientFactory;

    public HolidayAddinWebClientService(IPropertyRepository propertyRepository, IHttpClientFactory httpClientFactory)
    {
        this.propertyRepository = propertyRepository;
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IReadOnlyCollection<HolidayRegionModel>> GetRegionsAsync(CancellationToken cancellationToken)
    {
        return await GetAsync<HolidayRegionModel>("api/holidays/regions", cancellationToken);
    }

    public async Task<IReadOnlyCollection<HolidayModel>> GetHolidaysAsync(string countryCode, CancellationToken cancellationToken)
    {
        // The country code is escaped so that characters such as '/' or spaces stay within one
        // path segment; for example, "de at" becomes "de%20at".
        return await GetAsync<HolidayModel>($"api/holidays/{Uri.EscapeDataString(countryCode)}", cancellationToken);
    }

    private async Task<IReadOnlyCollection<T>> GetAsync<T>(string path, CancellationToken cancellationToken)
    {
        // Trailing slashes are trimmed so that the join below never doubles them; for example,
        // "base/" plus "api/holidays/regions" gives "base/api/holidays/regions".
        var addinWebUrl = propertyRepository.AddinWebUrl.Value?.TrimEnd('/');
        if (string.IsNullOrWhiteSpace(addinWebUrl))
        {
            Log.Info("AddinWebUrl property is empty, no holidays to read.");
            return Array.Empty<T>();
        }

        using var httpClient = httpClientFactory.CreateClient();
        // A JSON null body deserializes to null here, while HTTP error statuses and malformed JSON
        // throw out of this method.
        var items = await httpClient.GetFromJsonAsync<List<T>>($"{addinWebUrl}/{path}", cancellationToken);
        // Null becomes an empty array, so callers can read Count without a null check.
        return (IReadOnlyCollection<T>?)items ?? Array.Empty<T>();
    }
}
