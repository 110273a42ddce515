/*
 * Keeps service embeddings up to date and uses them to find services that match a text. Each
 * service gets a description vector built from its name, description and keywords. It also gets
 * per-section mean vectors averaged from its tickets' vectors, stored in Azure AI Search when that
 * is available and otherwise in the database. Change notifications pass an activation check and
 * the daily embedding limit, then queue a background job that computes the description vector. The
 * batch reindex methods each read at most maxCount + 1 candidates and report whether work remains,
 * so a caller can repeat them until they return false. Similar-service search embeds the query
 * text, then searches Azure AI Search with optional per-person access filtering, or falls back to
 * the database repository.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Hangfire;
using System.Threading;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.AI.Utils;
using Mimerex.API.Setting.Hangfire;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Common.Service;
using System.Linq;
using Mimerex.API.AI.Exceptions.ExternalServices;

namespace Mimerex.API.AI.Service
{
    internal class ServiceAIService : ServiceBase, IServiceAIService
    {
        private readonly IBackgroundJobService backgroundJobService;
        private readonly ISectionRepository sectionRepository;
        private readonly IVectorService vectorService;
        private readonly IEntityInfoRepository entityInfoRepository;
        private readonly ISimilarEntityRepository similarEntityRepository;
        private readonly IAzureAISearchService azureAISearchService;
        private readonly IAssistantActivationService assistantActivationService;
        private readonly IPropertyRepository propertyRepository;
        private readonly IAssistantSettingsRepository settingsRepository;
        private readonly IEmbeddingModelService embeddingModelService;
        private readonly IAIAssistantUsageService aiAssistantUsageService;

        /// <summary>
        /// Stays null until the Settings property is first read.
        /// </summary>
        private AssistantSettings? _settings;

        public ServiceAIService(
            IBackgroundJobService backgroundJobService,
            ISectionRepository sectionRepository,
            IVectorService vectorService,
            IEntityInfoRepository entityInfoRepository,
            ISimilarEntityRepository similarEntityRepository,
            IAzureAISearchService azureAISearchService,
            IAssistantActivationService assistantActivationService,
            IPropertyRepository propertyRepository,
            IAssistantSettingsRepository settingsRepository,
            IEmbeddingModelService embeddingModelService,
            IAIAssistantUsageService aiAssistantUsageService)
        {
            this.backgroundJobService = backgroundJobService;
            this.sectionRepository = sectionRepository;
            this.vectorService = vectorService;
            this.entityInfoRepository = entityInfoRepository;
            this.similarEntityRepository = similarEntityRepository;
            this.azureAISearchService = azureAISearchService;
            this.assistantActivationService = assistantActivationService;
            this.propertyRepository = propertyRepository;
            this.settingsRepository = settingsRepository;
            this.embeddingModelService = embeddingModelService;
            this.aiAssistantUsageService = aiAssistantUsageService;
        }

        /// <summary>
        /// Settings are read from the repository on first use and reused for the rest of this
        /// instance's lifetime, so later changes to stored settings are not seen here.
        /// </summary>
        private AssistantSettings Settings => _settings ??= settingsRepository.Get();

        /// <summary>
        /// When computing is disabled this returns without doing anything. When the daily limit is
        /// exceeded it throws to the caller before anything is queued, so no job is created for
        /// that change.
        /// </summary>
        public void OnServiceChanged(int serviceId)
        {
            Log.Trace("{ServiceId}", serviceId);
            if (!assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                return;
            }

            if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }

            // Only serviceId is captured in the job expression. CancellationToken.None is passed
            // because the job runs later, outside this call.
            backgroundJobService.BackgroundJobClient.Enqueue<IServiceAIService>(s => s.OnServiceChangedJobAsync(serviceId, CancellationToken.None));
        }

        /// <summary>
        /// Body of the job queued by OnServiceChanged. It passes model id 0, which
        /// CalculateDescriptionVectorAsync forwards unchanged to UpdateVectorAsync.
        /// </summary>
        [JobExpiration(1)]
        public async Task OnServiceChangedJobAsync(int serviceId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ServiceId}", serviceId);
            await CalculateDescriptionVectorAsync(serviceId, 0, cancellationToken);
        }

        /// <summary>
        /// Has the same gates as OnServiceChanged, but runs in the caller's flow and handles one
        /// service at a time. The limit is checked once before the loop, not per service.
        /// Per-service errors are logged and swallowed in CalculateDescriptionVectorAsync, so one
        /// failing service does not stop the rest. Cancellation still propagates.
        /// </summary>
        public async Task UpdateDescriptionVectorsAsync(IEnumerable<int> serviceIds, CancellationToken cancellationToken = default)
        {
            Log.Trace("");
            if (!assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                return;
            }

            if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }

            foreach (var serviceId in serviceIds)
            {
                await CalculateDescriptionVectorAsync(serviceId, 0, cancellationToken);
            }
        }

        /// <summary>
        /// A modelId of 0 selects every enabled model; any other value handles only that model, and
        /// does nothing if it is not enabled. Azure AI Search takes precedence over the database,
        /// and when neither is available no vectors are computed.
        /// </summary>
        public async Task CalculateMeanVectorsAsync(int serviceId, int modelId = 0, CancellationToken cancellationToken = default)
        {
            var saveToAzureSearch = azureAISearchService.IsAvailable();
            var saveToDb = azureAISearchService.IsDbSemanticSearchAvailable();

            var models = embeddingModelService.GetEnabledModels();
            foreach (var model in models)
            {
                if (modelId == 0 || model.Id == modelId)
                {
                    if (saveToAzureSearch)
                    {
                        await CalculateAzureMeanVectorsAsync(serviceId, model.Id, cancellationToken);
                    }
                    else if (saveToDb)
                    {
                        CalculateDbMeanVectors(serviceId, model.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Database path for mean vectors. Any exception is logged and swallowed, so callers such
        /// as RecalculateMeanVectorsAsync carry on with the next service.
        /// </summary>
        private void CalculateDbMeanVectors(int serviceId, int modelId)
        {
            try
            {
                // Configured number of tickets per service; it is passed as the count to
                // GetTicketVectorsBySection for each section.
                var ticketCount = propertyRepository.ServiceDeskAIAssistant_CompareTicketCountInService.Value;

                // Each section's vector column is paired with its time column, so a time column is
                // listed only when that section's vector was actually computed.
                var columns = new List<(string VectorColumn, string TimeColumn)>
                {
                    ("CommunicationVector", "CommunicationTime"),
                    ("FieldsVector", "FieldsTime"),
                    ("ObjectsVector", "ObjectsTime")
                };

                var vectors = new Dictionary<string, float[]>();
                var timeColumns = new List<string>();

                foreach (var col in columns)
                {
                    var ticketVectors = similarEntityRepository
                        .GetTicketVectorsBySection(serviceId, ticketCount, col.VectorColumn)
                        .ToList();

                    // A mean needs at least two ticket vectors. With 0 or 1 the section is left
                    // out of both dictionaries; for example, 5 communication vectors and 1 fields
                    // vector yield only CommunicationVector/CommunicationTime.
                    if (ticketVectors.Count >= 2)
                    {
                        var meanVector = Similarity.GetMeanVector(ticketVectors);
                        vectors[col.VectorColumn] = meanVector;
                        timeColumns.Add(col.TimeColumn);
                    }
                }

                // This is called even when every section was skipped and both collections are
                // empty. writeVectors: true because on this path the database is where the vectors
                // are stored.
                entityInfoRepository.UpdateVectors(modelId, "ServiceEmbedding", serviceId, vectors, timeColumns, writeVectors: true);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while calculating mean vectors for service with id {serviceId}", serviceId);
            }
        }

        /// <summary>
        /// Azure path: each section's mean is computed and uploaded on its own. The sections that
        /// produced a mean are then combined with configured weights into one composite vector for
        /// the service.
        /// </summary>
        private async Task CalculateAzureMeanVectorsAsync(int serviceId, int modelId, CancellationToken cancellation)
        {
            var communicationVector = await CalculateAzureMeanVectorAsync(
                serviceId, modelId,
                AzureAISearchEntityType.TicketCommunication,
                AzureAISearchEntityType.ServiceCommunication,
                cancellation);

            var fieldsVector = await CalculateAzureMeanVectorAsync(
                serviceId, modelId,
                AzureAISearchEntityType.TicketFields,
                AzureAISearchEntityType.ServiceFields,
                cancellation);

            var objectsVector = await CalculateAzureMeanVectorAsync(
                serviceId, modelId,
                AzureAISearchEntityType.TicketObjects,
                AzureAISearchEntityType.ServiceObjects,
                cancellation);

            var vectors = new Dictionary<string, float[]>();
            var timeColumns = new List<string>();

            var parts = new List<(float[] Vector, float Weight)>();

            // The pattern matches only a non-null, non-empty array, so a null from
            // CalculateAzureMeanVectorAsync (fewer than two tickets) skips the section.
            if (communicationVector is { Length: > 0 })
            {
                vectors["CommunicationVector"] = communicationVector;
                timeColumns.Add("CommunicationTime");
                // Weights come from settings as double and are narrowed to float for
                // GetWeightedComposite.
                parts.Add((communicationVector, (float)Settings.SimilarTickets.CommunicationVectorWeight));
            }

            if (fieldsVector is { Length: > 0 })
            {
                vectors["FieldsVector"] = fieldsVector;
                timeColumns.Add("FieldsTime");
                parts.Add((fieldsVector, (float)Settings.SimilarTickets.FieldsVectorWeight));
            }

            if (objectsVector is { Length: > 0 })
            {
                vectors["ObjectsVector"] = objectsVector;
                timeColumns.Add("ObjectsTime");
                parts.Add((objectsVector, (float)Settings.SimilarTickets.ObjectsVectorWeight));
            }

            // If no section had at least two tickets, neither a composite upload nor an entity
            // info update happens.
            if (parts.Count > 0)
            {
                var composite = Similarity.GetWeightedComposite(parts);
                var entity = new AzureAISearchEntity
                {
                    EntityType = AzureAISearchEntityType.ServiceComposite,
                    EntityId = serviceId,
                    ModelId = modelId,
                    Vector = composite
                };

                await azureAISearchService.UploadEntitiesAsync([entity], cancellation);

                // writeVectors: false because the section vectors were already uploaded to Azure
                // AI Search above.
                entityInfoRepository.UpdateVectors(modelId, "ServiceEmbedding", serviceId, vectors, timeColumns, writeVectors: false);
            }
        }

        /// <summary>
        /// Returns null when fewer than two entities of inputType exist for the service and model.
        /// Otherwise it averages their vectors, uploads the mean under outputType for the same
        /// service and model, and returns it.
        /// </summary>
        private async Task<float[]?> CalculateAzureMeanVectorAsync(
            int serviceId, 
            int modelId,
            AzureAISearchEntityType inputType,
            AzureAISearchEntityType outputType,
            CancellationToken cancellation)
        {
            var entities = await azureAISearchService.GetEntitiesByTypeAndServiceId(inputType, serviceId, modelId, cancellation);
            if (entities.Count() < 2)
            {
                return null;
            }

            // Each entity's vector is copied to a float[] so the list matches GetMeanVector's
            // input.
            List<float[]> vectors = entities.Select(e => e.Vector.ToArray()).ToList();
            float[] meanVector = Similarity.GetMeanVector(vectors);

            var entity = new AzureAISearchEntity
            {
                EntityId = serviceId,
                EntityType = outputType,
                ModelId = modelId,
                Vector = meanVector
            };

            await azureAISearchService.UploadEntitiesAsync([entity], cancellation);

            return meanVector;
        }

        /// <summary>
        /// Returns true only when a non-empty vector came back. Other exceptions are logged and
        /// yield false, but OperationCanceledException is excluded from the filter and propagates.
        /// </summary>
        private async Task<bool> CalculateDescriptionVectorAsync(int serviceId, int modelId, CancellationToken cancellationToken)
        {
            try
            {
                var service = sectionRepository.GetById(serviceId);
                // The prompt uses the service's section name, description and keywords as read
                // from the repository.
                var prompt = FormatPromtForServiceVector(service.sHdSection, service.mHdSectionDesc, service.Keywords);

                var vector = await vectorService.UpdateVectorAsync(AzureAISearchEntityType.ServiceDescription, serviceId, 0, prompt, modelId, cancellationToken);
                return vector.Count > 0;
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Log.Error(e, "Error while calculating description vector for service with id {serviceId}", serviceId);
            }
            return false;
        }

        /// <summary>
        /// Asking for maxCount + 1 rows reveals whether more remain. For example, with maxCount 50
        /// and 51 rows returned, the loop stops after 50 and returns 50 &lt; 51, true. With 30 rows
        /// it handles all 30 and returns false. A cancellation break also leaves count below the
        /// total, so it returns true.
        /// </summary>
        public async Task<bool> ReindexEmbeddingsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default)
        {
            if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }

            var embeddings = await sectionRepository.GetEmbeddingsToReindexAsync(prevModelId, newModelId, VectorType.Description, maxCount + 1, cancellationToken);
            int countToReindex = embeddings.Count();
            int count = 0;

            foreach (var embedding in embeddings)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // PresentFlag is read as VectorType flags. Only the description vector is
                // recomputed here, but rows without that flag still count toward maxCount.
                var vectorTypes = (VectorType)embedding.PresentFlag;
                if (vectorTypes.HasFlag(VectorType.Description))
                {
                    await CalculateDescriptionVectorAsync(embedding.Id, newModelId, cancellationToken);
                }

                count++;
                // The check follows the increment, so with maxCount 0 the first row is still
                // processed.
                if (count >= maxCount)
                {
                    break;
                }
            }
            return count < countToReindex;
        }

        /// <summary>
        /// Uses the same maxCount + 1 paging and return value as ReindexEmbeddingsAsync. No daily
        /// limit check is made here; this path only averages vectors that already exist.
        /// </summary>
        public async Task<bool> RecalculateMeanVectorsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default)
        {
            var embeddings = await sectionRepository.GetEmbeddingsToReindexAsync(prevModelId, newModelId,
                VectorType.Communication | VectorType.Fields | VectorType.Objects, maxCount + 1, cancellationToken);
            int countToReindex = embeddings.Count();
            int count = 0;

            foreach (var embedding in embeddings)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // All three sections are recalculated for newModelId, whichever of the
                // Communication, Fields or Objects flags the row has.
                await CalculateMeanVectorsAsync(embedding.Id, newModelId, cancellationToken);

                count++;
                if (count >= maxCount)
                {
                    break;
                }
            }
            return count < countToReindex;
        }

        private string FormatPromtForServiceVector(string name, string description, string keywords)
        {
            // Fields are separated by CRLF; a null value becomes empty text in the interpolated
            // string.
            return $"Name: {name}\r\nDescription: {description}\r\nKeywords: {keywords}";
        }

        /// <summary>
        /// Returns an empty result when the query embedding fails. The limit check throws before
        /// any embedding is requested.
        /// </summary>
        public async Task<IEnumerable<SimilarEntityResult>> GetSimilarServicesAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
        {
            if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }

            var (embedding, success) = vectorService.GetEmbedding(text, "Service.Search");
            if (!success)
            {
                return [];
            }

            if (azureAISearchService.IsAvailable())
            {
                // The settings default applies only on the Azure path; the repository fallback
                // receives similarityPercent as passed, possibly null.
                similarityPercent ??= Settings.SimilarServices.SearchSimilarity;

                var foundEntities = await azureAISearchService.SearchAsync(
                new AzureAISearchEntitySetting
                {
                    EntityType = AzureAISearchEntityType.ServiceDescription,
                    Vector = embedding,
                    SimilarityPercent = similarityPercent,
                    Top = count
                }, cancellationToken);

                if (!foundEntities.Any())
                {
                    return [];
                }

                // A personId of 0 or less means no access filtering. Filtering happens after Top =
                // count, so fewer than count results may come back.
                if (personId > 0)
                {
                    var serviceIds = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();
                    var accessibleServiceIds = await sectionRepository.GetIdsByPersonAsync(personId, serviceIds, cancellationToken);
                    var allowedIds = accessibleServiceIds.ToHashSet();
                    // Where is deferred; the hash set is built eagerly, so the lookup is cheap
                    // when results are enumerated.
                    foundEntities = foundEntities.Where(e => allowedIds.Contains(e.Document.EntityId));
                }

                // Results are ordered by descending similarity, and the projection runs lazily
                // when the caller enumerates them.
                return foundEntities.Select(e => new SimilarEntityResult
                {
                    EntityId = e.Document.EntityId,
                    Similarity = e.Similarity
                })
                .OrderByDescending(r => r.Similarity);
            }
            // Reached whenever Azure AI Search is unavailable; IsDbSemanticSearchAvailable is not
            // consulted on this path.
            return await similarEntityRepository.GetServices(embedding, personId, count, similarityPercent, cancellationToken);
        }
    }
}
