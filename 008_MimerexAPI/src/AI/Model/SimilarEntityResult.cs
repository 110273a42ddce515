namespace Mimerex.API.AI.Model;

/// <summary>
/// An entity found by vector search, with its similarity in percent.
/// </summary>
public class SimilarEntityResult
{
    public int EntityId { get; set; }
    public double Similarity { get; set; }
}
