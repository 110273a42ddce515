/*
 * Turns text into embedding vectors and stores them, keyed by entity type, in Azure AI Search or
 * in database tables. GetEmbeddings asks every enabled embedding model, or one chosen model,
 * through GetEmbeddingInternal. That method serves repeated texts from a short local cache,
 * shortens text that exceeds the model's context length, and reports failure through a flag
 * instead of an exception. UpdateVectorAsync and InsertChunksAsync write the results and
 * GetEntityVectors reads them back. All of them map the entity type to table and column names
 * through GetVectorColumnNames. When the search service is available, vectors go there and the
 * database write is made with writeVectors false.
 */
using Mimerex.API.AI.Exceptions;
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.AI.Service.Interfaces;

namespace Mimerex.API.AI.Service
{
    internal class VectorService : ServiceBase, IVectorService
    {
        private IAIAssistantUsageService mAIAssistantUsageService;
        private IAssistantSettingsRepository mAssistantSettingsRepository;
        private IEntityInfoRepository mEntityInfoRepository;
        private IAssistantClientService mAssistantClientService;
        private IEmbeddingModelService mEmbeddingModelService;
        private IAzureAISearchService mAzureAISearchService;

        public VectorService
        (
            IAIAssistantUsageService aiAssistantUsageService,
            IAssistantSettingsRepository assistantSettingsRepository,
            IEntityInfoRepository entityInfoRepository,
            IAssistantClientService assistantClientService,
            IEmbeddingModelService embeddingModelService,
            IAzureAISearchService azureAISearchService
        )
        {
            mAIAssistantUsageService = aiAssistantUsageService;
            mAssistantSettingsRepository = assistantSettingsRepository;
            mEntityInfoRepository = entityInfoRepository;
            mAssistantClientService = assistantClientService;
            mEmbeddingModelService = embeddingModelService;
            mAzureAISearchService = azureAISearchService;
        }

        #region Public methods

        /// <summary>
        /// Writes one vector per model that produced one. Models that failed are missing from both
        /// stores and from the returned dictionary. Empty text counts as success and yields empty
        /// vectors, which are saved.
        /// </summary>
        public async Task<Dictionary<int, float[]>> UpdateVectorAsync(AzureAISearchEntityType entityType, int id, int serviceId, string text, int embeddingModelId = 0, CancellationToken cancellationToken = default)
        {
            var names = GetVectorColumnNames(entityType);
            var vectors = GetEmbeddings(text, names.VectorColumnName, names.TableName, id, embeddingModelId);
            // Save to Azure Search
            var saveToAzureSearch = mAzureAISearchService.IsAvailable();
            foreach (var (modelId, vector) in vectors)
            {
                // The database is updated for every model, passing the time column. Its vector
                // column is written only when the search service is unavailable.
                if (saveToAzureSearch)
                {
                    var entity = new AzureAISearchEntity
                    {
                        EntityType = entityType,
                        EntityId = id,
                        ModelId = modelId,
                        ServiceId = serviceId,
                        Vector = vector
                    };
                    // Uploads one entity per call and awaits it before the database update for the
                    // same model.
                    await mAzureAISearchService.UploadEntitiesAsync(new[] { entity }, cancellationToken);
                }
                // Save to Database
                mEntityInfoRepository.UpdateVectors(modelId, names.TableName, id, new Dictionary<string, float[]>() { { names.VectorColumnName, vector } }, [names.TimeColumnName], writeVectors: !saveToAzureSearch);
            }
            return vectors;
        }

        /// <summary>
        /// Embeds each text with every selected model and inserts all chunks in one repository
        /// call, then sends them to search in one batch.
        /// </summary>
        public async Task<bool> InsertChunksAsync(AzureAISearchEntityType entityType, int id, IEnumerable<string> texts, Func<string, string>? formatText = null, int embeddingModelId = 0, CancellationToken cancellationToken = default)
        {
            var names = GetVectorColumnNames(entityType);
            var save = mAzureAISearchService.IsAvailable();
            var chunks = new List<AzureAISearchEntity>();
            var textChunks = new List<TextChunk>();
            // The chunk id is shared by all models for one text. It advances once per text, even
            // when no model produced a vector, so ids match input positions. Example: three texts
            // and two models give ids 0, 1, 2 and six TextChunks.
            var index = 0;
            foreach (var t in texts)
            {
                // The formatter affects only the text that is embedded; Content below keeps the
                // original text.
                var formattedText = formatText != null ? formatText(t) : t;
                var vectors = GetEmbeddings(formattedText, names.VectorColumnName, names.TableName, id, embeddingModelId);
                foreach (var (modelId, vector) in vectors)
                {
                    textChunks.Add(new TextChunk() { Id = id, ChunkId = index, ModelId = modelId, Content = t, Vector = vector });
                    if (save)
                    {
                        var chunk = new AzureAISearchEntity
                        {
                            EntityType = entityType,
                            EntityId = id,
                            ModelId = modelId,
                            ChunkId = index,
                            Vector = vector
                        };
                        chunks.Add(chunk);
                    }
                }
                index++;
            }

            // The database insert always runs first, even with no chunks. The search update runs
            // only when the service is available and there is at least one chunk.
            mEntityInfoRepository.InsertChunks(names, textChunks, writeVectors: !save);
            if (save && chunks.Count > 0)
            {
                await mAzureAISearchService.UpdateEntitiesAsync(chunks, cancellationToken);
            }
            // Always true. Embedding failures only leave chunks out, and exceptions propagate.
            return true;
        }

        #endregion

        #region Private and Protected methods

        /// <summary>
        /// Embeds with the embedding service's own deployment name instead of going through the
        /// enabled models, and returns a single vector with its success flag.
        /// </summary>
        public (float[] vector, bool success) GetEmbedding(string text, string? vectorName = null, string entityType = null, int entityId = 0)
        {
            Log.Trace("{Text} {VectorName} {EntityType} {EntityId}", text, vectorName, entityType, entityId);

            string model = mEmbeddingModelService.GetDeploymentName();

            return GetEmbeddingInternal(model, text, vectorName, entityType, entityId);
        }

        /// <summary>
        /// The declared async form of GetEmbedding: a vector the model did not produce (the call
        /// failed) is marked fake.
        /// </summary>
        public Task<(float[] vector, bool isFake)> GetEmbeddingAsync(string text, string vectorName, string entityName, int entityId, CancellationToken cancellationToken)
        {
            var (vector, success) = GetEmbedding(text, vectorName, entityName, entityId);
            return Task.FromResult((vector, !success));
        }

        /// <summary>
        /// Runs synchronously and ignores the cancellation token.
        /// </summary>
        public Task<Dictionary<int, float[]>> GetEmbeddingsAsync(string text, string vectorName, string entityType, int entityId, int modelId, CancellationToken cancellationToken)
            => Task.FromResult(GetEmbeddings(text, vectorName, entityType, entityId, modelId));

        public Dictionary<int, float[]> GetEmbeddings(string text, string? vectorName = null, string entityType = null, int entityId = 0, int modelId = 0)
        {
            Log.Trace("{Text} {VectorName} {EntityType} {EntityId}", text, vectorName, entityType, entityId);

            // modelId 0 selects every enabled model. A nonzero id that matches no enabled model
            // returns an empty dictionary.
            var models = mEmbeddingModelService.GetEnabledModels(true).Where(m => modelId == 0 || m.Id == modelId);
            var vectors = new Dictionary<int, float[]>();
            foreach (var model in models)
            {
                // The deployment name is used when it is set; otherwise the model name is used.
                var modelName = string.IsNullOrEmpty(model.DeploymentName) ? model.ModelName : model.DeploymentName;
                var (vector, ok) = GetEmbeddingInternal(modelName, text, vectorName, entityType, entityId);
                // A failed model is skipped, so callers see its id missing instead of an error.
                if (ok)
                {
                    vectors.Add(model.Id, vector);
                }
            }

            return vectors;
        }

        private (float[] vector, bool success) GetEmbeddingInternal(string model, string text, string? vectorName = null, string? entityType = null, int entityId = 0)
        {
            Log.Trace("{Text} {VectorName} {EntityType} {EntityId}", text, vectorName, entityType, entityId);

            // Null or empty text returns an empty vector marked successful, without any request or
            // usage update.
            if (string.IsNullOrEmpty(text))
            {
                return (Array.Empty<float>(), true);
            }

            // The key combines the model with a hash of the text, so the same text is cached
            // separately for each model.
            var cacheKey = "Embedding_" + model + "_" + GetTextHash(text);
            float[] vector;
            // The vector name "Test" skips the cache read, but a successful result is still cached
            // below.
            if (vectorName != "Test" && CacheUtil.TryGetFromCache(cacheKey, out vector))
            {
                return (vector, true);
            }

            // Text could be too long, try to decrease limit
            var maxTextLength = 8 * text.Length / 10;
            // The limit starts at 80% of the original length, capped at 25000. Example: with 40000
            // characters, successive context-length errors cut the text to 25000, 20000, 16000,
            // 12800 and 10240, then to 8192, which is under 10000 and fails. Text under 12500
            // characters fails on its first truncation without another try.
            if (maxTextLength > 25000)
            {
                maxTextLength = 25000;
            }

            // Adds entity id, entity type and vector name to every log event for the rest of the
            // method.
            using var ctx = ScopeContext.PushProperties(new Dictionary<string, object>()
            {
                { "EntityId", entityId },
                { "EntityType", entityType },
                { "VectorName", vectorName }
            });
            var client = mAssistantClientService.GetAIClient();
            // Leaves only by return or exception; it repeats only after a truncation.
            while (true)
            {
                try
                {
                    // For example, "TicketEmbedding.CommunicationVector" when an entity type is
                    // given, otherwise the vector name alone. This group is used in the usage
                    // label.
                    var groupName = entityType != null ? $"{entityType}.{vectorName}" : vectorName;
                    var response = GetEmbeddingResponse(client, model, text, groupName);
                    // A null response means the client got no usable reply, so the client's last
                    // error response is logged.
                    if (response == null)
                    {
                        Log.Error("Error getting vector: {response}", client.LastErrorResponse);
                        return (Array.Empty<float>(), false);
                    }
                    if (response.Successful)
                    {
                        // Only the first embedding is used, because each request sends a single
                        // input.
                        var firstVector = response.Data[0].Embedding.ToArray();
                        // Cached for 10 minutes, on the local instance only.
                        CacheUtil.UpdateOrCreateItem(cacheKey, firstVector, TimeSpan.FromMinutes(10), CacheUtil.SpecialCacheFlags.LocalOnly);
                        return (firstVector, true);
                    }
                    else if (response.Error.Message.Contains("maximum context length"))
                    {
                        // Recognised only by this substring in the error message. Each retry sends
                        // a shorter prefix of the text.
                        text = text.Substring(0, maxTextLength);
                        maxTextLength = 8 * maxTextLength / 10;
                        if (text.Length < 10000)
                        {
                            return (Array.Empty<float>(), false);
                        }
                    }
                    else
                    {
                        Log.Error("Error getting vector: {errorCode} - {errorMessage}", response.Error.Code, response.Error.Message);
                        return (Array.Empty<float>(), false);
                    }
                }
                catch (Exception ex) when (ex is not EmbeddingTokensLimitExceededException)
                {
                    // The filter lets EmbeddingTokensLimitExceededException pass out to
                    // GetEmbeddings and the public methods. Every other exception becomes a failed
                    // result.
                    Log.Error(ex, "Error getting vector");
                    return (Array.Empty<float>(), false);
                }
            }
        }

        /// <summary>
        /// Base64 of a SHA-256 digest gives a fixed 44-character key part, whatever the text
        /// length.
        /// </summary>
        private static string GetTextHash(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(SHA256.HashData(bytes));
        }

        private EmbeddingCreateResponse? GetEmbeddingResponse(AIClient client, string model, string text, string groupName = null)
        {
            // Checked before every request, including retries after truncation.
            if (mAIAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }
            var settings = mAssistantSettingsRepository.Get();
            // The vector dimension count is read from settings on each request.
            var request = new { model = model, input = text, dimensions = settings.Dimensions };
            var response = client.GetEmbeddingResponse(model, request);
            if (response != null)
            {
                // Usage is labelled with the model and group name, or "-" when there is no group.
                mAIAssistantUsageService.UpdateEmbeddingUsage(response.Usage, "Vectors.GetEmbedding", $"{model}/{groupName ?? "-"}");
            }
            return response;
        }

        /// <summary>
        /// The success flag is ignored. A failed embedding stores an empty array in entityInfo and
        /// returns "[]".
        /// </summary>
        public string GetVector(string text, EntityInfo entityInfo, string propertyName)
        {
            var (vector, _) = GetEmbedding(text, propertyName, entityInfo.TableName, entityInfo.Id);
            entityInfo.Vectors[propertyName] = vector;

            return Newtonsoft.Json.JsonConvert.SerializeObject(vector);
        }

        #endregion

        #region Vector Database methods

        public async Task<IEnumerable<EntityVector>> GetEntityVectors(AzureAISearchEntityType entityType, IEnumerable<int> entityIds, CancellationToken cancellationToken = default)
        {
            // The search service takes precedence when it is available. The Select is lazy, so the
            // projection runs when the caller enumerates the result.
            if (mAzureAISearchService.IsAvailable())
            {
                var searchEntities = await mAzureAISearchService.GetEntitiesByTypeAndIds(entityType, entityIds, cancellationToken);
                return searchEntities.Select(e => new EntityVector() { EntityId = e.EntityId, ChunkId = e.ChunkId, Vector = e.Vector.ToArray() });
            }

            var names = GetVectorColumnNames(entityType);
            // The chunk flag is true for the tables whose names contain "Chunk": ArticleChunk,
            // ExternalArticleChunk and NewsChunk.
            return mEntityInfoRepository.GetEntityVectors(names.TableName, names.VectorColumnName, names.TableName.Contains("Chunk"), entityIds);
        }

        /// <summary>
        /// Ticket, service and object types each share one table, and each type uses its own vector
        /// and time column pair. Chunk types have their own tables and their own id column.
        /// </summary>
        private VectorColumnNames GetVectorColumnNames(AzureAISearchEntityType entityType)
        {
            VectorColumnNames names;
            switch (entityType)
            {
                case AzureAISearchEntityType.TicketCommunication:
                    names = new VectorColumnNames("TicketEmbedding", "Id", "CommunicationVector", "CommunicationTime");
                    break;
                case AzureAISearchEntityType.TicketFields:
                    names = new VectorColumnNames("TicketEmbedding", "Id", "FieldsVector", "FieldsTime");
                    break;
                case AzureAISearchEntityType.TicketObjects:
                    names = new VectorColumnNames("TicketEmbedding", "Id", "ObjectsVector", "ObjectsTime");
                    break;
                case AzureAISearchEntityType.TicketDescription:
                    names = new VectorColumnNames("TicketEmbedding", "Id", "DescriptionVector", "DescriptionTime");
                    break;
                case AzureAISearchEntityType.ServiceCommunication:
                    names = new VectorColumnNames("ServiceEmbedding", "Id", "CommunicationVector", "CommunicationTime");
                    break;
                case AzureAISearchEntityType.ServiceFields:
                    names = new VectorColumnNames("ServiceEmbedding", "Id", "FieldsVector", "FieldsTime");
                    break;
                case AzureAISearchEntityType.ServiceObjects:
                    names = new VectorColumnNames("ServiceEmbedding", "Id", "ObjectsVector", "ObjectsTime");
                    break;
                case AzureAISearchEntityType.ServiceDescription:
                    names = new VectorColumnNames("ServiceEmbedding", "Id", "DescriptionVector", "DescriptionTime");
                    break;
                case AzureAISearchEntityType.ObjectDescription:
                    names = new VectorColumnNames("ObjectEmbedding", "Id", "DescriptionVector", "DescriptionTime");
                    break;
                case AzureAISearchEntityType.ArticleChunk:
                    names = new VectorColumnNames("ArticleChunk", "ArticleId", "ContentVector", "Time");
                    break;
                case AzureAISearchEntityType.ExternalArticleChunk:
                    names = new VectorColumnNames("ExternalArticleChunk", "ExternalArticleId", "ContentVector", "Time");
                    break;
                case AzureAISearchEntityType.NewsChunk:
                    names = new VectorColumnNames("NewsChunk", "NewsId", "ContentVector", "Time");
                    break;
                default:
                    // Any unmapped type throws here, so a new entity type needs an entry before it
                    // can be read or written.
                    throw new NotSupportedException($"Entity type {entityType} is not supported");
            }

            return names;
        }

        #endregion
    }
}
