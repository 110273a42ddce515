/*
 * Scan kinds that serialize as the strings unknown, hw and sw rather than numbers.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Mimerex.RestApi.Models.AM
{
    [DataContract]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ScanType
    {
        [EnumMember(Value = "unknown")]
        Unknown = 0,

        [EnumMember(Value = "hw")]
        Hw = 1,

        [EnumMember(Value = "sw")]
        Sw = 2,
    }
}
