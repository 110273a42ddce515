/*
 * Shapes a CMDB object row for queries. It exposes the object's name, kind, tree path, creation
 * dates, links and parent ID under XML-encoded wire names, and re-points the inherited Id key onto
 * ObjectId.
 */
using Mimerex.API.Data.Representations.CMDB;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class Object : QueryModelBase
{
    /// <summary>
    /// Id overrides the base key and only forwards to ObjectId, so the same number is serialized
    /// twice, as "id" and as "Object_x0020_id", and setting either one changes both.
    /// </summary>
    [DataMember(Name = "id")]
    [Key]
    public override int Id { get => ObjectId; set => ObjectId = value; }

    [DataMember(Name = "Object_x0020_id")]
    public virtual int ObjectId { get; set; }

    [DataMember(Name = "Object_x0020_name")]
    public virtual string? ObjectName { get; set; }

    [DataMember(Name = "Object_x0020_kind")]
    public virtual string? ObjectKind { get; set; }

    [DataMember(Name = "Path_x0020_in_x0020_tree")]
    public virtual string? PathInTree { get; set; }

    [DataMember(Name = "Object_x0020_of_x0020_Computer_x0020_type")]
    public virtual string? ObjectOfComputerType { get; set; }

    /// <summary>
    /// _x0028_ and _x0029_ encode parentheses and _x002D_ a hyphen, so these names are the encoded
    /// forms of "Created (UTC)" and "Created - Month starting (UTC)".
    /// </summary>
    [DataMember(Name = "Created_x0020__x0028_UTC_x0029_")]
    public virtual DateTimeOffset? CreatedUTC { get; set; }

    [DataMember(Name = "Created_x0020__x002D__x0020_Month_x0020_starting_x0020__x0028_UTC_x0029_")]
    public virtual DateTimeOffset? CreatedMonthStartingUTC { get; set; }

    [DataMember(Name = nameof(ObjectRepresentation.Warning))]
    public virtual string? Warning { get; set; }
    [DataMember(Name = nameof(ObjectRepresentation.LinkDiagramUrl))]
    public virtual string? LinkDiagramUrl { get; set; }
    [DataMember(Name = nameof(ObjectRepresentation.Url))]
    public virtual string? Url { get; set; }
    /// <summary>
    /// ParentId is nullable, so an object with no parent serializes null rather than 0.
    /// </summary>
    [DataMember(Name = "Parent_x0020_id")]
    public virtual int? ParentId { get; set; }

}
