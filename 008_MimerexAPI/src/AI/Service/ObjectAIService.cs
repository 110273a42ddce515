using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Setting.Hangfire;
using Hangfire;

namespace Mimerex.API.AI.Service;

/// <summary>
/// Service for object AI features (similarity search, vector calculation).
/// </summary>
internal class ObjectAIService(
    IBackgroundJobService backgroundJobService,
    IObjectRepository objectRepository,
    IObjectPropertyRepository objectPropertyRepository,
    IVectorService vectorService,
    IPersonRightsService personRightsService,
    ISimilarEntityRepository similarEntityRepository,
    IAzureAISearchService azureAISearchService,
    IAssistantActivationService assistantActivationService,
    IAIAssistantUsageService aiAssistantUsageService,
    IAssistantSettingsRepository settingsRepository) : ServiceBase, IObjectAIService
{
    /// <summary>Hangfire background job client.</summary>
    private readonly IBackgroundJobService _backgroundJobService = backgroundJobService;

    /// <summary>Object repository.</summary>
    private readonly IObjectRepository _objectRepository = objectRepository;

    /// <summary>Object property repository.</summary>
    private readonly IObjectPropertyRepository _objectPropertyRepository = objectPropertyRepository;

    /// <summary>Vector service.</summary>
    private readonly IVectorService _vectorService = vectorService;

    /// <summary>Person rights service.</summary>
    private readonly IPersonRightsService _personRightsService = personRightsService;

    /// <summary>Similar entity repository.</summary>
    private readonly ISimilarEntityRepository _similarEntityRepository = similarEntityRepository;

    /// <summary>Azure AI Search service.</summary>
    private readonly IAzureAISearchService _azureAISearchService = azureAISearchService;

    /// <summary>Assistant activation service.</summary>
    private readonly IAssistantActivationService _assistantActivationService = assistantActivationService;

    /// <summary>AI Assistant usage service.</summary>
    private readonly IAIAssistantUsageService _aiAssistantUsageService = aiAssistantUsageService;

    /// <summary>Assistant settings repository.</summary>
    private readonly IAssistantSettingsRepository _settingsRepository = settingsRepository;

    /// <summary>Data locale ID for English (fixed for embedding generation).</summary>
    private const int DataLocaleId = 1033;

    /// <summary>Cached assistant settings.</summary>
    private AssistantSettings _settings;

    /// <summary>Gets cached assistant settings.</summary>
    private AssistantSettings Settings => _settings ??= _settingsRepository.Get();

    /// <inheritdoc />
    public void OnObjectPropertyModified(int objectId)
    {
        // Queues the recalculation instead of doing it inline. The limit check below runs here so
        // that the caller gets the exception, rather than a failing background job.
        Log.Trace("{ObjectId}", objectId);

        if (!_assistantActivationService.IsComputionOfSearchingVectorEnabled())
        {
            return;
        }

        if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            throw new EmbeddingTokensLimitExceededException();
        }

        // The CancellationToken.None passed here is only a placeholder in the serialized job.
        // Hangfire supplies its own token for CancellationToken parameters when the job runs.
        // Model ID 0 is always used for changes to a single object.
        _backgroundJobService.BackgroundJobClient.Enqueue<IObjectAIService>(s => s.OnObjectPropertyModifiedJobAsync(objectId, CancellationToken.None));
    }

    /// <inheritdoc />
    [JobExpiration(1)]
    public async Task OnObjectPropertyModifiedJobAsync(int objectId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ObjectId}", objectId);

        // This job does not re-check activation or the daily limit. Those checks were made when
        // the job was queued.
        await CalculateVectorForObjectAsync(objectId, modelId: 0, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> UpdateObjectsVectorsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ObjectIdsCount}", objectIds?.Count() ?? 0);

        if (!_assistantActivationService.IsComputionOfSearchingVectorEnabled())
        {
            return false;
        }

        if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            throw new EmbeddingTokensLimitExceededException();
        }

        // An empty list leaves this true and the method returns true. A null list is tolerated by
        // the trace call, but the foreach throws.
        bool allVectorsCalculated = true;
        foreach (int objectId in objectIds)
        {
            // The result is computed before it is combined with the flag. Every object is still
            // processed after an earlier failure; only the return value records the failure.
            var result = await CalculateVectorForObjectAsync(objectId, modelId: 0, cancellationToken);
            allVectorsCalculated = allVectorsCalculated && result;
        }
        return allVectorsCalculated;
    }

    /// <summary>
    /// Calculates and updates vector for object.
    /// </summary>
    /// <param name="objectId">Object ID.</param>
    /// <param name="modelId">Embedding model ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if vectors were updated successfully, false otherwise.</returns>
    private async Task<bool> CalculateVectorForObjectAsync(int objectId, int modelId, CancellationToken cancellationToken)
    {
        Log.Trace("{ObjectId} {ModelId}", objectId, modelId);

        // Every exception except cancellation is logged and turned into false. One bad object does
        // not abort a batch or reindex loop, but cancellation still propagates to the caller.
        try
        {
            // The English locale is fixed, so each vector is built from the same language whatever
            // the user's locale is.
            var objectInfo = _objectRepository.GetObjectNameType(objectId, DataLocaleId);
            if (objectInfo == null)
            {
                Log.Warn($"Object with id {{{nameof(objectId)}}} was not found", objectId);
                return false;
            }

            var nameTypePart = FormatNameAndTypePromt(objectInfo);
            var properties = _objectPropertyRepository.GetObjectPropertiesValues(objectId, DataLocaleId);
            var prompt = FormatPropertyPromt(nameTypePart, properties);

            // An object belongs to no service, so the service id is 0. An empty list of new vector
            // IDs counts as failure.
            var newVectorIds = await _vectorService.UpdateVectorAsync(AzureAISearchEntityType.ObjectDescription, objectId, serviceId: 0, prompt, modelId, cancellationToken);
            return newVectorIds.Count > 0;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Log.Error(exception, "Error calculating vector for object {objectId}", objectId);
        }

        return false;
    }

    /// <inheritdoc />
    public async Task<bool> ReindexEmbeddingsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default)
    {
        if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            throw new EmbeddingTokensLimitExceededException();
        }

        // One more row than maxCount is requested to detect leftover work. With maxCount 100: if
        // 101 rows come back, 100 are processed and 100 < 101 returns true (more remain). If 40
        // come back, all 40 are processed and false is returned.
        var objectsToReindex = await _objectRepository.GetEmbeddingsToReindexAsync(prevModelId, newModelId, maxCount + 1, cancellationToken);

        int countToReindex = objectsToReindex.Count();
        int count = 0;
        foreach (var objectInfo in objectsToReindex)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            // Failed calculations are not retried here. They still count toward maxCount, so a
            // failing object cannot make one call run past the batch size.
            await CalculateVectorForObjectAsync(objectInfo.Id, newModelId, cancellationToken);
            count++;

            if (count >= maxCount)
            {
                break;
            }
        }

        // Breaking early on cancellation also leaves count below the fetched total, so the caller
        // is told that more work remains.
        return count < countToReindex;
    }

    /// <summary>
    /// Format promt part of name and type
    /// </summary>
    /// <param name="objectInfo">Object info with name and type.</param>
    /// <returns>Formatted promt string.</returns>
    private string FormatNameAndTypePromt(AM.Model.ObjectNameTypeModel objectInfo)
    {
        // Example result: "Name: Site/PC-01\r\nType: Laptop". The path comes before the name, so
        // objects with the same name in different places produce different text.
        return $"Name: {objectInfo.Path}/{objectInfo.Name}\r\nType: {objectInfo.ClassName}";
    }

    /// <summary>
    /// Format properties promt part
    /// </summary>
    /// <param name="nameTypePart">Name and type promt part.</param>
    /// <param name="properties">Object properties list.</param>
    /// <returns>Formatted promt string.</returns>
    private string FormatPropertyPromt(string nameTypePart, IEnumerable<(string Name, string Value)> properties)
    {
        if (!properties.Any())
        {
            return nameTypePart;
        }

        // Example: properties (RAM, 16) and (OS, Win) append "\r\nProperties: RAM: 16, OS: Win".
        // With no properties, only the name and type part is embedded.
        return $"{nameTypePart}\r\nProperties: {string.Join(", ", properties.Select(p => p.Name + ": " + p.Value))}";
    }

    /// <summary>
    /// Get similar objects based on text description
    /// </summary>
    /// <param name="text">Text description to search similar objects for.</param>
    /// <param name="personId">Person ID for access check.</param>
    /// <param name="count">Maximum number of results.</param>
    /// <param name="similarityPercent">Minimum similarity percentage.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of similar entities with similarity scores.</returns>
    public async Task<IEnumerable<SimilarEntityResult>> GetSimilarObjectsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
    {
        // Check daily embedding limit
        if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            throw new EmbeddingTokensLimitExceededException();
        }

        // The label names the feature for this embedding call. When no embedding is produced, an
        // empty result is returned rather than an error.
        var (Vector, Success) = _vectorService.GetEmbedding(text, "Object.Search");

        if (!Success)
        {
            return [];
        }

        if (_azureAISearchService.IsAvailable())
        {
            // The configured default only applies on this path. The repository fallback receives
            // the caller's value as given, which may be null.
            similarityPercent ??= Settings.SimilarAssets.SearchSimilarity;

            var entitySetting = new AzureAISearchEntitySetting
            {
                EntityType = AzureAISearchEntityType.ObjectDescription,
                Vector = Vector,
                SimilarityPercent = similarityPercent,
                Top = count
            };

            // Top limits the results before access filtering. Users without the admin role can
            // therefore get fewer than count results.
            var foundEntities = await _azureAISearchService.SearchAsync(entitySetting, cancellationToken);
            if (!foundEntities.Any())
            {
                return [];
            }

            // Filter by person rights if user is not admin
            if (personId > 0 && !_personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators, true))
            {
                // Distinct keeps the ID list sent to the repository small when one entity appears
                // in several documents.
                var ids = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();
                var allowedIds = await _objectRepository.GetIdsByPersonAsync(personId, ids, cancellationToken);
                var allowedSet = allowedIds.ToHashSet();
                foundEntities = foundEntities.Where(e => allowedSet.Contains(e.Document.EntityId));
            }

            // The results are sorted here because filtering by rights runs after the search.
            return foundEntities.Select(e => new SimilarEntityResult
            {
                EntityId = e.Document.EntityId,
                Similarity = e.Similarity
            }).OrderByDescending(r => r.Similarity);
        }
        else
        {
            return await _similarEntityRepository.GetObjects(Vector, personId, count, similarityPercent, cancellationToken);
        }
    }

    /// <summary>
    /// Get similar person's assets based on text description
    /// </summary>
    /// <param name="text">Text description to search similar assets for.</param>
    /// <param name="personId">Person ID for filtering assets.</param>
    /// <param name="count">Maximum number of results.</param>
    /// <param name="similarityPercent">Minimum similarity percentage.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of similar assets with similarity scores.</returns>
    public async Task<IEnumerable<SimilarEntityResult>> GetSimilarPersonAssetsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
    {
        // Check daily embedding limit
        if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            throw new EmbeddingTokensLimitExceededException();
        }

        var (Vector, Success) = _vectorService.GetEmbedding(text, "Object.Search.MyAssets");

        if (!Success)
        {
            return [];
        }

        // This is resolved before the branch because both the search index path and the repository
        // path filter by the user's node.
        int userNodeId = _objectRepository.GetUserNodeIdByPersonId(personId);

        if (_azureAISearchService.IsAvailable())
        {
            similarityPercent ??= Settings.SimilarAssets.SearchSimilarity;

            var entitySetting = new AzureAISearchEntitySetting
            {
                EntityType = AzureAISearchEntityType.ObjectDescription,
                Vector = Vector,
                SimilarityPercent = similarityPercent,
                Top = count
            };

            var foundEntities = await _azureAISearchService.SearchAsync(entitySetting, cancellationToken);

            // Keep only objects the person is responsible for or entrusted with
            if (personId > 0)
            {
                // A hash set keeps each membership check constant-time when there are many search
                // results.
                var userResponsibleObjectsIds = _objectRepository.GetUserResponsibleOrEntrustedObjectIds(userNodeId).ToHashSet();
                foundEntities = foundEntities.Where(e => userResponsibleObjectsIds.Contains(e.Document.EntityId));
            }

            return foundEntities.Select(e => new SimilarEntityResult
            {
                EntityId = e.Document.EntityId,
                Similarity = e.Similarity
            }).OrderByDescending(r => r.Similarity);
        }
        else
        {
            return await _similarEntityRepository.GetPersonsAssets(Vector, userNodeId, count, similarityPercent, cancellationToken);
        }
    }
}
