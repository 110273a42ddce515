/*
 * Keeps a vector index in Azure AI Search in step with the application's embedded entities and
 * runs filtered nearest-neighbour queries over it. Endpoint, key and index name are read lazily
 * from external configuration, and every operation builds a fresh SearchClient or
 * SearchIndexClient from them. IsAvailable checks the three settings and then, through
 * IsIndexUpdated, pushes the index schema defined in CreateOrUpdateIndexAsync, remembering the
 * outcome. Writes go through UploadEntitiesAsync in batches of 100, and UpdateEntitiesAsync
 * deletes an entity's existing documents before re-uploading. The lookup and search methods build
 * OData filter strings on the integer fields that the schema marks filterable.
 */
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.AI.Utils;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.Utils;
using Azure;
using Azure.Search.Documents;
using Azure.Search.Documents.Indexes;
using Azure.Search.Documents.Indexes.Models;
using Azure.Search.Documents.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.Common.Service;

[ServiceImplementation(typeof(IAzureAISearchService))]
internal class AzureAISearchService(IExternalConfiguration externalConfiguration, IEmbeddingModelService embeddingModelService, IAssistantSettingsRepository assistantSettingsRepository) : ServiceBase, IAzureAISearchService
{
    #region Properties

    private IExternalConfiguration _externalConfiguration = externalConfiguration;
    private IEmbeddingModelService _embeddingModelService = embeddingModelService;
    private IAssistantSettingsRepository _assistantSettingsRepository = assistantSettingsRepository;

    /// <summary>
    /// Reads the setting on first access and keeps it in the backing field; if configuration
    /// returns null, the lookup is repeated on every access. Key and IndexName below follow the
    /// same pattern.
    /// </summary>
    private string Endpoint => _endpoint ?? (_endpoint = _externalConfiguration["AzureAISearch:Endpoint"]);
    private string _endpoint;

    private string Key => _key ?? (_key = _externalConfiguration["AzureAISearch:Key"]);
    private string _key;

    private string IndexName => _indexName ?? (_indexName = _externalConfiguration["AzureAISearch:IndexName"]);
    private string _indexName;

    /// <summary>
    /// Null until IsAvailable first runs; afterwards it holds that outcome for the lifetime of this
    /// service instance.
    /// </summary>
    private bool? _isAvailable;

    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Checks if Azure AI Search is available
    /// </summary>
    public bool IsAvailable()
    {
        if (_isAvailable.HasValue)
            return _isAvailable.Value;

        Log.Trace("");

        // Stored as false before the checks, so a missing setting or a thrown exception leaves
        // false in place, and later calls on this instance return false without retrying.
        _isAvailable = false;

        if (string.IsNullOrEmpty(Endpoint) || string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(IndexName))
            return false;

        try
        {
            // Availability means the schema push succeeded; IsIndexUpdated already catches
            // failures inside its lambda, so this catch handles only what is thrown outside it.
            _isAvailable = IsIndexUpdated();
            return _isAvailable.Value;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Azure AI Search is not available.");
            return false;
        }
    }

    public bool IsDbSemanticSearchAvailable()
    {
        // Passes the repository check to CacheUtil with the method name as key and a one-day
        // lifetime.
        return CacheUtil.GetOrCreateCachedItem(nameof(IsDbSemanticSearchAvailable), () => _assistantSettingsRepository.IsDbSemanticSearchAvailable(), TimeSpan.FromDays(1));
    }

    public bool IsSemanticSearchAvailable()
    {
        Log.Trace("");
        // The database check runs first, and because || short-circuits, the Azure check, which may
        // push the index schema, runs only when the database check returns false.
        return IsDbSemanticSearchAvailable() || IsAvailable();
    }

    /// <summary>
    /// Check if index exists
    /// </summary>
    public async Task<bool> IndexExistsAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace("");

        var indexClient = GetSearchIndexClient();

        // Enumerates every index on the service and compares names with case-sensitive string
        // equality, returning on the first match.
        await foreach (var index in indexClient.GetIndexesAsync(cancellationToken))
        {
            if (index.Name == IndexName)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Create or update index
    /// </summary>
    public async Task CreateOrUpdateIndexAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace("");

        var indexClient = GetSearchIndexClient();

        var vectorSearch = new VectorSearch();

        // The profile refers to the algorithm configuration by this name, and the Vector field
        // refers to the profile by name, so these two strings tie the three together.
        var algorithmName = "hnsw-vector-config";
        var profileName = "vector-profile";

        vectorSearch.Algorithms.Add(new HnswAlgorithmConfiguration(algorithmName));
        vectorSearch.Profiles.Add(new VectorSearchProfile(profileName, algorithmName));

        // Id is the document key, and the integer fields are filterable so the lookups below can
        // filter on them. VectorSearchDimensions is 1536, so every uploaded Vector and every query
        // vector must have exactly 1536 elements for the service to accept it.
        var index = new SearchIndex(IndexName)
        {
            Fields =
            {
                new SimpleField("Id", SearchFieldDataType.String) { IsKey = true, IsFilterable = true, IsSortable = true },
                new SearchField("ModelId", SearchFieldDataType.Int32) { IsFilterable = true },
                new SearchField("EntityType", SearchFieldDataType.Int32) { IsFilterable = true },
                new SearchField("EntityId", SearchFieldDataType.Int32) { IsFilterable = true, IsSortable = true },
                new SearchField("ServiceId", SearchFieldDataType.Int32) { IsFilterable = true, IsSortable = true },
                new SearchField("ChunkId", SearchFieldDataType.Int32) { IsFilterable = true, IsSortable = true },
                new SearchField("Vector", SearchFieldDataType.Collection(SearchFieldDataType.Single))
                {
                    IsSearchable = true,
                    IsHidden = false,
                    VectorSearchDimensions = 1536,
                    VectorSearchProfileName = profileName
                }
            },
            VectorSearch = vectorSearch
        };

        // The two false arguments disallow index downtime and skip the only-if-unchanged check, so
        // the current definition is replaced with this one.
        await indexClient.CreateOrUpdateIndexAsync(index, false, false, cancellationToken);
    }

    /// <summary>
    /// Upload entities to index
    /// </summary>
    public async Task UploadEntitiesAsync(IEnumerable<AzureAISearchEntity> entities, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntitiesCount}", entities?.Count() ?? 0);

        // Entities with a null or empty vector are dropped, because the Vector field is what the
        // index searches on.
        var validEntities = entities
            .Where(e => e.Vector != null && e.Vector.Any())
            .ToList();

        if (validEntities.Count == 0)
            return;

        // UpdateId runs on each kept entity before upload; Id is the key field that
        // DeleteEntitiesAsync later deletes by.
        foreach (var entity in validEntities)
            entity.UpdateId();

        var client = GetSearchClient();
        var errors = new List<string>();

        // Uploads in chunks of 100, so 250 entities go out as batches of 100, 100 and 50.
        foreach (var batch in validEntities.Chunk(100))
        {
            var result = await client.UploadDocumentsAsync(batch, cancellationToken: cancellationToken);
            foreach (var item in result.Value.Results)
            {
                // A failed document does not throw; it is recorded as "key: message" and the
                // remaining results are still processed.
                if (!item.Succeeded)
                    errors.Add($"{item.Key}: {item.ErrorMessage}");
            }
        }

        // All failures are logged together as a single joined message, and the method then returns
        // normally.
        if (errors.Count > 0)
        {
            var errorMessage = string.Join("; ", errors);
            Log.Error("Errors occurred while uploading entities to Azure AI Search: {errorMessage}", errorMessage);
        }
    }

    /// <summary>
    /// Update entities in index
    /// </summary>
    public async Task UpdateEntitiesAsync(IEnumerable<AzureAISearchEntity> entities, CancellationToken cancellationToken = default)
    {
        // Null or empty input returns before the index is touched.
        if (entities == null || !entities.Any())
            return;

        // Only the first entity's EntityType, EntityId and ModelId select the documents to delete,
        // so the deletion covers just the documents that share those three values with the first
        // entity.
        var entity = entities.First();
        var entitiesToDelete = await GetEntitiesByTypeAndId(entity.EntityType, entity.EntityId, entity.ModelId, cancellationToken);

        if (entitiesToDelete != null && entitiesToDelete.Any())
            await DeleteEntitiesAsync(entitiesToDelete, cancellationToken);

        // Uploading after the delete means the old documents for that entity and model are gone
        // before the new set is written.
        await UploadEntitiesAsync(entities, cancellationToken);
    }

    /// <summary>
    /// Get entities by type and ID
    /// </summary>
    public async Task<IEnumerable<AzureAISearchEntity>> GetEntitiesByTypeAndId(AzureAISearchEntityType entityType, int entityId, int modelId = 0, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntityType} {EntityId}", entityType, entityId);

        var client = GetSearchClient();
        // Example: EntityType 2, entityId 15 and modelId 3 give "EntityType eq 2 and EntityId eq
        // 15 and ModelId eq 3". A modelId of 0 or less adds no model condition, so documents of
        // every model match.
        var filter = $"EntityType eq {(int)entityType} and EntityId eq {entityId}";
        if (modelId > 0)
            filter += $" and ModelId eq {modelId}";

        var options = new SearchOptions
        {
            Filter = filter
        };

        var response = await client.SearchAsync<AzureAISearchEntity>(options, cancellationToken);
        var results = new List<AzureAISearchEntity>();

        await foreach (var result in response.Value.GetResultsAsync())
            results.Add(result.Document);

        return results;
    }

    /// <summary>
    /// Get entities by type and service ID
    /// </summary>
    public async Task<IEnumerable<AzureAISearchEntity>> GetEntitiesByTypeAndServiceId(AzureAISearchEntityType entityType, int serviceId, int modelId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntityType} {ServiceId}", entityType, serviceId);

        var client = GetSearchClient();
        // Unlike GetEntitiesByTypeAndId, the ModelId condition is always added here, so passing 0
        // matches only documents stored with ModelId 0.
        var filter = $"EntityType eq {(int)entityType} and ServiceId eq {serviceId} and ModelId eq {modelId}";

        var options = new SearchOptions
        {
            Filter = filter,
        };

        var response = await client.SearchAsync<AzureAISearchEntity>(options, cancellationToken);
        var results = new List<AzureAISearchEntity>();

        await foreach (var result in response.Value.GetResultsAsync())
            results.Add(result.Document);

        return results;
    }

    /// <summary>
    /// Get entities by type and IDs
    /// </summary>
    public async Task<IEnumerable<AzureAISearchEntity>> GetEntitiesByTypeAndIds(AzureAISearchEntityType entityType, IEnumerable<int> entityIds, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntityType}", entityType);

        // Null or empty ids return an empty list before any client is built.
        if (entityIds == null || !entityIds.Any())
            return [];

        var client = GetSearchClient();
        var results = new List<AzureAISearchEntity>();

        // The search is split into batches to keep the number of filter conditions limited
        foreach (var batch in entityIds.Chunk(500))
        {
            // Example: ids 4 and 9 with EntityType 1 give "EntityType eq 1 and (EntityId eq 4 or
            // EntityId eq 9)". Likewise, 1200 ids become three queries of 500, 500 and 200
            // conditions, and their results are appended to one list.
            var filterConditions = string.Join(" or ", batch.Select(id => $"EntityId eq {id}"));
            var options = new SearchOptions
            {
                Filter = $"EntityType eq {(int)entityType} and ({filterConditions})",
            };

            var response = await client.SearchAsync<AzureAISearchEntity>(options, cancellationToken);

            await foreach (var result in response.Value.GetResultsAsync())
                results.Add(result.Document);
        }

        return results;
    }

    /// <summary>
    /// Delete entities from index
    /// </summary>
    public async Task DeleteEntitiesAsync(IEnumerable<AzureAISearchEntity> entities, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntitiesCount}", entities?.Count() ?? 0);

        var client = GetSearchClient();
        // Deletion uses only the Id key; the other fields of the entities play no part.
        var entityIds = entities.Select(e => e.Id);

        // Ids are sent as batches of 100 delete actions keyed on the Id field.
        foreach (var batch in entityIds.Chunk(100))
        {
            var batchDelete = IndexDocumentsBatch.Delete("Id", batch);
            await client.IndexDocumentsAsync(batchDelete, cancellationToken: cancellationToken);
        }
    }

    /// <summary>
    /// Vector search
    /// </summary>
    public async Task<IEnumerable<AzureAISearchResult>> SearchAsync(AzureAISearchEntitySetting setting, CancellationToken cancellationToken = default)
    {
        Log.Trace("{Type} {Top}", setting.EntityType, setting.Top);

        try
        {
            var client = GetSearchClient();

            var modelId = setting.ModelId;
            // A ModelId of 0 or less falls back to the active embedding model; if none is active,
            // modelId stays 0 and no model condition is added.
            if (modelId <= 0)
            {
                var activeModel = await _embeddingModelService.GetActiveModelAsync(cancellationToken);
                modelId = activeModel?.Id ?? 0;
            }

            var filters = new List<string>();

            if (modelId > 0)
                filters.Add($"ModelId eq {modelId}");

            if (setting.EntityType.HasValue)
                filters.Add($"EntityType eq {(int)setting.EntityType.Value}");

            if (setting.ServiceId.HasValue)
                filters.Add($"ServiceId eq {setting.ServiceId.Value}");

            // Conditions are joined with " and "; for example, modelId 3 and EntityType 2 with no
            // ServiceId give "ModelId eq 3 and EntityType eq 2".
            var options = new SearchOptions
            {
                Filter = string.Join(" and ", filters),
                VectorSearch = new VectorSearchOptions
                {
                    Queries =
                    {
                        new VectorizedQuery(setting.Vector)
                        {
                            // Top sets how many nearest neighbours the service returns from the
                            // Vector field.
                            KNearestNeighborsCount = setting.Top,
                            Fields = { "Vector" }
                        }
                    }
                }
            };

            var response = await client.SearchAsync<AzureAISearchEntity>(options, cancellationToken);
            var results = new List<AzureAISearchResult>();

            await foreach (var result in response.Value.GetResultsAsync())
            {
                // Similarity is recomputed locally as 100 times the cosine similarity of the query
                // and stored vectors. For example, a cosine of 0.82 gives 82, which is skipped
                // when SimilarityPercent is 85 and kept when it is 80.
                var similarity = 100 * Similarity.GetCosineSimilarity(setting.Vector, [.. result.Document.Vector]);
                if (setting.SimilarityPercent.HasValue && similarity < setting.SimilarityPercent.Value)
                    continue;

                // Score is the service's own relevance score, or 0 when absent, and is kept
                // alongside the locally computed similarity.
                var item = new AzureAISearchResult
                {
                    Document = result.Document,
                    Similarity = similarity,
                    Score = result.Score ?? 0,
                };

                results.Add(item);
            }

            return results;
        }
        catch (Exception ex)
        {
            // Any failure, including one while resolving the active model, is logged and turned
            // into an empty result instead of an exception.
            Log.Error(ex);
            return [];
        }
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Builds a new client on every call from the lazily read settings; a malformed Endpoint makes
    /// new Uri throw here.
    /// </summary>
    private SearchIndexClient GetSearchIndexClient()
    {
        var credential = new AzureKeyCredential(Key);
        return new SearchIndexClient(new Uri(Endpoint), credential);
    }

    private SearchClient GetSearchClient()
    {
        var credential = new AzureKeyCredential(Key);
        return new SearchClient(new Uri(Endpoint), IndexName, credential);
    }

    private bool IsIndexUpdated()
    {
        // Hands the schema push to CacheUtil with a one-hour lifetime under a class-specific key.
        // The stored value is the push's true or false outcome.
        return CacheUtil.GetOrCreateCachedItem(nameof(AzureAISearchService) + "_" + nameof(IsIndexUpdated), () =>
        {
            try
            {
                // Blocks on the async call with GetAwaiter().GetResult(), so an exception reaches
                // the catch below unwrapped rather than as an AggregateException.
                CreateOrUpdateIndexAsync().GetAwaiter().GetResult();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }, TimeSpan.FromHours(1));
    }

    #endregion Private Methods
}
