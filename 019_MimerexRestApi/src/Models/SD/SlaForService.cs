/*
 * An SLA offered for a service, tied to it by ServiceId. IsDefault is a plain flag, and nothing
 * here stops two entries for one service from both setting it.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class SlaForService
    {
        
        [DataMember(Name = "id")]
        public int Id { get; set; } 


        [DataMember(Name = "name")]
        public string Name { get; set; }


        [DataMember(Name = "description")]
        public string Description { get; set; }


        [DataMember(Name = "isDefault")]
        public bool IsDefault { get; set; }


        [DataMember(Name = "serviceId")]
        public int ServiceId { get; set; }
    }
}
