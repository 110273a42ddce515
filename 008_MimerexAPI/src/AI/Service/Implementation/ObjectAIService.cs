using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository;
using Mimerex.API.Setting.Hangfire;
using System.Linq;
using System.Threading;
using static Mimerex.API.Common.Model.Database.RoleBehavior;

namespace Mimerex.API.AI.Service.Implementation
{
    /// <summary>
    /// Service for AI operations with assets
    /// </summary>
    internal class ObjectAIService : ServiceBase, IObjectAIService
    {
        /// <summary>
        /// Id of language locale
        /// </summary>
        private const int DataLocaleId = 1033; // English - United States

        private readonly IBackgroundJobService _backgroundJobService;
        private readonly IObjectRepository _objectRepository;
        private readonly IObjectPropertyRepository _objectPropertyRepository;
        private readonly IVectorService _vectorService;
        private readonly IPersonRightsService _personRightsService;
        private readonly ISimilarEntityRepository _similarEntityRepository;
        private readonly IAzureAISearchService _azureAISearchService;
        private readonly IAssistantActivationService assistantActivationService;
        private readonly IAIAssistantUsageService aiAssistantUsageService;
        private readonly IAssistantSettingsRepository _settingsRepository;
        private AssistantSettings _settings = null; // Can be used directly through the Settings property

        /// <summary>
        /// Loaded on first use and then cached for the lifetime of this instance.
        /// </summary>
        private AssistantSettings Settings => _settings ??= _settingsRepository.Get();

        public ObjectAIService(IBackgroundJobService backgroundJobService, IObjectRepository objectRepository, IObjectPropertyRepository objectPropertyRepository, IVectorService vectorService, IPersonRightsService personRightsService, ISimilarEntityRepository similarEntityRepository, IAzureAISearchService azureAISearchService, IAssistantActivationService assistantActivationService, IAIAssistantUsageService aiAssistantUsageService, IAssistantSettingsRepository settingsRepository)
        {
            _backgroundJobService = backgroundJobService;
            _objectRepository = objectRepository;
            _objectPropertyRepository = objectPropertyRepository;
            _vectorService = vectorService;
            _personRightsService = personRightsService;
            _similarEntityRepository = similarEntityRepository;
            _azureAISearchService = azureAISearchService;
            this.assistantActivationService = assistantActivationService;
            this.aiAssistantUsageService = aiAssistantUsageService;
            _settingsRepository = settingsRepository;
        }

        /// <summary>
        /// Run task to update asset vector
        /// </summary>
        /// <param name="objectId">Id of object</param>
        public void OnObjectPropertyModified(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            if (!assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                return;
            }
            // The limit is checked before enqueueing so the caller gets the exception right away.
            if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }
            // The job runs with CancellationToken.None and model id 0, the same model id used by
            // the batch update.
            _backgroundJobService.BackgroundJobClient.Enqueue<IObjectAIService>(s => s.OnObjectPropertyModifiedJobAsync(objectId, CancellationToken.None));
        }

        /// <summary>
        /// Update object vector
        /// </summary>
        /// <param name="objectId">Id of object</param>
        [JobExpiration(1)]
        public async Task OnObjectPropertyModifiedJobAsync(int objectId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ObjectId}", objectId);
            await CalculateVectorForObjectAsync(objectId, 0, cancellationToken);
        }

        /// <summary>
        /// Update objects vectors
        /// </summary>
        /// <param name="objectIds">List of object Ids</param>
        /// <returns>True if all objects were updated; false if at least one update was unsuccessful</returns>
        public async Task<bool> UpdateObjectsVectorsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default)
        {
            // Null ids are allowed in this log line, but the loop below would throw on null.
            Log.Trace("{ObjectIdsCount}", objectIds?.Count() ?? 0);
            if (!assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                return false;
            }
            if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }
            bool success = true;
            foreach (int objectId in objectIds)
            {
                // Using &= keeps going after a failure, so every object is tried and the result is
                // false if any one failed.
                success &= await CalculateVectorForObjectAsync(objectId, 0, cancellationToken);
            }

            return success;
        }

        /// <summary>
        /// Calculate vector for object
        /// </summary>
        /// <param name="objectId">Id of objects</param>
        /// <returns>True if successful; false otherwise</returns>
        private async Task<bool> CalculateVectorForObjectAsync(int objectId, int modelId, CancellationToken cancellationToken)
        {
            Log.Trace("{ObjectId} {ModelId}", objectId, modelId);
            // Any error is logged and turned into false, so one bad object does not stop a batch
            // or a reindex run.
            try
            {
                var objectInfo = _objectRepository.GetObjectNameType(objectId, DataLocaleId);
                if (objectInfo == null)
                {
                    Log.Warn("Object with id {objectId} was not found", objectId);
                    return false;
                }

                // Prepare object name and type information for embedding
                string namePromt = FormatNameAndTypePromt(objectInfo);

                // Get all object properties for embedding
                var objectPropertiesValues = _objectPropertyRepository.GetObjectPropertiesValues(objectId, DataLocaleId);

                // Prepare text formatted for embedding
                string formatedPromt = FormatPropertyPromt(namePromt, objectPropertiesValues);

                // Caluculate embedding vector and save
                return (await _vectorService.UpdateVectorAsync(AzureAISearchEntityType.ObjectDescription, objectId, 0, formatedPromt, modelId, cancellationToken)).Count > 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error calculating vector for object {objectId}", objectId);
            }
            return false;
        }

        /// <summary>
        /// Re-embeds up to maxCount objects still on the previous model and returns true while more
        /// of them remain.
        /// </summary>
        public async Task<bool> ReindexEmbeddingsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default)
        {
            if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }

            // One more row than maxCount is fetched only to tell whether more remain: with
            // maxCount 50, getting 51 rows means that after processing 50 the method returns true.
            var objects = await _objectRepository.GetEmbeddingsToReindexAsync(prevModelId, newModelId, maxCount + 1, cancellationToken);

            int countToReindex = objects.Count();

            int count = 0;
            foreach (ObjectEmbedding obj in objects)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // A failed object is not counted separately; it stays on the previous model, so a
                // later run can pick it up again.
                await CalculateVectorForObjectAsync(obj.Id, newModelId, cancellationToken);
                count++;
                if (count >= maxCount)
                {
                    break;
                }
            }

            return count < countToReindex;
        }

        /// <summary>
        /// Format text from object name and type for embedding
        /// </summary>
        /// <param name="objectInfo">Object name and basic class</param>
        /// <returns>Formated promt</returns>
        private string FormatNameAndTypePromt(ObjectNameTypeModel objectInfo)
            => $"Name: {objectInfo.Path}/{objectInfo.Name}\r\n" +
             $"Type: {objectInfo.ClassName}";

        /// <summary>
        /// Format text from object properties for embedding
        /// </summary>
        /// <param name="nameTypePart">String from name and type of object</param>
        /// <param name="properties">Properties of object</param>
        /// <returns>Properties formated for embedding</returns>
        private string FormatPropertyPromt(string nameTypePart, IEnumerable<(string Name, string Value)> properties)
        {
            // Objekt nemá žádné vlastnosti
            if (!properties.Any())
            {
                // With no properties, the "Properties:" line is left out, so the text has just the
                // name and type.
                return nameTypePart;
            }
            // For example, RAM "16 GB" and OS "Win" give "Properties: RAM: 16 GB, OS: Win" on a
            // new line.
            return nameTypePart + "\r\n" +
                $"Properties: {string.Join(", ", properties.Select(p => $"{p.Name}: {p.Value}"))}";
        }

        /// <summary>
        /// Finds similar objects based on the vector of a generated text
        /// </summary>
        /// <param name="text">The text whose vector is generated</param>
        /// <param name="personId">Id of current person, used for conrolling permissions</param>
        /// <param name="count">Maximal count of found objects</param>
        /// <param name="similarityPercent">Minimal similarity to be included in results</param>
        /// <returns>List of similar objects</returns>
        public async Task<IEnumerable<SimilarEntityResult>> GetSimilarObjectsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
        {
            if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }
            var (vector, b) = _vectorService.GetEmbedding(text, "Object.Search", null, 0);
            if (!b)
            {
                return Array.Empty<SimilarEntityResult>();
            }

            if (_azureAISearchService.IsAvailable())
            {
                // Azure AI Search available
                similarityPercent ??= Settings.SimilarAssets.SearchSimilarity;
                var foundEntities = await _azureAISearchService.SearchAsync(
                    new AzureAISearchEntitySetting
                    {
                        EntityType = AzureAISearchEntityType.ObjectDescription,
                        Vector = vector,
                        SimilarityPercent = similarityPercent,
                        Top = count
                    }, cancellationToken);
                // A cloud result of nothing is returned as empty right away, without a rights
                // query.
                if (!foundEntities.Any())
                {
                    return Array.Empty<SimilarEntityResult>();
                }

                // Holders of the global asset administrator role, and a personId of zero or less,
                // skip the per-object access filter.
                if (personId > 0 && !_personRightsService.HaveGlobalRole(personId, BehaviorId.AssetAdministrators, true))
                {
                    // Find all objects which person have access
                    var ids = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();
                    var foundObjects = await _objectRepository.GetIdsByPersonAsync(personId, ids, cancellationToken);

                    // Filter foundEntities to remove objects user cannot see
                    var allowedIds = foundObjects.ToHashSet();
                    // Top is applied before this filter, so fewer than count objects may come
                    // back.
                    foundEntities = foundEntities.Where(e => allowedIds.Contains(e.Document.EntityId));
                }
                return foundEntities.Select(e => new SimilarEntityResult
                {
                    EntityId = e.Document.EntityId,
                    Similarity = e.Similarity
                }).OrderByDescending(r => r.Similarity);
            }
            else
            {
                // Azure AI Search not available, use SQL server

                return await _similarEntityRepository.GetObjects(vector, personId, count, similarityPercent, cancellationToken);
            }
        }

        /// <summary>
        /// Finds similar assets belonging to a user based on the vector of a generated text
        /// </summary>
        /// <param name="text">The text whose vector is generated</param>
        /// <param name="personId">Id of current person</param>
        /// <param name="count">Maximal count of found objects</param>
        /// <param name="similarityPercent">Minimal similarity to be included in results</param>
        /// <returns>List of similar assets of a person</returns>
        public async Task<IEnumerable<SimilarEntityResult>> GetSimilarPersonAssetsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
        {
            if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }
            var (vector, b) = _vectorService.GetEmbedding(text, "Object.Search.MyAssets", null, 0);
            if (!b)
            {
                return Array.Empty<SimilarEntityResult>();
            }

            // The user node is looked up before the branch because both the cloud path and the
            // database path filter by it.
            int userNodeId = _objectRepository.GetUserNodeIdByPersonId(personId);

            if (_azureAISearchService.IsAvailable())
            {
                // Azure AI Search available
                similarityPercent ??= Settings.SimilarAssets.SearchSimilarity;
                // Top is applied before the ownership filter, so fewer than count assets may come
                // back.
                var foundEntities = await _azureAISearchService.SearchAsync(
                    new AzureAISearchEntitySetting
                    {
                        EntityType = AzureAISearchEntityType.ObjectDescription,
                        Vector = vector,
                        SimilarityPercent = similarityPercent,
                        Top = count
                    }, cancellationToken);

                // A personId of zero or less skips the ownership filter, so every matching asset
                // is returned, not just the person's own.
                if (personId > 0)
                {
                    // Filter to remove objects user cannot see (select responsible or entrusted)
                    var allowedIds = _objectRepository.GetUserResponsibleOrEntrustedObjectIds(userNodeId).ToHashSet();
                    foundEntities = foundEntities.Where(e => allowedIds.Contains(e.Document.EntityId));
                }
                return foundEntities.Select(e => new SimilarEntityResult
                {
                    EntityId = e.Document.EntityId,
                    Similarity = e.Similarity
                }).OrderByDescending(r => r.Similarity);
            }
            else
            {
                // The database path is given the user node id, not the personId, and receives the
                // similarity threshold unchanged, which may be null.
                return await _similarEntityRepository.GetPersonsAssets(vector, userNodeId, count, similarityPercent, cancellationToken);
            }
        }
    }
}
