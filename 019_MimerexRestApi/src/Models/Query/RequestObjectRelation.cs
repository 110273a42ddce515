/*
 * Pairs an object id with a request id. Both are non-nullable ints, so missing values read as 0.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class RequestObjectRelation : QueryModelBase
{
    [DataMember(Name = "ObjectId")] public virtual int ObjectId { get; set; }
    [DataMember(Name = "RequestId")] public virtual int RequestId { get; set; }
}
