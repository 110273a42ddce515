/*
 * Installer payload returned by the server, with the file name defaulting to the agent MSI name.
 */
using System.Runtime.Serialization;

namespace Mimerex.AgentService.Models.RestApiModels;

[DataContract]
public class AgentInstaller:ODataResponse
{
    public const string AgentMsiName = "MimerexAssetAgent.msi";

    [DataMember(Name = "contentBytes")]
    public string ContentBytes { get; set; }

    [DataMember(Name = "name")]
    public string Name { get; set; } = AgentMsiName;
}
