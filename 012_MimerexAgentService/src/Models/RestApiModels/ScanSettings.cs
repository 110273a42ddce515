/*
 * Scan request returned by the server: the scan id, hardware or software type, a full-scan flag,
 * and include and exclude patterns.
 */
using System.Runtime.Serialization;

namespace Mimerex.AgentService.Models.RestApiModels;

[DataContract]
public class ScanSettings : ODataResponse
{
    [DataMember(Name = "scanId")]
    public int ScanId { get; set; }

    [DataMember(Name = "scanType")]
    public ScanType ScanType { get; set; }

    [DataMember(Name = "swFull")]
    public bool SwFull { get; set; }

    [DataMember(Name = "swInclude")]
    public string SwInclude { get; set; }

    [DataMember(Name = "swExclude")]
    public string SwExclude { get; set; }
}
