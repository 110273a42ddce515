namespace Mimerex.API.AI.Model;

/// <summary>
/// An object (asset) as the assistant's tiles show it, with its path in the tree.
/// </summary>
public class ObjectTile : SimilarEntity
{
    public string Path { get; set; }
}
