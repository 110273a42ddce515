/*
 * Describes a link of a named type from one request to another. Both identifiers are plain ints,
 * so an absent identifier reads as 0.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    [DataContract()]
    public class RequestRelation : QueryModelBase
    {
        [DataMember(Name="Link_x0020_type")]
        public virtual string LinkType { get; set; }
        [DataMember(Name="RelatedRequestId")]
        public virtual int RelatedRequestId { get; set; }
        [DataMember(Name="RequestId")]
        public virtual int RequestId { get; set; }
    }
}
