/*
 * Declares the contract for an Azure AI Search index of AzureAISearchEntity records: availability
 * checks, index existence and creation, entity upload, update and delete, and search returning
 * AzureAISearchResult items. The three availability checks are synchronous. Every index and entity
 * operation is asynchronous and takes an optional cancellation token. Lookups filter by
 * AzureAISearchEntityType: the single-id lookup takes modelId with a default of 0, the service-id
 * lookup requires a modelId, and the multi-id lookup takes none.
 */
using Mimerex.API.Common.Model;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IAzureAISearchService
{
    bool IsAvailable();
    bool IsDbSemanticSearchAvailable();
    bool IsSemanticSearchAvailable();
    Task<bool> IndexExistsAsync(CancellationToken cancellationToken = default);
    Task CreateOrUpdateIndexAsync(CancellationToken cancellationToken = default);
    Task UploadEntitiesAsync(IEnumerable<AzureAISearchEntity> entities, CancellationToken cancellationToken = default);
    Task<IEnumerable<AzureAISearchResult>> SearchAsync(AzureAISearchEntitySetting setting, CancellationToken cancellationToken = default);
    Task<IEnumerable<AzureAISearchEntity>> GetEntitiesByTypeAndId(AzureAISearchEntityType entityType, int entityId, int modelId = 0, CancellationToken cancellationToken = default);
    Task DeleteEntitiesAsync(IEnumerable<AzureAISearchEntity> entities, CancellationToken cancellationToken = default);
    Task<IEnumerable<AzureAISearchEntity>> GetEntitiesByTypeAndServiceId(AzureAISearchEntityType entityType, int serviceId, int modelId, CancellationToken cancellationToken = default);
    Task UpdateEntitiesAsync(IEnumerable<AzureAISearchEntity> entities, CancellationToken cancellationToken = default);
    Task<IEnumerable<AzureAISearchEntity>> GetEntitiesByTypeAndIds(AzureAISearchEntityType entityType, IEnumerable<int> entityIds, CancellationToken cancellationToken = default);
}
