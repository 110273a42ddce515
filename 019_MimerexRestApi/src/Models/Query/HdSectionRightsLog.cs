/*
 * Holds one row of a log about HdSection rights as a serializable query model. Every member except
 * TimeStamp is nullable and virtual, and each has an explicit wire name set through DataMember.
 * Most names come from nameof on HdSectionRightsLogRepresentation, so renaming a property there
 * also renames the serialized field here. Each flag and each text reference appears beside an
 * ...Old partner, and each text reference (section, person, role) has an integer ID member with an
 * XML-encoded name. Id and CustomItems come from QueryModelBase.
 */
using Mimerex.API.Data.Representations.Configure.Log;

namespace Mimerex.RestApi.Models.Query;

/// <summary>
/// Because the class is a DataContract, only members marked DataMember are serialized, under the
/// names given there rather than the C# names.
/// </summary>
[DataContract]
public class HdSectionRightsLog : QueryModelBase
{
    /// <summary>
    /// nameof yields the string "ExceptionalSolver" at compile time, so the wire name follows the
    /// representation's property name, not this property's.
    /// </summary>
    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.ExceptionalSolver))]
    public virtual bool? ExceptionalSolver { get; set; }

    /// <summary>
    /// A flag and its ...Old partner are independent nullable bools: null on either side means no
    /// value, which is not the same as false.
    /// </summary>
    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.ExceptionalSolverOld))]
    public virtual bool? ExceptionalSolverOld { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.HdSection))]
    public virtual string? HdSection { get; set; }

    /// <summary>
    /// _x0020_ is the XML name encoding of a space, so this literal is the encoded form of
    /// "HdSection ID"; it is spelled out because nameof cannot produce a name containing a space.
    /// </summary>
    [DataMember(Name = "HdSection_x0020_ID")]
    public virtual int? HdSectionID { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.HdSectionOld))]
    public virtual string? HdSectionOld { get; set; }

    /// <summary>
    /// Each ID member pairs with the string member of the same stem, so HdSectionOld goes with
    /// HdSectionOldID and Person with PersonID.
    /// </summary>
    [DataMember(Name = "HdSectionOld_x0020_ID")]
    public virtual int? HdSectionOldID { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.IrregularOperator))]
    public virtual bool? IrregularOperator { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.IrregularOperatorOld))]
    public virtual bool? IrregularOperatorOld { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.Manager))]
    public virtual bool? Manager { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.ManagerOld))]
    public virtual bool? ManagerOld { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.ModifiedByPerson))]
    public virtual string? ModifiedByPerson { get; set; }

    /// <summary>
    /// ModifiedByPerson has its ID partner but no ...Old counterpart, unlike Person, Role,
    /// RequesterRole and HdSection.
    /// </summary>
    [DataMember(Name = "ModifiedByPerson_x0020_ID")]
    public virtual int? ModifiedByPersonID { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.Operator))]
    public virtual bool? Operator { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.OperatorOld))]
    public virtual bool? OperatorOld { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.Person))]
    public virtual string? Person { get; set; }

    [DataMember(Name = "Person_x0020_ID")]
    public virtual int? PersonID { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.PersonOld))]
    public virtual string? PersonOld { get; set; }

    [DataMember(Name = "PersonOld_x0020_ID")]
    public virtual int? PersonOldID { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.Reader))]
    public virtual bool? Reader { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.ReaderOld))]
    public virtual bool? ReaderOld { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.RequesterRole))]
    public virtual string? RequesterRole { get; set; }

    [DataMember(Name = "RequesterRole_x0020_ID")]
    public virtual int? RequesterRoleID { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.RequesterRoleOld))]
    public virtual string? RequesterRoleOld { get; set; }

    [DataMember(Name = "RequesterRoleOld_x0020_ID")]
    public virtual int? RequesterRoleOldID { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.Role))]
    public virtual string? Role { get; set; }

    [DataMember(Name = "Role_x0020_ID")]
    public virtual int? RoleID { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.RoleOld))]
    public virtual string? RoleOld { get; set; }

    [DataMember(Name = "RoleOld_x0020_ID")]
    public virtual int? RoleOldID { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.Solver))]
    public virtual bool? Solver { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.SolverOld))]
    public virtual bool? SolverOld { get; set; }

    /// <summary>
    /// SolverTake1 and SolverTake2 follow the same flag-plus-Old pattern as Solver, each nullable
    /// on both sides.
    /// </summary>
    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.SolverTake1))]
    public virtual bool? SolverTake1 { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.SolverTake1Old))]
    public virtual bool? SolverTake1Old { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.SolverTake2))]
    public virtual bool? SolverTake2 { get; set; }

    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.SolverTake2Old))]
    public virtual bool? SolverTake2Old { get; set; }

    /// <summary>
    /// TimeStamp is the only non-nullable member, so when no value is set it stays at
    /// default(DateTimeOffset), which is DateTimeOffset.MinValue, rather than null.
    /// </summary>
    [DataMember(Name = nameof(HdSectionRightsLogRepresentation.TimeStamp))]
    public virtual DateTimeOffset TimeStamp { get; set; }
}
