namespace Mimerex.API.AI.Model;

/// <summary>
/// A ticket as the assistant's tiles show it (similar tickets, major and recent incidents), in
/// the viewer's language, with its similarity in percent.
/// </summary>
public class TicketTile : SimilarEntity
{
    /// <summary>The solution act the tile opens, when it stands for one act of the ticket.</summary>
    public int? ActId { get; set; }
    public string sHdTicket { get; set; }
    public string sHdTicketMessageTag { get; set; }
    public bool Resolved { get; set; }
    public int? TicketUserId { get; set; }
    public string Solver { get; set; }
    public string Requester { get; set; }
    public string RequesterPortraitHash { get; set; }
    public string SolverAccount { get; set; }
    public string State { get; set; }
    public string SectionName { get; set; }
    public string ServiceName { get; set; }
    public int? ServiceIconId { get; set; }
    public int? ServiceTileBackgroundColor { get; set; }
    public int? ServiceTileType { get; set; }
}
