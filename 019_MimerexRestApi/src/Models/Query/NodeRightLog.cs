/*
 * Models one log row about rights on a node as a data contract. Text members name the group, user,
 * modifier, class and object involved, and each right flag (create, read, write, delete, move,
 * recursive) sits beside an ...Old partner. Every wire name comes from nameof on
 * NodeRightLogRepresentation, so the serialized names equal that representation's property names.
 */
using Mimerex.API.Data.Representations.Configure.Log;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class NodeRightLog : QueryModelBase
{
    [DataMember(Name = nameof(NodeRightLogRepresentation.Class))]
    public virtual string? Class { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.ClassOld))]
    public virtual string? ClassOld { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.Create))]
    public virtual bool? Create { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.CreateOld))]
    public virtual bool? CreateOld { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.Delete))]
    public virtual bool? Delete { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.DeleteOld))]
    public virtual bool? DeleteOld { get; set; }

    /// <summary>
    /// Group, ModifiedBy and User have no ...Old partner, unlike Class and Object.
    /// </summary>
    [DataMember(Name = nameof(NodeRightLogRepresentation.Group))]
    public virtual string? Group { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.ModifiedBy))]
    public virtual string? ModifiedBy { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.Move))]
    public virtual bool? Move { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.MoveOld))]
    public virtual bool? MoveOld { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.Object))]
    public virtual string? Object { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.ObjectOld))]
    public virtual string? ObjectOld { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.Read))]
    public virtual bool? Read { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.ReadOld))]
    public virtual bool? ReadOld { get; set; }

    /// <summary>
    /// Recursive is a plain bool, so unlike RecursiveOld it cannot be null and reads as false when
    /// unset.
    /// </summary>
    [DataMember(Name = nameof(NodeRightLogRepresentation.Recursive))]
    public virtual bool Recursive { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.RecursiveOld))]
    public virtual bool? RecursiveOld { get; set; }

    /// <summary>
    /// As a non-nullable DateTimeOffset, TimeStamp defaults to DateTimeOffset.MinValue when no
    /// value is set.
    /// </summary>
    [DataMember(Name = nameof(NodeRightLogRepresentation.TimeStamp))]
    public virtual DateTimeOffset TimeStamp { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.User))]
    public virtual string? User { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.Write))]
    public virtual bool? Write { get; set; }

    [DataMember(Name = nameof(NodeRightLogRepresentation.WriteOld))]
    public virtual bool? WriteOld { get; set; }
}
