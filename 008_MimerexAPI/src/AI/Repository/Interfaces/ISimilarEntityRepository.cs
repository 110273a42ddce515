/*
 * Runs similarity searches over stored embeddings and returns either raw results or display tiles
 * for tickets, articles, news, services, objects and assets. Most lookups come in two forms. One
 * form scores a query vector, or a ticket's EntityVectors, in the database; the other expands
 * entities already found by Azure AI Search into tiles. Raw searches share the defaults personId
 * 0, count 5 and no similarity threshold. Every method except GetTicketVectorsBySection is async
 * and takes a cancellation token.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model;

namespace Mimerex.API.AI.Repository.Interfaces;

internal interface ISimilarEntityRepository
{
    /// <summary>
    /// Returns matching article chunks as SimilarChunkResult instead of whole articles.
    /// </summary>
    Task<IEnumerable<SimilarChunkResult>> GetArticleChunks(float[] vector, int personId = 0, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);

    Task<IEnumerable<SimilarEntityResult>> GetArticles(float[] vector, int personId = 0, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);

    Task<List<KnowledgeTile>> GetKnowledgeArticles(float[] vector, int personId = 0, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tile searches take the ticket's EntityVectors instead of a single vector, along with a
    /// locale id for the tiles.
    /// </summary>
    Task<List<TicketTile>> GetMajorIncidents(EntityVectors ticketVectors, int personLocaleId, CancellationToken cancellationToken);

    Task<IEnumerable<SimilarEntityResult>> GetNews(float[] vector, int personId = 0, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);

    Task<List<TicketTile>> GetRecentIncidents(EntityVectors ticketVectors, int personLocaleId, CancellationToken cancellationToken);

    Task<List<ServiceTile>> GetServiceTiles(EntityVectors ticketVectors, int personLocaleId, int sectionId, CancellationToken cancellationToken = default);

    Task<IEnumerable<SimilarEntityResult>> GetServices(float[] vector, int personId = 0, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes tiles that were already found instead of a vector, so its input comes from a tile
    /// search such as GetTicketTiles.
    /// </summary>
    Task<List<TicketTile>> GetSolutionActs(IEnumerable<TicketTile> tickets, CancellationToken cancellationToken = default);

    /// <summary>
    /// The result is nullable, so callers must handle a service that has no mean vector.
    /// </summary>
    Task<float[]?> GetTicketMeanVector(string columnName, int serviceId, CancellationToken cancellationToken = default);

    Task<List<TicketTile>> GetTicketTiles(EntityVectors ticketVectors, int personLocaleId, CancellationToken cancellationToken);

    Task<IEnumerable<SimilarEntityResult>> GetTickets(float[] vector, int personId = 0, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);

    Task<IEnumerable<SimilarEntityResult>> GetObjects(float[] vector, int personId = 0, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);

    /// <summary>
    /// Here personId has no default, unlike in the other raw searches.
    /// </summary>
    Task<IEnumerable<SimilarEntityResult>> GetRequestersTickets(float[] vector, int personId, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);

    Task<IEnumerable<SimilarEntityResult>> GetPersonsAssets(float[] vector, int userNodeId = 0, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);

    /// <summary>
    /// The overloads from here on take results already returned by Azure AI Search instead of a
    /// vector.
    /// </summary>
    Task<List<TicketTile>> GetTicketTiles(IEnumerable<AzureAISearchResult> foundEntities, int personLocaleId, CancellationToken cancellationToken);
    Task<List<TicketTile>> GetMajorIncidents(IEnumerable<AzureAISearchResult> foundEntities, int personLocaleId, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike its vector-based form, this overload also takes the ticketId.
    /// </summary>
    Task<List<TicketTile>> GetRecentIncidents(IEnumerable<AzureAISearchResult> foundEntities, int ticketId, int personLocaleId, CancellationToken cancellationToken);
    Task<List<KnowledgeTile>> GetKnowledgeArticles(IEnumerable<AzureAISearchResult> foundEntities, int personId = 0, int count = 5, double? similarityPercent = default, CancellationToken cancellationToken = default);
    Task<List<ServiceTile>> GetServiceTiles(IEnumerable<AzureAISearchResult> foundEntities, int personLocaleId, CancellationToken cancellationToken = default);

    /// <summary>
    /// This call is synchronous and cannot be cancelled; it takes a section id, a count and the
    /// name of the vector column to read.
    /// </summary>
    public IEnumerable<float[]> GetTicketVectorsBySection(int sectionId, int count, string vectorColumnName);
}
