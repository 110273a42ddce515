namespace Mimerex.API.AI.Model;

/// <summary>
/// A chunk of an entity (e.g. an article) found by vector search, with its similarity in percent.
/// </summary>
public class SimilarChunkResult
{
    public int EntityId { get; set; }
    public int ChunkId { get; set; }
    public double Similarity { get; set; }
}
