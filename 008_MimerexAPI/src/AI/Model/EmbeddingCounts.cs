namespace Mimerex.API.AI.Model;

/// <summary>
/// How many entities of each kind have embeddings of a model (chunked kinds counted per item).
/// </summary>
public class EmbeddingCounts
{
    public int ArticleCount { get; set; }
    public int ExternalArticleCount { get; set; }
    public int NewsCount { get; set; }
    public int ObjectCount { get; set; }
    public int ServiceCount { get; set; }
    public int TicketCount { get; set; }
}
