namespace Mimerex.API.AM.Model;

/// <summary>
/// One row of ObjectRepository.GetTicketRelatedObjects: an object linked to a ticket
/// (TicketNode), joined with one of its relations (each direction at most one per row;
/// the relation columns are null when the object has none).
/// </summary>
public class TicketRelatedObject
{
    public int TicketId { get; set; }

    public int NodeId { get; set; }

    /// <summary>Class name (English).</summary>
    public string NodeType { get; set; }

    public string NodeName { get; set; }

    public string NodePath { get; set; }

    /// <summary>Name of the relation this object begins (NodeRelationType.BeginName).</summary>
    public string EndRelation { get; set; }

    public string EndNodeName { get; set; }

    public string EndNodePath { get; set; }

    /// <summary>Name of the relation this object ends (NodeRelationType.EndName).</summary>
    public string BeginRelation { get; set; }

    public string BeginNodeName { get; set; }

    public string BeginNodePath { get; set; }
}
