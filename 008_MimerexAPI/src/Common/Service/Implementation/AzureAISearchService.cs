/*
 * Wraps an Azure AI Search index of embedding vectors. Endpoint, key and index name are read
 * lazily from external configuration, and a new search or index client is built for each call. The
 * service can create or update the index, upload, replace, look up, delete and vector-search
 * documents. The first IsAvailable call on an instance pushes the index schema through a one-hour
 * cache. UpdateEntitiesAsync chains lookup, delete and upload to replace one entity's documents.
 * SearchAsync restricts hits to the active embedding model unless a model id is given, and adds a
 * cosine similarity percentage to each hit.
 */
using Azure;
using Azure.Search.Documents;
using Azure.Search.Documents.Models;
using Mimerex.API.AI.Repository;
using Mimerex.API.AI.Service;
using Mimerex.API.AI.Utils;
using Mimerex.API.Common.Model;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Mimerex.API.Utils.Extensions;
using Azure.Search.Documents.Indexes;
using Azure.Search.Documents.Indexes.Models;

namespace Mimerex.API.Common.Service.Implementation;

internal class AzureAISearchService : ServiceBase, IAzureAISearchService
{
    private readonly IExternalConfiguration externalConfiguration;
    private readonly IEmbeddingModelService embeddingModelService;
    private readonly IAssistantSettingsRepository assistantSettingsRepository;

    private string _endpoint;
    private string _key;
    private string _indexName;

    /// <summary>
    /// Holds null until the first IsAvailable call and the answer after it, for this instance only.
    /// </summary>
    private bool? _isAvailable;

    public AzureAISearchService(IExternalConfiguration externalConfiguration, IEmbeddingModelService embeddingModelService, IAssistantSettingsRepository assistantSettingsRepository)
    {
        this.externalConfiguration = externalConfiguration;
        this.embeddingModelService = embeddingModelService;
        this.assistantSettingsRepository = assistantSettingsRepository;
    }

    /// <summary>
    /// ??= stores whatever configuration returns, so a missing (null) value is read again on the
    /// next access, while a found value is kept for the instance's lifetime.
    /// </summary>
    private string Endpoint => _endpoint ??= externalConfiguration["AzureAISearch:Endpoint"];
    private string Key => _key ??= externalConfiguration["AzureAISearch:Key"];
    private string IndexName => _indexName ??= externalConfiguration["AzureAISearch:IndexName"];

    public bool IsAvailable()
    {
        if (_isAvailable is not null)
            return _isAvailable.Value;

        Log.Trace();

        // Set to false before any check. Missing configuration or an exception therefore leaves a
        // cached false, and later calls on this instance return it without retrying.
        _isAvailable = false;

        if (string.IsNullOrEmpty(Endpoint) || string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(IndexName))
            return false;

        try
        {
            // IsIndexUpdated creates or updates the index schema. Its result, true or false,
            // becomes this instance's cached answer.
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
        // The database check is cached for one day under the method's name.
        return CacheUtil.GetOrCreateCachedItem(nameof(IsDbSemanticSearchAvailable), assistantSettingsRepository.IsDbSemanticSearchAvailable, TimeSpan.FromDays(1));
    }

    public bool IsSemanticSearchAvailable()
    {
        Log.Trace();

        // Because of short-circuit evaluation, the Azure check, which may push the index schema,
        // runs only when the database check returns false.
        return IsDbSemanticSearchAvailable() || IsAvailable();
    }

    public async Task<bool> IndexExistsAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace();

        SearchIndexClient client = GetSearchIndexClient();

        // Pages through every index on the service and compares names with exact, case-sensitive
        // equality.
        await foreach (var index in client.GetIndexesAsync(cancellationToken))
        {
            if (index.Name == IndexName)
                return true;
        }

        return false;
    }

    public async Task CreateOrUpdateIndexAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace();

        SearchIndexClient client = GetSearchIndexClient();

        var vectorSearch = new VectorSearch();
        // The profile refers to the HNSW configuration by this name, and the Vector field refers
        // to the profile by its name. All three names must stay consistent.
        string vectorSearchAlgorithmConfigurationName = "hnsw-vector-config";
        string vectorSearchProfileName = "vector-profile";
        vectorSearch.Algorithms.Add(new HnswAlgorithmConfiguration(vectorSearchAlgorithmConfigurationName));
        vectorSearch.Profiles.Add(new VectorSearchProfile(vectorSearchProfileName, vectorSearchAlgorithmConfigurationName));

        // Id is the document key used by the delete batches below. The Vector field is declared
        // with 1536 dimensions.
        var index = new SearchIndex(IndexName)
        {
            Fields = new SearchField[]
            {
                new SimpleField("Id", SearchFieldDataType.String) { IsKey = true, IsFilterable = true, IsSortable = true },
                new SearchField("ModelId", SearchFieldDataType.Int32) { IsFilterable = true },
                new SearchField("EntityType", SearchFieldDataType.Int32) { IsFilterable = true },
                new SearchField("EntityId", SearchFieldDataType.Int32) { IsFilterable = true, IsSortable = true },
                new SearchField("ServiceId", SearchFieldDataType.Int32) { IsFilterable = true, IsSortable = true },
                new SearchField("ChunkId", SearchFieldDataType.Int32) { IsFilterable = true, IsSortable = true },
                new SearchField("Vector", SearchFieldDataType.Collection(SearchFieldDataType.Single)) { IsSearchable = true, IsHidden = false, VectorSearchDimensions = 1536, VectorSearchProfileName = vectorSearchProfileName }
            },
            VectorSearch = vectorSearch
        };

        // The two false arguments are allowIndexDowntime and onlyIfUnchanged. An existing index is
        // updated in place and overwritten regardless of its ETag.
        await client.CreateOrUpdateIndexAsync(index, false, false, cancellationToken);
    }

    public async Task UploadEntitiesAsync(IEnumerable<AzureAISearchEntity> entities, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntitiesCount}", entities?.Count() ?? 0);

        // Entities with a null or empty vector are dropped. For example, 250 entities with 3 empty
        // vectors give 247 uploads, sent in batches of 100, 100 and 47.
        List<AzureAISearchEntity> validEntities = entities.Where(e => e.Vector != null && e.Vector.Any()).ToList();
        if (validEntities.Count == 0)
            return;

        // Each entity's Id is set before upload, because Id is the index key.
        foreach (var entity in validEntities)
            entity.UpdateId();

        SearchClient client = GetSearchClient();
        List<string> errors = [];

        foreach (var batch in validEntities.Chunk(100))
        {
            var response = await client.UploadDocumentsAsync(batch, cancellationToken: cancellationToken);
            foreach (var result in response.Value.Results)
            {
                // Per-document failures are collected instead of thrown. They are logged together
                // after all batches, and the method still completes normally.
                if (!result.Succeeded)
                    errors.Add(result.Key + ": " + result.ErrorMessage);
            }
        }

        if (errors.Count > 0)
        {
            var errorMessageString = string.Join("; ", errors);
            Log.Error("Errors occurred while uploading entities to Azure AI Search: {errorMessage}", errorMessageString);
        }
    }

    public async Task UpdateEntitiesAsync(IEnumerable<AzureAISearchEntity> entities, CancellationToken cancellationToken = default)
    {
        if (entities == null || !entities.Any())
            return;

        // Only the first entity's type, id and model choose which old documents are removed, so
        // the whole collection is treated as one entity's documents. Deletion runs before upload,
        // so the entity has no documents in the index between the two steps.
        AzureAISearchEntity firstEntity = entities.First();
        IEnumerable<AzureAISearchEntity> prevEntities = await GetEntitiesByTypeAndId(firstEntity.EntityType, firstEntity.EntityId, firstEntity.ModelId, cancellationToken);

        if (prevEntities != null && prevEntities.Any())
            await DeleteEntitiesAsync(prevEntities, cancellationToken);

        await UploadEntitiesAsync(entities, cancellationToken);
    }

    public async Task<IEnumerable<AzureAISearchEntity>> GetEntitiesByTypeAndId(AzureAISearchEntityType entityType, int entityId, int modelId = 0, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntityType} {EntityId}", entityType, entityId);

        SearchClient client = GetSearchClient();

        // For example, type 2, id 15 and model 3 give "EntityType eq 2 and EntityId eq 15 and
        // ModelId eq 3". A model id of 0 leaves out the model clause, so every model matches.
        string filter = $"EntityType eq {(int)entityType} and EntityId eq {entityId}";
        if (modelId > 0)
            filter += $" and ModelId eq {modelId}";

        SearchOptions searchOptions = new()
        {
            Filter = filter,
        };

        var searchResults = await client.SearchAsync<AzureAISearchEntity>(searchOptions, cancellationToken);
        var results = new List<AzureAISearchEntity>();

        await foreach (var result in searchResults.Value.GetResultsAsync())
            results.Add(result.Document);

        return results;
    }

    public async Task<IEnumerable<AzureAISearchEntity>> GetEntitiesByTypeAndServiceId(AzureAISearchEntityType entityType, int serviceId, int modelId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntityType} {ServiceId}", entityType, serviceId);

        SearchClient client = GetSearchClient();

        // Unlike the lookup by entity id, the model clause is always present here, so a model id
        // of 0 matches only documents stored with ModelId 0.
        SearchOptions searchOptions = new()
        {
            Filter = $"EntityType eq {(int)entityType} and ServiceId eq {serviceId} and ModelId eq {modelId}",
        };

        var searchResults = await client.SearchAsync<AzureAISearchEntity>(searchOptions, cancellationToken);
        var results = new List<AzureAISearchEntity>();

        await foreach (var result in searchResults.Value.GetResultsAsync())
            results.Add(result.Document);

        return results;
    }

    public async Task<IEnumerable<AzureAISearchEntity>> GetEntitiesByTypeAndIds(AzureAISearchEntityType entityType, IEnumerable<int> entityIds, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntityType}", entityType);

        if (entityIds == null || !entityIds.Any())
            return [];

        SearchClient client = GetSearchClient();

        var results = new List<AzureAISearchEntity>();

        // Ids are queried 500 at a time to keep each OData filter bounded. For example, 1200 ids
        // give three queries of 500, 500 and 200 ids, and their results are appended to one list.
        foreach (var idChunk in entityIds.Chunk(500))
        {
            string filter = string.Join(" or ", idChunk.Select(id => $"EntityId eq {id}"));

            SearchOptions searchOptions = new()
            {
                Filter = $"EntityType eq {(int)entityType} and ({filter})",
            };

            var searchResults = await client.SearchAsync<AzureAISearchEntity>(searchOptions, cancellationToken);

            await foreach (var result in searchResults.Value.GetResultsAsync())
                results.Add(result.Document);
        }

        return results;
    }

    public async Task DeleteEntitiesAsync(IEnumerable<AzureAISearchEntity> entities, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EntitiesCount}", entities?.Count() ?? 0);

        SearchClient client = GetSearchClient();

        // Deferred selection, enumerated by Chunk below.
        var ids = entities.Select(e => e.Id);

        foreach (var idChunk in ids.Chunk(100))
        {
            // Deletes by the key field Id, 100 keys per request. The per-document results of each
            // request are not read.
            IndexDocumentsBatch<SearchDocument> batch = IndexDocumentsBatch.Delete("Id", idChunk);
            await client.IndexDocumentsAsync(batch, cancellationToken: cancellationToken);
        }
    }

    public async Task<IEnumerable<AzureAISearchResult>> SearchAsync(AzureAISearchEntitySetting setting, CancellationToken cancellationToken = default)
    {
        Log.Trace("{Type} {Top}", setting.EntityType, setting.Top);

        try
        {
            SearchClient client = GetSearchClient();

            // search only data for the active model
            var modelId = setting.ModelId;
            // A model id of zero or below means the active model. If there is no active model, the
            // value stays 0 and no model clause is added.
            if (modelId <= 0)   // by default
                modelId = (await embeddingModelService.GetActiveModelAsync(cancellationToken))?.Id ?? 0;
            List<string> filterItems = [];
            if (modelId > 0)
                filterItems.Add($"ModelId eq {modelId}");
            if (setting.EntityType.HasValue)
                filterItems.Add($"EntityType eq {(int)setting.EntityType.Value}");
            if (setting.ServiceId.HasValue)
                filterItems.Add($"ServiceId eq {setting.ServiceId.Value}");

            // With no conditions the filter is an empty string. KNearestNeighborsCount caps the
            // vector query at setting.Top nearest documents.
            SearchOptions searchOptions = new()
            {
                Filter = string.Join(" and ", filterItems),
                VectorSearch = new()
                {
                    Queries =
                    {
                        new VectorizedQuery(setting.Vector)
                        {
                            KNearestNeighborsCount = setting.Top,
                            Fields = { "Vector" }
                        }
                    }
                }
            };

            var searchResults = await client.SearchAsync<AzureAISearchEntity>(searchOptions, cancellationToken);
            var results = new List<AzureAISearchResult>();

            await foreach (var result in searchResults.Value.GetResultsAsync())
            {
                // Cosine similarity is recomputed locally from the stored vector and scaled to a
                // percentage, independent of the service's Score. For example, a cosine of 0.82
                // becomes 82.
                var similarity = 100 * Similarity.GetCosineSimilarity(setting.Vector, result.Document.Vector.ToArray());

                // default by `setting.SimilarityPercent` is `null` that means use hard filter by similarity defined in DB
                if (setting.SimilarityPercent.HasValue && similarity < setting.SimilarityPercent.Value)
                    continue;

                var res = new AzureAISearchResult
                {
                    Document = result.Document,
                    Similarity = similarity,
                    Score = result.Score ?? 0.0
                };
                results.Add(res);
            }

            return results;
        }
        catch (Exception ex)
        {
            // Any failure, including client construction, is logged and turned into an empty list.
            // Callers cannot tell an error from a search with no matches.
            Log.Error(ex);

            return [];
        }
    }

    /// <summary>
    /// A new client with a key credential is built on every call, using the lazily read
    /// configuration values.
    /// </summary>
    private SearchIndexClient GetSearchIndexClient()
    {
        var azureKeyCredential = new AzureKeyCredential(Key);
        return new SearchIndexClient(new Uri(Endpoint), azureKeyCredential);
    }

    private SearchClient GetSearchClient()
    {
        var azureKeyCredential = new AzureKeyCredential(Key);
        return new SearchClient(new Uri(Endpoint), IndexName, azureKeyCredential);
    }

    private bool IsIndexUpdated()
    {
        return CacheUtil.GetOrCreateCachedItem(nameof(AzureAISearchService) + "_" + nameof(IsIndexUpdated), () =>
        {
            try
            {
                // Blocks on the async schema update. The resulting true or false is cached for one
                // hour under a class-scoped key.
                CreateOrUpdateIndexAsync(CancellationToken.None).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }, TimeSpan.FromHours(1));
    }
}
