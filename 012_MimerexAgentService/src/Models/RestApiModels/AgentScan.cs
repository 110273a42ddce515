/*
 * Scan upload body: the scan id plus the scan content as a string.
 */
using System.Runtime.Serialization;

namespace Mimerex.AgentService.Models.RestApiModels;

[DataContract]
public class AgentScan : AgentScanBase
{
    [DataMember(Name = "scanId")]
    public int ScanId { get; set; }

    [DataMember(Name = "contentBytes")]
    public string ContentBytes { get; set; }
}
