/*
 * JSON shapes for a shift list response and a flat shift record: the response wraps a value array
 * of shifts, each with an id, a sharedShift holding start and end offsets, and a last modified
 * time.
 */
using System.Text.Json.Serialization;

namespace Mimerex.API.SD.Model.SolverAvailability
{
    public class ShiftCollectionBetaResponseModel
    {
        [JsonPropertyName("value")]
        public List<ShiftBetaModel> Value { get; set; } = new List<ShiftBetaModel>();
    }

    public class ShiftBetaModel
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("sharedShift")]
        public SharedShiftBetaModel SharedShift { get; set; }
        /// <summary>
        /// With no JsonPropertyName this binds by its own camel-case name, lastModifiedDateTime.
        /// </summary>
        public DateTimeOffset? lastModifiedDateTime { get; set; }
    }

    public class SharedShiftBetaModel
    {
        [JsonPropertyName("startDateTime")]
        public DateTimeOffset? StartDateTime { get; set; }

        [JsonPropertyName("endDateTime")]
        public DateTimeOffset? EndDateTime { get; set; }
    }

    public class TeamsShiftModel
    {
        public string? GraphShiftId { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public DateTime? LastModifiedDateTime { get; set; }
    }
}
