/*
 * Holiday entry mapped to JSON by System.Text.Json, with a date-only value and two strings that
 * start empty rather than null.
 */
using System.Text.Json.Serialization;

namespace Mimerex.API.SD.Model.Holidays
{
    public sealed class HolidayModel
    {
        [JsonPropertyName("date")]
        public DateOnly Date { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("countryCode")]
        public string CountryCode { get; set; } = string.Empty;
    }
}
