namespace Mimerex.API.AI.Model;

/// <summary>
/// A knowledge base article as the assistant's tiles show it: its name and annotation.
/// </summary>
public class KnowledgeTile : SimilarEntity
{
    public string Text { get; set; }

    /// <summary>Set for an external article; a knowledge base article has none and opens by its id.</summary>
    public string Url { get; set; }
}
