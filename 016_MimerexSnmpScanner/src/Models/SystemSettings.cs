using System.Runtime.Serialization;

namespace Mimerex.Snmp.Scanner.Models;

/// <summary>
/// Setttings of the mimerexAsset system.
/// </summary>
public class SystemSettings
{
    /// <summary>
    /// AAD tenant id.
    /// </summary>
    [DataMember(Name = "aadTenantId")]
    public string AadTenantId { get; set; }

    /// <summary>
    /// AAD client id.
    /// </summary>
    [DataMember(Name = "aadClientId")]
    public string AadClientId { get; set; }

    /// <summary>
    /// WA url. Additonal host address with path without WA.asmx.
    /// </summary>
    [DataMember(Name = "waUrl")]
    public string WaUrl { get; set; }

    /// <summary>
    /// Database locale id.
    /// </summary>
    [DataMember(Name = "dbLocaleId")]
    public int DbLocaleId { get; set; }
}
