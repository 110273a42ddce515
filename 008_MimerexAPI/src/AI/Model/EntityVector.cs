namespace Mimerex.API.AI.Model;

/// <summary>
/// A stored embedding vector of an entity, or of one chunk of it.
/// </summary>
public class EntityVector
{
    public int EntityId { get; set; }
    public int ChunkId { get; set; }
    public float[] Vector { get; set; }
}
