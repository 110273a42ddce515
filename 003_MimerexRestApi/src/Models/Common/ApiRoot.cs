/*
 * Carries the service's name and its two version strings as a JSON object whose keys are set by
 * the DataMember names.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.Common
{
    [DataContract]
    public class ApiRoot
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "mimerexVersion")]
        public string MimerexVersion { get; set; }

        [DataMember(Name = "apiVersion")]
        public string ApiVersion { get; set; }
    }
}
