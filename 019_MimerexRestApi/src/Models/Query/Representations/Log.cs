// The column names of the report sets, read by the query models of this API (and only by
// them) through nameof.
namespace Mimerex.API.Data.Representations.Configure.Log;

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class HdSectionRightsLogRepresentation
{
    public bool? ExceptionalSolver { get; set; }
    public bool? ExceptionalSolverOld { get; set; }
    public string? HdSection { get; set; }
    public string? HdSectionOld { get; set; }
    public bool? IrregularOperator { get; set; }
    public bool? IrregularOperatorOld { get; set; }
    public bool? Manager { get; set; }
    public bool? ManagerOld { get; set; }
    public string? ModifiedByPerson { get; set; }
    public bool? Operator { get; set; }
    public bool? OperatorOld { get; set; }
    public string? Person { get; set; }
    public string? PersonOld { get; set; }
    public bool? Reader { get; set; }
    public bool? ReaderOld { get; set; }
    public string? RequesterRole { get; set; }
    public string? RequesterRoleOld { get; set; }
    public string? Role { get; set; }
    public string? RoleOld { get; set; }
    public bool? Solver { get; set; }
    public bool? SolverOld { get; set; }
    public bool? SolverTake1 { get; set; }
    public bool? SolverTake1Old { get; set; }
    public bool? SolverTake2 { get; set; }
    public bool? SolverTake2Old { get; set; }
    public DateTimeOffset TimeStamp { get; set; }
}

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class NodeRightLogRepresentation
{
    public string? Class { get; set; }
    public string? ClassOld { get; set; }
    public bool? Create { get; set; }
    public bool? CreateOld { get; set; }
    public bool? Delete { get; set; }
    public bool? DeleteOld { get; set; }
    public string? Group { get; set; }
    public string? ModifiedBy { get; set; }
    public bool? Move { get; set; }
    public bool? MoveOld { get; set; }
    public string? Object { get; set; }
    public string? ObjectOld { get; set; }
    public bool? Read { get; set; }
    public bool? ReadOld { get; set; }
    public bool Recursive { get; set; }
    public bool? RecursiveOld { get; set; }
    public DateTimeOffset TimeStamp { get; set; }
    public string? User { get; set; }
    public bool? Write { get; set; }
    public bool? WriteOld { get; set; }
}
