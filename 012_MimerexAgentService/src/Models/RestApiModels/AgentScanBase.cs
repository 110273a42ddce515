/*
 * Fields shared by the agent payloads: an auth key and a hostname defaulting to "<Unknown>".
 */
using System.Runtime.Serialization;

namespace Mimerex.AgentService.Models.RestApiModels;

[DataContract]
public class AgentScanBase
{
    [DataMember(Name = "authKey")]
    public string AuthKey { get; set; }

    [DataMember(Name = "hostname")]
    public string Hostname { get; set; } = "<Unknown>";
}
