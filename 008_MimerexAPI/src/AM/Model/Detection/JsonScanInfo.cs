/*
 * Describes a scan request read from JSON, with each DataMember name giving its lowercase key,
 * plus software include and exclude filters and a full-scan flag.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.API.AM.Model.Detection;

[DataContract]
public class JsonScanInfo
{
    [DataMember(Name = "type")]
    public string Type { get; set; }

    [DataMember(Name = "date")]
    public DateTime Date { get; set; } = DateTime.MinValue;

    [DataMember(Name = "swInclude")]
    public string SwInclude { get; set; } = string.Empty;

    [DataMember(Name = "swExclude")]
    public string SwExclude { get; set; } = string.Empty;

    [DataMember(Name = "isFullSwScan")]
    public bool IsFullSwScan { get; set; }
}
