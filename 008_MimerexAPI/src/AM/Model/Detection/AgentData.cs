using System.Runtime.Serialization;

namespace Mimerex.API.AM.Model.Detection;

/// <summary>
/// What a scan says about the computer it comes from (the "computerInfo" of a JSON scan): names,
/// the scan it answers, and the identifiers a computer is recognized by.
/// </summary>
[DataContract]
public class AgentData
{
    [DataMember(Name = "hostname")]
    public string Hostname { get; set; }

    [DataMember(Name = "dnsDomain")]
    public string DnsDomain { get; set; }

    [DataMember(Name = "scanId")]
    public int ScanId { get; set; }

    [DataMember(Name = "mimerexAgentDeviceId")]
    public string MimerexAgentDeviceId { get; set; }

    [DataMember(Name = "biosSerialNumber")]
    public string BiosSerialNumber { get; set; }

    [DataMember(Name = "macAddresses")]
    public string[] MacAddresses { get; set; }

    [DataMember(Name = "model")]
    public string Model { get; set; }

    [DataMember(Name = "chassisTypeId")]
    public int ChassisTypeId { get; set; }

    /// <summary>Hostname with its DNS domain, or the bare hostname when there is no domain.</summary>
    public string FqdnHostname => string.IsNullOrEmpty(DnsDomain) ? Hostname : Hostname + "." + DnsDomain;
}
