namespace Mimerex.API.AI.Model;

/// <summary>
/// A service (section) as the assistant's tiles show it, in the viewer's language.
/// </summary>
public class ServiceTile : SimilarEntity
{
    public int? TileBackgroundColor { get; set; }
    public int? TileType { get; set; }
}
