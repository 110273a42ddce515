/*
 * OData response carrying the agent version, which is "0.0.0" when the server omits it.
 */
using System.Runtime.Serialization;

namespace Mimerex.AgentService.Models.RestApiModels;

[DataContract]
public class Agent : ODataResponse
{
    [DataMember(Name = "version")]
    public string Version { get; set; } = "0.0.0";
}
