/*
 * Pairs an object ID with a person ID; both are nullable and named after the matching
 * ObjectPersonReadRepresentation properties.
 */
using Mimerex.API.Data.Representations.CMDB;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class ObjectPersonRead : QueryModelBase
{
    [DataMember(Name = nameof(ObjectPersonReadRepresentation.ObjectId))]
    public virtual int? ObjectId { get; set; }

    [DataMember(Name = nameof(ObjectPersonReadRepresentation.PersonId))]
    public virtual int? PersonId { get; set; }
}
