/*
 * Holds the four links that Service builds for itself, its parent, its children query and its
 * target service. The parent and target links are null when their ids are absent.
 */
using Mimerex.Rest.Api.Models.AM;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class ServiceLinks
    {
        #region Properties

        [DataMember(Name = "self")]
        public Link Self { get; set; }

        [DataMember(Name = "parentService")]
        public Link ParentService { get; set; }

        [DataMember(Name = "childServices")]
        public Link ChildServices { get; set; }

        [DataMember(Name = "targetService")]
        public Link TargetService { get; set; }

        #endregion
    }
}
