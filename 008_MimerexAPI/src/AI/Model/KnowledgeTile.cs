namespace Mimerex.API.AI.Model;

/// <summary>
/// A knowledge base article as the assistant's tiles show it: its name and annotation.
/// </summary>
public class KnowledgeTile : SimilarEntity
{
}
