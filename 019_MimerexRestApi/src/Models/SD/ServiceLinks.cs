/*
 * Holds the navigation links of a service under fixed names. Service fills it on each read, and
 * ParentService or TargetService stay null when the matching id is absent.
 */
using Mimerex.RestApi.Models.AM;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class ServiceLinks
    {
        [DataMember(Name = "self")]
        public Link Self { get; set; }


        [DataMember(Name = "parentService")]
        public Link ParentService { get; set; }


        [DataMember(Name = "childServices")]
        public Link ChildServices { get; set; }


        [DataMember(Name = "targetService")]
        public Link TargetService { get; set; }
    }
}
