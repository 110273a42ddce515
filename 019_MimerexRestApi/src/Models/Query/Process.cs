/*
 * Exposes a process's name, description and admin link, each a nullable string named after the
 * matching ProcessRepresentation property.
 */
using Mimerex.API.Data.Representations.ITSM;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class Process : QueryModelBase
{
    [DataMember(Name = nameof(ProcessRepresentation.Description))]
    public virtual string? Description { get; set; }
    [DataMember(Name = nameof(ProcessRepresentation.Name))]
    public virtual string? Name { get; set; }
    [DataMember(Name = nameof(ProcessRepresentation.AdminUrl))]
    public virtual string? AdminUrl { get; set; }
}
