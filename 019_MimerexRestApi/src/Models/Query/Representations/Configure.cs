// The column names of the report sets, read by the query models of this API (and only by
// them) through nameof.
namespace Mimerex.API.Data.Representations.Configure;

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class NodeParentRepresentation
{
    public int ChildNodeId { get; set; }
    public int ParentNodeId { get; set; }
}
