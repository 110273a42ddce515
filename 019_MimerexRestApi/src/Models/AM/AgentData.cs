using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.AM;

/// <summary>
/// Device identity an agent sends when it asks whether a scan is requested (as the agent, 012, sends it).
/// </summary>
[DataContract]
public class AgentData : AgentScanBase
{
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

    [DataMember(Name = "agentVersion")]
    public string AgentVersion { get; set; }

    /// <summary>
    /// Sent under the JSON name "domain", not the property name.
    /// </summary>
    [DataMember(Name = "domain")]
    public string DnsDomain { get; set; }
}
