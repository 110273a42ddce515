namespace Mimerex.API.Common.Model;

/// <summary>
/// Kind of an entity stored in the vector index; its number is part of the index document id
/// and of the search filters.
/// </summary>
public enum AzureAISearchEntityType
{
    TicketDescription = 1,
    TicketCommunication = 2,
    TicketFields = 3,
    TicketObjects = 4,
    TicketComposite = 5,
    ServiceDescription = 6,
    ServiceCommunication = 7,
    ServiceFields = 8,
    ServiceObjects = 9,
    ServiceComposite = 10,
    ArticleChunk = 11,
    ExternalArticleChunk = 12,
    NewsChunk = 13,
    ObjectDescription = 14,
}
