/*
 * Holds a ticket's priority, impact and urgency as nullable enums, alongside localized text for
 * each; CreateTicket inherits these fields.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class PriorityImpactUrgencyFields
    {
        [DataMember(Name = "priority")]
        public PriorityEnum? Priority { get; set; }

        [DataMember(Name = "impact")]
        public ImpactEnum? Impact { get; set; }

        [DataMember(Name = "urgency")]
        public UrgencyEnum? Urgency { get; set; }

        [DataMember(Name = "priorityLocalized")]
        public string? PriorityLocalized { get; set; }

        [DataMember(Name = "impactLocalized")]
        public string? ImpactLocalized { get; set; }

        [DataMember(Name = "urgencyLocalized")]
        public string? UrgencyLocalized { get; set; }


        /// <summary>
        /// Values run from 1 (planning) to 5 (critical), so the default 0 names no priority.
        /// EnumMember gives the wire text for serializers that read that attribute.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum PriorityEnum
        {
            [EnumMember(Value = "planning")]
            Planning = 1,

            [EnumMember(Value = "low")]
            Low = 2,

            [EnumMember(Value = "medium")]
            Medium = 3,

            [EnumMember(Value = "high")]
            High = 4,

            [EnumMember(Value = "critical")]
            Critical = 5


        }

        /// <summary>
        /// Impact and urgency share a low, medium, high scale numbered 1 to 3. Their numbers do not
        /// line up with PriorityEnum, where low is 2.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum ImpactEnum
        {
            [EnumMember(Value = "low")]
            Low = 1,

            [EnumMember(Value = "medium")]
            Medium = 2,

            [EnumMember(Value = "high")]
            High = 3
        }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum UrgencyEnum
        {
            [EnumMember(Value = "low")]
            Low = 1,

            [EnumMember(Value = "medium")]
            Medium = 2,

            [EnumMember(Value = "high")]
            High = 3
        }
    }
}
