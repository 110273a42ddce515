/*
 * Data contract describing an agent's next scheduled scan: a scan id, a ScanType value, a SwFull
 * flag and SwInclude and SwExclude strings, each under a camelCase member name.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.AM
{
    [DataContract]
    public class AgentNextScheduledScan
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
}
