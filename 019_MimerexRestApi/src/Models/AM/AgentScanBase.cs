/*
 * Common data contract fields for agent scan payloads: an auth key and a hostname.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.AM
{
    [DataContract]
    public class AgentScanBase
    {
        [DataMember(Name = "authKey")]
        public string AuthKey { get; set; }

        private string _hostname = "<Unknown>";
        
        [DataMember(Name = "hostname")]
        public string Hostname
        {
            get => _hostname;
            // Setting a null, empty or whitespace value stores "<Unknown>" instead.
            set => _hostname = string.IsNullOrWhiteSpace(value) ? "<Unknown>" : value;
        }
    }
}
