using System.Runtime.Serialization;

namespace Mimerex.Snmp.Scanner.Models;

/// <summary>
/// Setttings of the mimerexAsset system.
/// </summary>
[DataContract]
public class AssetSettings
{
    /// <summary>
    /// Synchronization computers with domain prefix.
    /// </summary>
    [DataMember(Name = "createComputersWithDomainName")]
    public bool CreateComputersWithDomainName { get; set; }
}
