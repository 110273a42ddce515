/*
 * Scan kinds, with lowercase EnumMember names for DataContract and a string converter for
 * System.Text.Json.
 */
using System.Runtime.Serialization;

namespace Mimerex.AgentService.Models.RestApiModels;

[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
public enum ScanType
{
    [EnumMember(Value = "unknown")]
    Unknown,

    [EnumMember(Value = "hw")]
    Hw,

    [EnumMember(Value = "sw")]
    Sw
}
