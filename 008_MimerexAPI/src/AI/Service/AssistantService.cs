/*
 * Builds the assistant view of a ticket and scores how likely a ticket is to be a major incident.
 * GetModelAsync first fills in a missing summary and solution proposal, then takes one of two
 * paths: the search-index path when the search service is available, otherwise the database path.
 * Each path loads the ticket's vectors once, only when a section first needs them, and reuses them
 * for similar tickets, knowledge articles, services and major incident detection. Most lookups run
 * inside CatchError or CatchErrorAsync, so a failing section only sets its error flag while the
 * rest of the model is still filled. The file also sends generic chat completion requests,
 * checking the daily limit and recording token usage.
 */
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.AI.Utils;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Markdig;
using Newtonsoft.Json;
using static Mimerex.API.AI.Model.AssistantSettings;

namespace Mimerex.API.AI.Service
{
    internal class AssistantService : ServiceBase, IAssistantService
    {
        /// <summary>
        /// Built once and shared by every instance. With HTML disabled, raw HTML inside generated
        /// Markdown is not emitted as markup by Markdig.
        /// </summary>
        private static readonly MarkdownPipeline markdownPipeline = new MarkdownPipelineBuilder()
            .UseAdvancedExtensions()
            .Use<TargetBlankLinkExtension>()
            .DisableHtml()
            .Build();
        private readonly ITicketAIService _ticketAIService;
        private readonly ITicketSummaryAIService _ticketSummaryAIService;
        private readonly ITicketSolutionProposalAIService _ticketSolutionProposalAIService;
        private readonly IEntityInfoRepository _entityInfoRepository;
        private readonly IIncidentEntityRepository _incidentEntityRepository;
        private readonly ISimilarEntityRepository _similarEntityRepository;
        private readonly IAssistantSettingsRepository _assistantSettingsRepository;
        private readonly ICurrentPersonService _currentPersonService;
        private readonly ITenantLogService _tenantLogService;
        private readonly IAIAssistantUsageService _aiAssistantUsageService;
        private readonly IAssistantActivationService _assistantActivationService;
        private readonly IAssistantClientService _assistantClientService;
        private readonly IAzureAISearchService _azureAISearchService;
        private readonly IEmbeddingModelService _embeddingModelService;
        private readonly IChatModelService _chatModelService;
        public AssistantService(
            ITicketAIService ticketAIService,
            ITicketSummaryAIService ticketSummaryAIService,
            ITicketSolutionProposalAIService ticketSolutionProposalAIService,
            IEntityInfoRepository entityInfoRepository,
            IIncidentEntityRepository incidentEntityRepository,
            ISimilarEntityRepository similarEntityRepository,
            IAssistantSettingsRepository assistantSettingsRepository,
            ICurrentPersonService currentPersonService,
            ITenantLogService tenantLogService,
            IAIAssistantUsageService aiAssistantUsageService,
            IAssistantActivationService assistantActivationService,
            IAssistantClientService assistantClientService,
            IAzureAISearchService azureAISearchService,
            IEmbeddingModelService embeddingModelService,
            IChatModelService chatModelService
        )
        {
            _ticketAIService = ticketAIService;
            _ticketSummaryAIService = ticketSummaryAIService;
            _ticketSolutionProposalAIService = ticketSolutionProposalAIService;
            _entityInfoRepository = entityInfoRepository;
            _incidentEntityRepository = incidentEntityRepository;
            _similarEntityRepository = similarEntityRepository;
            _assistantSettingsRepository = assistantSettingsRepository;
            _currentPersonService = currentPersonService;
            _tenantLogService = tenantLogService;
            _aiAssistantUsageService = aiAssistantUsageService;
            _assistantActivationService = assistantActivationService;
            _assistantClientService = assistantClientService;
            _azureAISearchService = azureAISearchService;
            _embeddingModelService = embeddingModelService;
            _chatModelService = chatModelService;
        }
        /// <summary>
        /// The active embedding model is resolved first because its id selects which stored vectors
        /// both search paths read.
        /// </summary>
        public async Task<AssistantTicketTabModel> GetModelAsync(int ticketId, CancellationToken cancellationToken = default)
        {
            EmbeddingModel embeddingModel = await _embeddingModelService.GetActiveModelAsync(cancellationToken);
            _assistantActivationService.CheckSdAiAssistantEnabled(true);

            EntityInfo entity = _entityInfoRepository.GetTicket(ticketId);
            AssistantTicketTabModel model = new() { EntityInfo = entity };

            tPerson person = _currentPersonService.Get();
            int personId = person.iPersonId;
            int personLocaleId = _currentPersonService.GetLocaleId();

            TicketAssistantDataModel? ticketModel = null;
            // A summary is generated only when the ticket shows one and has none stored yet. The
            // returned Markdown is turned into HTML with the shared pipeline.
            if (entity.ShowSummary && string.IsNullOrEmpty(entity.Summary) == true)
            {
                ticketModel = _assistantActivationService.GetTicketsAssistantDataModels([ticketId]).FirstOrDefault();
                (string summary, _) = await _ticketSummaryAIService.ComputeSummaryAsync(ticketModel, cancellationToken);
                entity.Summary = Markdown.ToHtml(summary, markdownPipeline);
            }
            if (entity.ShowSolutionProposal && string.IsNullOrEmpty(entity.SolutionProposal) == true)
            {
                // The ??= reuses the data model loaded for the summary, so it is fetched at most
                // once per call.
                ticketModel ??= _assistantActivationService.GetTicketsAssistantDataModels([ticketId]).FirstOrDefault();
                entity.SolutionProposal = await _ticketSolutionProposalAIService.UpdateSolutionProposalAsync(ticketModel!, entity.Message, cancellationToken: cancellationToken);
            }

            // Both paths take the same model object, which already holds the entity with its
            // summary and proposal, and add the similarity sections to it.
            if (_azureAISearchService.IsAvailable() == true)
            {
                return await GetModelFromAzureAsync(ticketId, embeddingModel.Id, model, personId, personLocaleId, cancellationToken);
            }
            else
            {
                return await GetModelFromDbAsync(ticketId, embeddingModel.Id, model, personId, personLocaleId, cancellationToken);
            }
        }
        /// <summary>
        /// The lambdas capture vector and similarTickets, so whichever section runs first computes
        /// them and later sections reuse them. If a section fails before assigning one of them, the
        /// value stays null and the next section that needs it tries again.
        /// </summary>
        private async Task<AssistantTicketTabModel> GetModelFromAzureAsync(int ticketId, int embeddingModelId, AssistantTicketTabModel model, int personId, int personLocaleId, CancellationToken cancellationToken)
        {
            EntityInfo entity = model.EntityInfo;

            int sectionId = entity.SectionId;

            float[]? vector = null;
            List<AzureAISearchResult>? similarTickets = null;

            // Similar tickets are also loaded when only solutions are requested, because the
            // solution step below reads model.SimilarTickets.
            if (entity.FindSimilarTickets == true || entity.FindTicketsSolution == true)
            {
                model.IsSimilarTicketsError = await CatchErrorAsync(
                    async () =>
                    {
                        vector ??= await GetCompositeVectorAsync(ticketId, embeddingModelId, cancellationToken);
                        similarTickets ??= await GetSimilarTickets(vector, ticketId, embeddingModelId, cancellationToken);
                        model.SimilarTickets = await _similarEntityRepository.GetTicketTiles(similarTickets, personLocaleId, cancellationToken);
                    },
                    "Error while getting similar tickets or solutions for ticket {ticketId}", ticketId);
            }
            if (entity.FindTicketsSolution == true)
            {
                model.IsSimilarKnowledgeArticlesError = await CatchErrorAsync(
                    async () =>
                    {
                        vector ??= await GetCompositeVectorAsync(ticketId, embeddingModelId, cancellationToken);
                        List<AzureAISearchResult> similarArticles = await GetSimilarArticles(vector, cancellationToken);
                        // At most 5 knowledge articles are turned into tiles for this person.
                        model.SimilarKnowledgeArticles = await _similarEntityRepository.GetKnowledgeArticles(similarArticles, personId, 5, cancellationToken: cancellationToken);
                    },
                    "Error while getting similar knowledge articles for ticket {ticketId}", ticketId);
                // This step must stay after the similar-ticket step, since it reads whatever
                // model.SimilarTickets holds at that point.
                model.IsSimilarSolutionsError = await CatchErrorAsync(
                    async () =>
                    {
                        model.SimilarSolutions = await _similarEntityRepository.GetSolutionActs(model.SimilarTickets);
                    },
                    "Error while getting similar solutions for ticket {ticketId}", ticketId);
            }
            if (entity.RecommendServicesForTickets == true)
            {
                model.IsSimilarServicesError = await CatchErrorAsync(
                    async () =>
                    {
                        vector ??= await GetCompositeVectorAsync(ticketId, embeddingModelId, cancellationToken);
                        // The ticket's section id is passed as the id of the service entity to
                        // compare against.
                        List<AzureAISearchResult> similarServices = await GetSimilarServices(vector, sectionId, cancellationToken);
                        model.SimilarServices = await _similarEntityRepository.GetServiceTiles(similarServices, personLocaleId);
                    },
                    "Error while getting similar services for ticket {ticketId}", ticketId);
            }
            // This step is not wrapped in CatchErrorAsync, so a failure while building the vector
            // or searching similar tickets reaches the caller. Inside detection, each signal
            // catches its own errors.
            if (entity.DetectMajorIncident == true)
            {
                vector ??= await GetCompositeVectorAsync(ticketId, embeddingModelId, cancellationToken);
                similarTickets ??= await GetSimilarTickets(vector, ticketId, embeddingModelId, cancellationToken);
                model.MajorIncident = await DetectMajorIncidentsFromAzure(ticketId, vector, similarTickets, cancellationToken);
            }
            return model;
        }

        /// <summary>
        /// Asks for the 100 nearest composite ticket vectors of the same embedding model. The
        /// ticket itself is then removed, because its own vector is always its closest match. For
        /// example, if ticket 42 appears in its own results, that entry is dropped.
        /// </summary>
        private async Task<List<AzureAISearchResult>> GetSimilarTickets(float[] vector, int ticketId, int modelId, CancellationToken cancellationToken)
        {
            IEnumerable<AzureAISearchResult> similarResults = await _azureAISearchService.SearchAsync(new AzureAISearchEntitySetting() { EntityType = AzureAISearchEntityType.TicketComposite, Vector = vector, ModelId = modelId, Top = 100}, cancellationToken);
            return [.. similarResults.Where(item => item.Document.EntityId != ticketId)];
        }

        /// <summary>
        /// Reads the active model again for the lookup. It fetches the indexed composite vector of
        /// the given entity and turns its cosine similarity to the ticket vector into a percentage,
        /// which becomes the search threshold. Results with the same entity id are then dropped.
        /// </summary>
        private async Task<List<AzureAISearchResult>> GetSimilarServices(float[] vector, int serviceId, CancellationToken cancellationToken)
        {
            EmbeddingModel model = await _embeddingModelService.GetActiveModelAsync(cancellationToken);

            AzureAISearchEntity? serviceEntity = (await _azureAISearchService.GetEntitiesByTypeAndId(AzureAISearchEntityType.ServiceComposite, serviceId, model.Id, cancellationToken)).FirstOrDefault();
            double? similarity = null;
            if(serviceEntity != null)
            {
                // For example, a cosine similarity of 0.82 gives a threshold of 82. When no
                // indexed entity exists, the threshold stays null.
                similarity = 100 * Similarity.GetCosineSimilarity(vector, serviceEntity.Vector.ToArray());
            }

            IEnumerable<AzureAISearchResult> similarResults = await _azureAISearchService.SearchAsync(
                new AzureAISearchEntitySetting() { EntityType = AzureAISearchEntityType.ServiceComposite, Vector = vector, SimilarityPercent = similarity, Top = 100 },
                cancellationToken);
            // Excludes the entity that the threshold was measured against.
            List<AzureAISearchResult> filteredResults = [];
            foreach (AzureAISearchResult item in similarResults)
            {
                if (item.Document.EntityId != serviceId)
                {
                    filteredResults.Add(item);
                }
            }
            return filteredResults;

        }

        /// <summary>
        /// Articles are indexed as chunks, so several chunks of one article can match. The
        /// similarity threshold comes from the knowledge settings.
        /// </summary>
        private async Task<List<AzureAISearchResult>> GetSimilarArticles(float[] vector, CancellationToken cancellationToken)
        {
            IEnumerable<AzureAISearchResult> similarResults = await _azureAISearchService.SearchAsync(
                new AzureAISearchEntitySetting() { EntityType = AzureAISearchEntityType.ArticleChunk, Vector = vector, SimilarityPercent = _assistantSettingsRepository.Get().SimilarKnowledges.Similarity, Top = 100 },
                cancellationToken);
            // Groups the chunks by article and keeps only the best-scoring chunk, so each article
            // appears once. For example, article 7 with chunks at 71 and 84 is kept once at 84.
            return [..
                from e in similarResults
                group e by e.Document.EntityId into g
                select g.OrderByDescending(e => e.Similarity).First()
            ];

        }

        /// <summary>
        /// Mirrors the search-index path but reads vectors from the database through
        /// GetVectorsFromDb. The settings are read once up front and shared by the article lambda.
        /// </summary>
        private async Task<AssistantTicketTabModel> GetModelFromDbAsync(int ticketId, int embeddingModelId, AssistantTicketTabModel model, int personId, int personLocaleId, CancellationToken cancellationToken)
        {
            EntityInfo entity = model.EntityInfo;

            EntityVectors? ticketVectors = null;

            AssistantSettings settings = _assistantSettingsRepository.Get();
            if (entity.FindSimilarTickets == true || entity.FindTicketsSolution == true)
            {
                model.IsSimilarTicketsError = await CatchErrorAsync(
                    async () =>
                    {
                        if (ticketVectors == null)
                        {
                            ticketVectors = await GetVectorsFromDb(ticketId, embeddingModelId, cancellationToken);
                        }
                        model.SimilarTickets = await _similarEntityRepository.GetTicketTiles(ticketVectors, personLocaleId, cancellationToken);
                    },
                    "Error while getting similar tickets or solutions for ticket {ticketId}", ticketId);
            }
            if (entity.FindTicketsSolution == true)
            {
                model.IsSimilarKnowledgeArticlesError = await CatchErrorAsync(
                    async () =>
                    {
                        if (ticketVectors == null)
                        {
                            ticketVectors = await GetVectorsFromDb(ticketId, embeddingModelId, cancellationToken);
                        }
                        // Knowledge articles are matched on the communication vector alone, with
                        // the threshold from the settings and a limit of 5.
                        model.SimilarKnowledgeArticles = await _similarEntityRepository.GetKnowledgeArticles(ticketVectors.CommunicationVector!, personId, 5, settings.SimilarKnowledges.Similarity, cancellationToken);
                    },
                    "Error while getting similar knowledge articles for ticket {ticketId}", ticketId);
                model.IsSimilarSolutionsError = await CatchErrorAsync(
                    async () =>
                    {
                        // Like the search-index path, this runs on whatever model.SimilarTickets
                        // holds after the earlier step.
                        model.SimilarSolutions = await _similarEntityRepository.GetSolutionActs(model.SimilarTickets, cancellationToken);
                    },
                    "Error while getting similar solutions for ticket {ticketId}", ticketId);
            }
            if (entity.RecommendServicesForTickets == true)
            {
                model.IsSimilarServicesError = await CatchErrorAsync(
                    async () =>
                    {
                        if (ticketVectors == null)
                        {
                            ticketVectors = await GetVectorsFromDb(ticketId, embeddingModelId, cancellationToken);
                        }
                        model.SimilarServices = await _similarEntityRepository.GetServiceTiles(ticketVectors, personLocaleId, entity.SectionId, cancellationToken);
                    },
                    "Error while getting similar services for ticket {ticketId}", ticketId);
            }
            if (entity.DetectMajorIncident == true)
            {
                // Unlike the sections above, this is not guarded, so a failure while loading
                // vectors here reaches the caller.
                ticketVectors ??= await GetVectorsFromDb(ticketId, embeddingModelId, cancellationToken);
                model.MajorIncident = await DetectMajorIncidentsFromDbAsync(ticketId, embeddingModelId, ticketVectors, cancellationToken);
            }
            return model;
        }

        /// <summary>
        /// Standalone entry point for detection, outside the tab model. On the search-index path it
        /// loads the entity only to get its id for the vector lookup. On the database path it
        /// passes null vectors, so detection reads them itself.
        /// </summary>
        public async Task<MajorIncidentModel> DetectMajorIncidentsAsync(int ticketId, CancellationToken cancellationToken = default)
        {
            EmbeddingModel model = await _embeddingModelService.GetActiveModelAsync(cancellationToken);

            if (_azureAISearchService.IsAvailable() == true)
            {
                EntityInfo entity = _entityInfoRepository.GetTicket(ticketId);
                float[] vector = await GetCompositeVectorAsync(entity.Id, model.Id, cancellationToken);
                List<AzureAISearchResult> similarTickets = await GetSimilarTickets(vector, ticketId, model.Id, cancellationToken);
                return await DetectMajorIncidentsFromAzure(ticketId, vector, similarTickets, cancellationToken);
            }
            else
            {
                return await DetectMajorIncidentsFromDbAsync(ticketId, model.Id, null, cancellationToken);
            }
        }

        /// <summary>
        /// Combines up to five signals into a weighted average: the best similar incident, the more
        /// critical of the service section and the top service node, the number of recent
        /// incidents, any recent changes, and the worst service health. A signal that yields
        /// nothing adds neither to the sum nor to the weight, so it does not pull the average down.
        /// For example, SimilarIncidentWeight 2 with similarity 80 and CriticalServiceWeight 1 with
        /// score 50 give (160 + 50) / 3 = 70.
        /// </summary>
        private async Task<MajorIncidentModel> DetectMajorIncidentsFromDbAsync(
            int ticketId,
            int modelId,
            EntityVectors? ticketVectors,
            CancellationToken cancellationToken)
        {
            MajorIncidentDetectionSettings settings = _assistantSettingsRepository.Get().MajorIncidentDetection;
            MajorIncidentModel model = new();
            double sum = 0;
            double totalWeight = 0;
            string formula = string.Empty;
            int personLocaleId = _currentPersonService.GetLocaleId();

            // When no vectors are passed in, they are read straight from the repository. Unlike
            // GetVectorsFromDb, this does not trigger regeneration when they are missing.
            ticketVectors ??= _entityInfoRepository.GetTicketVectors(ticketId, modelId);

            model.IsSimilarIncidentsError = await CatchErrorAsync(
                async () =>
                {
                    model.SimilarIncidents = await _similarEntityRepository.GetMajorIncidents(ticketVectors!, personLocaleId, cancellationToken);
                },
                "Error while getting similar incidents for ticket {ticketId}", ticketId);

            // Only the first entry counts, so the score depends on the order the repository
            // returns.
            if (model.SimilarIncidents.Count > 0)
            {
                var incident = model.SimilarIncidents[0];
                sum += settings.SimilarIncidentWeight * incident.Similarity!.Value;
                totalWeight += settings.SimilarIncidentWeight;
                formula += $"{settings.SimilarIncidentWeight} * Similarity({incident.Similarity}) + ";
            }

            ServiceTile? criticalServiceSection = null;
            model.IsCriticalServiceSectionError = CatchError(
                () =>
                {
                    criticalServiceSection = _incidentEntityRepository.GetCriticalServiceSection(ticketId, personLocaleId);
                },
                "Error while getting critical service for ticket {ticketId}", ticketId);

            IEnumerable<ObjectTile> criticalServiceNodes = Array.Empty<ObjectTile>();
            model.IsCriticalServiceNodesError = CatchError(
                () =>
                {
                    criticalServiceNodes = _incidentEntityRepository.GetCriticalServiceNodes(ticketId, 5);
                },
                "Error while getting critical service nodes for ticket {ticketId}", ticketId);

            var criticalServiceNode = criticalServiceNodes.FirstOrDefault();
            // The higher MajorIncidentScore wins. On a tie the node is taken. For example, section
            // 60 against node 40 picks the section. With a section at 30 and no node, the section
            // is picked. When both are null, bestService is null and this signal is skipped.
            SimilarEntity? bestService = (criticalServiceSection?.MajorIncidentScore ?? 0) > (criticalServiceNode?.MajorIncidentScore ?? 0) ?
                criticalServiceSection : criticalServiceNode;

            model.CriticalServiceSection = criticalServiceSection;
            model.CriticalServiceNodes = [.. criticalServiceNodes];

            if (bestService != null)
            {
                sum += settings.CriticalServiceWeight * bestService.MajorIncidentScore;
                totalWeight += settings.CriticalServiceWeight;
                formula += $"{settings.CriticalServiceWeight} * MajorIncidentScore({bestService.MajorIncidentScore}) + ";
            }

            model.IsRecentIncidentsError = await CatchErrorAsync(
                async () =>
                {
                    model.RecentIncidents = await _similarEntityRepository.GetRecentIncidents(ticketVectors!, personLocaleId, cancellationToken);
                },
                "Error while getting recent incidents for ticket {ticketId}", ticketId);
            if (model.RecentIncidents.Count > 0)
            {
                // The score is a base value plus a fixed amount per recent incident, capped at
                // 100. For example, a minimum of 40 and 15 per incident give 85 for three
                // incidents, while five incidents give 115, which is capped to 100.
                double incidentScore = settings.MinimumRecentIncidentScore + settings.RecentIncidentScore * model.RecentIncidents.Count;
                if (incidentScore > 100)
                {
                    incidentScore = 100;
                }
                sum += incidentScore * settings.RecentIncidentWeight;
                totalWeight += settings.RecentIncidentWeight;
                formula += $"{settings.RecentIncidentWeight} * RecentIncidentScore({settings.RecentIncidentScore} * {model.RecentIncidents.Count}) + ";
                // The hours window is set only when recent incidents were found.
                model.RecentIncidentHours = settings.RecentIncidentHours;
            }

            model.IsRecentChangesError = CatchError(
                () =>
                {
                    model.RecentChanges = [.. _incidentEntityRepository.GetNodesWithChanges(ticketId, 5)];
                },
                "Error while getting recent changes for ticket {ticketId}", ticketId);
            if (model.RecentChanges.Count > 0)
            {
                // Any number of recent changes adds the same fixed score. The count does not scale
                // it.
                sum += settings.RecentChangesScore * settings.RecentChangesWeight;
                totalWeight += settings.RecentChangesWeight;
                formula += $"{settings.RecentChangesWeight} * RecentChangesScore({settings.RecentChangesScore}) + ";
            }

            model.IsBadHealthServicesError = CatchError(
                () =>
                {
                    model.BadHealthServices = [.. _incidentEntityRepository.GetNodesWithBadHealth(ticketId, 5)];
                },
                "Error while getting bad health services for ticket {ticketId}", ticketId);
            if (model.BadHealthServices.Any() == true)
            {
                var badHealth = model.BadHealthServices.First();
                // When the first entry's Similarity is null, the product is null and adds 0 to the
                // sum, but its weight is still counted.
                sum += (settings.BadHealthWeight * badHealth.Similarity) ?? 0;
                totalWeight += settings.BadHealthWeight;
                formula += $"{settings.BadHealthWeight} * BadHealthPercent({badHealth.Similarity}) + ";
            }

            // The score is 0 when nothing contributed or every contribution was 0. Checking
            // totalWeight also avoids dividing by zero.
            double score = sum > 0 && totalWeight > 0 ? sum / totalWeight : 0;
            model.Score = score;
            // The score is stored on every call, including 0, so it replaces any earlier value for
            // the ticket.
            _entityInfoRepository.UpdateMajorIncidentScore(ticketId, score);
            // Removes the trailing " + " of three characters. For example, "2 * Similarity(80) + "
            // becomes "2 * Similarity(80)". An empty formula stays empty.
            if (formula.Length > 3)
            {
                formula = formula[..(formula.Length - 3)];
            }
            model.Formula = formula;
            return model;
        }

        /// <summary>
        /// Same scoring as the database variant. The difference is that similar and recent
        /// incidents are derived from the search results already found for this ticket, rather than
        /// from stored vectors.
        /// </summary>
        private async Task<MajorIncidentModel> DetectMajorIncidentsFromAzure(int ticketId, float[] vector,
            List<AzureAISearchResult> similarTickets, CancellationToken cancellationToken)
        {
            MajorIncidentDetectionSettings settings = _assistantSettingsRepository.Get().MajorIncidentDetection;
            MajorIncidentModel model = new();
            double sum = 0;
            double totalWeight = 0;
            string formula = string.Empty;
            int personLocaleId = _currentPersonService.GetLocaleId();


            model.IsSimilarIncidentsError = await CatchErrorAsync(
                async () =>
                {
                    model.SimilarIncidents = await _similarEntityRepository.GetMajorIncidents(similarTickets, personLocaleId, cancellationToken);
                },
                "Error while getting similar incidents for ticket {ticketId}", ticketId);
            
            if(model.SimilarIncidents.Count > 0)
            {
                var incident = model.SimilarIncidents[0];
                sum += settings.SimilarIncidentWeight * incident.Similarity!.Value;
                totalWeight += settings.SimilarIncidentWeight;
                formula += $"{settings.SimilarIncidentWeight} * Similarity({incident.Similarity}) + ";
            }

            ServiceTile? criticalServiceSection = null;
            model.IsCriticalServiceSectionError = CatchError(
                () =>
                {
                    criticalServiceSection = _incidentEntityRepository.GetCriticalServiceSection(ticketId, personLocaleId);
                },
                "Error while getting critical service for ticket {ticketId}", ticketId);

            IEnumerable<ObjectTile> criticalServiceNodes = Array.Empty<ObjectTile>();
            model.IsCriticalServiceNodesError = CatchError(
                () =>
                {
                    criticalServiceNodes = _incidentEntityRepository.GetCriticalServiceNodes(ticketId, 5);
                },
                "Error while getting critical service nodes for ticket {ticketId}", ticketId);

            var criticalServiceNode = criticalServiceNodes.FirstOrDefault();
            SimilarEntity? bestService = (criticalServiceSection?.MajorIncidentScore ?? 0) > (criticalServiceNode?.MajorIncidentScore ?? 0) ?
                criticalServiceSection : criticalServiceNode;

            model.CriticalServiceSection = criticalServiceSection;
            model.CriticalServiceNodes = [.. criticalServiceNodes];

            if (bestService != null)
            {
                sum += settings.CriticalServiceWeight * bestService.MajorIncidentScore;
                totalWeight += settings.CriticalServiceWeight;
                formula += $"{settings.CriticalServiceWeight} * MajorIncidentScore({bestService.MajorIncidentScore}) + ";
            }

            model.IsRecentIncidentsError = await CatchErrorAsync(
                async () =>
                {
                    // The ticket id is passed along with the search results for the
                    // recent-incident lookup.
                    model.RecentIncidents = await _similarEntityRepository.GetRecentIncidents(similarTickets, ticketId, personLocaleId, cancellationToken);
                },
                "Error while getting recent incidents for ticket {ticketId}", ticketId);
            if (model.RecentIncidents.Count > 0)
            {
                double incidentScore = settings.MinimumRecentIncidentScore + settings.RecentIncidentScore * model.RecentIncidents.Count;
                if(incidentScore > 100)
                {
                    incidentScore = 100;
                }
                sum += incidentScore * settings.RecentIncidentWeight;
                totalWeight += settings.RecentIncidentWeight;
                formula += $"{settings.RecentIncidentWeight} * RecentIncidentScore({settings.RecentIncidentScore} * {model.RecentIncidents.Count}) + ";
                model.RecentIncidentHours = settings.RecentIncidentHours;
            }

            model.IsRecentChangesError = CatchError(
                () =>
                {
                    model.RecentChanges = [.. _incidentEntityRepository.GetNodesWithChanges(ticketId, 5)];
                },
                "Error while getting recent changes for ticket {ticketId}", ticketId);
            if (model.RecentChanges.Count > 0)
            {
                sum += settings.RecentChangesScore * settings.RecentChangesWeight;
                totalWeight += settings.RecentChangesWeight;
                formula += $"{settings.RecentChangesWeight} * RecentChangesScore({settings.RecentChangesScore}) + ";
            }

            model.IsBadHealthServicesError = CatchError(
                () =>
                {
                    model.BadHealthServices = [.. _incidentEntityRepository.GetNodesWithBadHealth(ticketId, 5)];
                },
                "Error while getting bad health services for ticket {ticketId}", ticketId);
            // Count > 0 here behaves the same as Any() in the database variant.
            if (model.BadHealthServices.Count > 0)
            { 
                var badHealth = model.BadHealthServices.First();
                sum += (settings.BadHealthWeight * badHealth.Similarity) ?? 0;
                totalWeight += settings.BadHealthWeight;
                formula += $"{settings.BadHealthWeight} * BadHealthPercent({badHealth.Similarity}) + ";
            }

            // Same guard and persistence as the database variant: the score is 0 when the sum or
            // the total weight is 0, and it is always stored.
            double score = sum > 0 && totalWeight > 0 ? sum / totalWeight : 0;
            model.Score = score;
            _entityInfoRepository.UpdateMajorIncidentScore(ticketId, score);
            if(formula.Length > 3)
            {
                formula = formula[..(formula.Length - 3)];
            }
            model.Formula = formula;
            return model;
        }

        /// <summary>
        /// Returns true when the action threw, so callers can assign the result straight to an
        /// error flag. The message is a logging template filled from args. Unlike the async
        /// version, this one does not treat cancellation specially.
        /// </summary>
        private bool CatchError(Action action, string message, params object[] args)
        {
            try
            {
                action();
                return false;
            }
            catch (Exception ex)
            {
                _tenantLogService.GetDiagnosticsLogger().Error(ex, message, args);
            }
            return true;
        }

        /// <summary>
        /// Rethrowing OperationCanceledException, which also covers TaskCanceledException, lets a
        /// cancelled request end the whole call instead of being logged and turned into an error
        /// flag.
        /// </summary>
        private async Task<bool> CatchErrorAsync(Func<Task> action, string message, params object[] args)
        {
            try
            {
                await action();
                return false;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _tenantLogService.GetDiagnosticsLogger().Error(ex, message, args);
            }
            return true;
        }

        /// <summary>
        /// Sends a single chat completion and returns the raw response JSON, or null when the
        /// request fails. The limit exception is thrown before the try block, so it always reaches
        /// the caller.
        /// </summary>
        public async Task<string?> GetGenericResponseJsonAsync(
            string text,
            string systemMessage,
            string instructions,
            object? functions = null,
            object? functionCall = null,
            string? model = null)
        {
            AIClient aiClient = _assistantClientService.GetAIClient();
            if (_aiAssistantUsageService.IsDailyLimitExceeded() == true)
            {
                throw new TotalTokenLimitExceededException();
            }
            // The body uses the chat completions shape. The user text is wrapped between start and
            // end markers after the instructions. tools and tool_choice are sent as given,
            // including null.
            object body = new
            {
                max_tokens = 2000,
                messages = new List<object>
                {
                    new { role = "system", content = systemMessage },
                    new { role = "user", content = instructions + "\n\n--- Content start ---\n" + text + "\n--- Content end ---" },
                },
                tools = functions,
                tool_choice = functionCall,
                temperature = 0.5,
            };

            try
            {
                // The path uses the explicit model when one is given, otherwise the configured
                // deployment name.
                HttpResponseMessage response = await aiClient.GetAzureResponseAsync(
                    $"{model ?? _chatModelService.GetDeploymentName()}/chat/completions",
                    body);
                string jsonResponse = await response.Content.ReadAsStringAsync();
                // Usage is recorded from the parsed response. Any failure here, including a body
                // that does not parse, is swallowed, so the raw JSON is still returned.
                try
                {
                    GenericResponse responseJson = JsonConvert.DeserializeObject<GenericResponse>(jsonResponse)!;
                    _aiAssistantUsageService.UpdateUsage(responseJson.Usage, "Assistant.GetChatCompletion", null);
                }
                catch
                {
                }
                return jsonResponse;
            }
            catch (Exception ex)
            {
                // Only the first 50 characters of the text are logged. For example, a
                // 120-character text is logged as its first 50 characters followed by "...".
                _tenantLogService.GetDiagnosticsLogger().Error(ex, "Error while getting chat completion for text: " + (text?.Length > 50 ? text[..50] + "..." : text));
            }
            return null;
        }

        /// <summary>
        /// First reads the composite vector from the index. If it is missing, it asks the ticket AI
        /// service to rebuild the communication, fields and objects vectors, then reads again. It
        /// throws when the vector is still absent, and callers on the tab path turn that into a
        /// section error flag.
        /// </summary>
        private async Task<float[]> GetCompositeVectorAsync(int ticketId, int modelId, CancellationToken cancellationToken)
        {
            float[]? vector = await GetVectorAsync(AzureAISearchEntityType.TicketComposite, ticketId, modelId, cancellationToken);
            if (vector != null)
            {
                return vector;
            }
            await _ticketAIService.UpdateTicketsAsync([ticketId],
                    DateTime.Now.AddMinutes(1),
                    VectorType.Communication | VectorType.Fields | VectorType.Objects,
                    cancellationToken);
            vector = await GetVectorAsync(AzureAISearchEntityType.TicketComposite, ticketId, modelId, cancellationToken);
            return vector ?? throw new Exception($"Composite vector for ticket ID {ticketId} could not be retrieved.");
        }

        /// <summary>
        /// Takes the first indexed entity matching type, id and model and copies its vector into an
        /// array. It returns null when no entity matches.
        /// </summary>
        private async Task<float[]?> GetVectorAsync(AzureAISearchEntityType type, int id, int modelId, CancellationToken cancellationToken)
        {
            AzureAISearchEntity? entity = (await _azureAISearchService.GetEntitiesByTypeAndId(type, id, modelId, cancellationToken)).FirstOrDefault();
            return entity != null ? entity.Vector.ToArray() : null;
        }

        /// <summary>
        /// Stored vectors count as present when any one of the three timestamps is set. Otherwise
        /// the ticket is rebuilt and read once more, and that second result is returned even if it
        /// is still empty.
        /// </summary>
        private async Task<EntityVectors> GetVectorsFromDb(int ticketId, int modelId, CancellationToken cancellationToken)
        {
            EntityVectors vectors = _entityInfoRepository.GetTicketVectors(ticketId, modelId);
            if (vectors.CommunicationTime != null || vectors.FieldsTime != null || vectors.ObjectsTime != null)
            {
                return vectors;
            }
            await _ticketAIService.UpdateTicketsAsync([ticketId],
                    DateTime.Now.AddMinutes(1),
                    VectorType.Communication | VectorType.Fields | VectorType.Objects,
                    cancellationToken);
            vectors = _entityInfoRepository.GetTicketVectors(ticketId, modelId);
            return vectors;
        }
    }
}
