/*
 * Mutable holder linking a node, target and rule, plus an already-in-target flag.
 */
namespace Mimerex.API.AM.Model.ObjectSorting;

public class ObjectToMoveModel
{
    public int NodeId { get; set; } = default!;
    public int TargetId { get; set; } = default!;
    public int RuleId { get; set; } = default!;
    public bool IsAlreadyInTarget { get; set; }
}
