/*
 * Country code and name pair mapped to JSON, both starting as empty strings rather than null.
 */
using System.Text.Json.Serialization;

namespace Mimerex.API.SD.Model.Holidays
{
    public sealed class HolidayRegionModel
    {
        [JsonPropertyName("countryCode")]
        public string CountryCode { get; set; } = string.Empty;

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;
    }
}
