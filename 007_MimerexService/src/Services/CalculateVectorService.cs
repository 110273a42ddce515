/*
 * Computes embedding vectors for tickets, sections, objects, knowledge base articles, external
 * articles and news, and moves them to a new embedding model when one is being reindexed.
 * CalculateAsync runs only when the AI feature is on, the current hour is a configured active hour
 * and a test embedding comes back non-empty. It then fills assistant vectors and, if enabled,
 * semantic search vectors, in batches capped by a per-period count. RecalculateAsync copies
 * vectors from the active model to the reindexing one, while a background task polls for an abort
 * and cancels a token shared with the reindexing loop.
 */
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;

namespace Mimerex.Service.Services;

internal class CalculateVectorService : ServiceBase, ICalculateVectorService
{
    private readonly ITicketAIService _ticketAIService;
    private readonly IServiceAIService _serviceAIService;
    private readonly IArticleAIService _articleAIService;
    private readonly IExternalArticleService _externalArticleService;
    private readonly IObjectAIService _objectAIService;
    private readonly INewsAIService _newsAIService;
    /// <summary>
    /// Supplies the daily usage checks that decide whether the ticket and embedding steps of the
    /// semantic search pass run at all.
    /// </summary>
    private readonly IAIAssistantUsageService _aiAssistantUsageService;
    private readonly IAssistantActivationService _assistantActivationService;
    private readonly ISectionRepository _sectionRepository;
    private readonly ITicketRepository _ticketRepository;
    private readonly IKnowledgeBaseRepository _knowledgeBaseRepository;
    private readonly IObjectRepository _objectRepository;
    private readonly IPropertyService _propertyService;
    private readonly IEmbeddingModelService _embeddingModelService;
    private readonly IVectorService _vectorService;
    private readonly INewsRepository _newsRepository;

    public CalculateVectorService(ILogger<CalculateVectorService> loggerObject,
        ITicketAIService ticketAIService,
        IServiceAIService serviceAIService,
        IArticleAIService articleAIService,
        IExternalArticleService externalArticleService,
        IObjectAIService objectAIService,
        INewsAIService newsAIService,
        IAIAssistantUsageService aiAssistantUsageService,
        IAssistantActivationService assistantActivationService,
        ISectionRepository sectionRepository,
        ITicketRepository ticketRepository,
        IKnowledgeBaseRepository knowledgeBaseRepository,
        IObjectRepository objectRepository,
        IPropertyService propertyService,
        IEmbeddingModelService embeddingModelService,
        IVectorService vectorService,
        INewsRepository newsRepository) : base(loggerObject)
    {
        _ticketAIService = ticketAIService;
        _serviceAIService = serviceAIService;
        _articleAIService = articleAIService;
        _externalArticleService = externalArticleService;
        _objectAIService = objectAIService;
        _newsAIService = newsAIService;
        _aiAssistantUsageService = aiAssistantUsageService;
        _assistantActivationService = assistantActivationService;
        _sectionRepository = sectionRepository;
        _ticketRepository = ticketRepository;
        _knowledgeBaseRepository = knowledgeBaseRepository;
        _objectRepository = objectRepository;
        _propertyService = propertyService;
        _embeddingModelService = embeddingModelService;
        _vectorService = vectorService;
        _newsRepository = newsRepository;
    }

    /// <summary>
    /// The three early returns are ordered from cheapest to costliest: a setting, then the hour
    /// list, then a real embedding call. An idle hour therefore spends no embedding tokens.
    /// </summary>
    public async Task CalculateAsync(bool sdAssistantEnabled, bool kbAssistantEnabled, CancellationToken cancellationToken)
    {
        if (!_propertyService.AzureOpenAI_Enabled)
        {
            return;
        }

        var activeHours = GetActiveHours();
        if (!activeHours.Any(h => h == DateTime.Now.Hour))
        {
            return;
        }

        // A probe embedding with the current model. If it yields an empty vector list, the whole
        // pass is skipped with a warning instead of failing part way through a batch.
        var embeddingTest = _vectorService.GetEmbeddings("Test text", "Test");
        if (embeddingTest?.Count == 0)
        {
            logger.LogWarning("Embedding model does not generate vectors.");
            return;
        }

        logger.LogTrace("Starting vector calculation. {SdAssistantEnabled} {KbAssistantEnabled}", sdAssistantEnabled, kbAssistantEnabled);

        // A deadline 59 minutes from now, handed to the ticket, article and news updaters so a
        // long batch can stop before the next hour begins.
        var endTime = DateTime.Now.AddMinutes(59);
        var entitiesCount = _propertyService.Vectors_General_MaxCountPerPeriod;

        // 1. calculate assistant vectors and update DB
        if (sdAssistantEnabled || kbAssistantEnabled)
        {
            // All sections' mean vectors are refreshed only during the last hour in the configured
            // list, which is a list position and not the largest value. With "1,3,5" this is hour
            // 5; with "5,1" it is hour 1.
            var updateSectionVectors = DateTime.Now.Hour == activeHours.Last();
            await CalculateVectorsForAssistantAsync(sdAssistantEnabled, kbAssistantEnabled, updateSectionVectors, entitiesCount, endTime, cancellationToken);
        }

        // 2. calculate and store vectors for semantic search
        if (_assistantActivationService.IsComputionOfSearchingVectorEnabled())
        {
            await CalculateVectorsForSemanticSearchWithDbSupportAsync(sdAssistantEnabled, kbAssistantEnabled, entitiesCount, endTime, cancellationToken);
        }

        logger.LogTrace("Vector calculation completed.");
    }

    /// <summary>
    /// Unlike CalculateAsync, this method drives model migration. It needs exactly one Active model
    /// as the source and one Reindexing or FastReindexing model as the target. An Aborted model
    /// takes precedence: it is cleaned up and nothing else happens in that call.
    /// </summary>
    public async Task RecalculateAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        if (!_propertyService.AzureOpenAI_Enabled)
        {
            return;
        }

        var listModels = await _embeddingModelService.GetAllModelsAsync(cancellationToken);
        var prevModel = listModels.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Active);
        var newModel = listModels.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Reindexing || m.Status == (int)EmbeddingModelStatus.FastReindexing);
        var reindexingAbortedModel = listModels.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Aborted);

        if (reindexingAbortedModel is not null)
        {
            await _embeddingModelService.RemoveStoppedReindexingAsync(reindexingAbortedModel.Id, cancellationToken);
            logger.LogTrace("Reindexing process was aborted.");
            return;
        }

        if (prevModel is null || newModel is null)
        {
            return;
        }

        // Normal reindexing respects the active hours and makes one pass per call, moving at most
        // maxCount entities per kind. Fast reindexing ignores the hours and loops until every kind
        // reports no more work.
        var isFastReindexing = newModel.Status == (int)EmbeddingModelStatus.FastReindexing;

        if (!isFastReindexing)
        {
            var activeHours = GetActiveHours();
            if (!activeHours.Any(h => h == DateTime.Now.Hour))
            {
                return;
            }
        }

        var prevModelId = prevModel.Id;
        var newModelId = newModel.Id;

        // The probe uses the new model's id, so an unusable target model stops the run before any
        // vectors are migrated.
        var embeddingTest = _vectorService.GetEmbeddings("Test text", "Test", modelId: newModelId);
        if (embeddingTest?.Count == 0)
        {
            logger.LogWarning("New embedding model {ModelName} does not generate vectors.", newModel.ModelName);
            return;
        }

        logger.LogTrace("Vector recalculation started.");

        var maxCount = _propertyService.Vectors_General_MaxCountPerPeriod;
        // Each flag starts true and becomes false once its service reports nothing left. A
        // finished kind is not called again in later iterations of the fast loop.
        var hasMoreTickets = true;
        var hasMoreServices = true;
        var hasMoreMeanServices = true;
        var hasMoreObjects = true;
        var hasMoreArticles = true;
        var hasMoreNews = true;
        var hasMoreExternalArticles = true;

        // A linked source lets the abort monitor cancel this run without cancelling the caller's
        // token, which is still needed after the loop.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var linkedToken = cts.Token;

        // The monitor runs in parallel and checks every 10 seconds whether the new model has been
        // marked aborted.
        var monitoringTask = Task.Run(() => MonitorAbortedReindexing(newModelId, cts, linkedToken), linkedToken);

        bool hasMore;
        do
        {
            hasMore = false;

            if (hasMoreTickets && !linkedToken.IsCancellationRequested)
            {
                hasMoreTickets = await _ticketAIService.ReindexEmbeddingsAsync(prevModelId, newModelId, maxCount, linkedToken);
                hasMore |= hasMoreTickets;
            }

            if (hasMoreServices && !linkedToken.IsCancellationRequested)
            {
                hasMoreServices = await _serviceAIService.ReindexEmbeddingsAsync(prevModelId, newModelId, maxCount, linkedToken);
                hasMore |= hasMoreServices;
            }

            if (hasMoreObjects && !linkedToken.IsCancellationRequested)
            {
                hasMoreObjects = await _objectAIService.ReindexEmbeddingsAsync(prevModelId, newModelId, maxCount, linkedToken);
                hasMore |= hasMoreObjects;
            }

            if (hasMoreArticles && !linkedToken.IsCancellationRequested)
            {
                hasMoreArticles = await _articleAIService.ReindexChunksAsync(prevModelId, newModelId, maxCount, linkedToken);
                hasMore |= hasMoreArticles;
            }

            if (hasMoreExternalArticles && !linkedToken.IsCancellationRequested)
            {
                hasMoreExternalArticles = await _externalArticleService.ReindexChunksAsync(prevModelId, newModelId, maxCount, linkedToken);
                hasMore |= hasMoreExternalArticles;
            }

            if (hasMoreNews && !linkedToken.IsCancellationRequested)
            {
                hasMoreNews = await _newsAIService.ReindexChunksAsync(prevModelId, newModelId, maxCount, linkedToken);
                hasMore |= hasMoreNews;
            }

            // mean service vector calculation is executed only when there are no more tickets to process
            if (!hasMoreTickets && hasMoreMeanServices && !linkedToken.IsCancellationRequested)
            {
                hasMoreMeanServices = await _serviceAIService.RecalculateMeanVectorsAsync(prevModelId, newModelId, maxCount, linkedToken);
                hasMore |= hasMoreMeanServices;
            }
        } while (hasMore && isFastReindexing && !linkedToken.IsCancellationRequested);

        // A cancelled run counts as unfinished, so an abort or a shutdown never marks reindexing
        // as finished.
        hasMore |= linkedToken.IsCancellationRequested;

        // Cancelling stops the monitor's delay, and awaiting it ensures the monitor has exited
        // before the method returns.
        await cts.CancelAsync();
        await monitoringTask;

        if (!hasMore)
        {
            // This call uses the caller's token, not linkedToken, because linkedToken was
            // cancelled just above and would stop the finishing step.
            await _embeddingModelService.FinishReindexingAsync(cancellationToken);
            logger.LogTrace("Vector recalculation completed.");
        }
        else
        {
            logger.LogTrace("Partial vector recalculation completed.");
        }
    }

    /// <summary>
    /// Loops until the linked token is cancelled, either by RecalculateAsync at its end or by this
    /// method when the polled aborted model id equals newModelId. The OperationCanceledException
    /// thrown by the delay on cancellation is the normal way out.
    /// </summary>
    private async Task MonitorAbortedReindexing(int newModelId, CancellationTokenSource tokenSource, CancellationToken linkedToken)
    {
        while (!linkedToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(10), linkedToken);
                var abortedId = _embeddingModelService.GetAbortedModelId();
                if (newModelId == abortedId)
                {
                    logger.LogTrace("Reindexing was aborted.");
                    await tokenSource.CancelAsync();
                    break;
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Processes one section per call. It takes up to entitiesCount of that section's tickets,
    /// computes communication, field and object vectors before endTime, records the last saved
    /// ticket id as that section's progress, and then recomputes the section's mean vector.
    /// </summary>
    private async Task CalculateVectorsForAssistantAsync(bool sdAssistantEnabled, bool kbAssistantEnabled, bool updateSectionVectors, int entitiesCount, DateTime endTime, CancellationToken cancellationToken)
    {
        logger.LogTrace("Start calculating vectors for AI Assistant. {SdAssistantEnabled} {KbAssistantEnabled} {UpdateSectionVectors} {EntitiesCount} {EndTime}", sdAssistantEnabled, kbAssistantEnabled, updateSectionVectors, entitiesCount, endTime);

        var sectionId = await _sectionRepository.GetNextServiceToCalculateVectors(sdAssistantEnabled, kbAssistantEnabled);
        if (sectionId > 0)
        {
            var ticketIds = await _ticketRepository.GetTicketsToCalculateAssistantVectors(sectionId, entitiesCount, cancellationToken);
            var lastSavedTicketId = await _ticketAIService.UpdateTicketsAsync(ticketIds, endTime, VectorType.Communication | VectorType.Fields | VectorType.Objects, cancellationToken);
            // A result of 0 or less means no ticket was saved, so the progress marker and the mean
            // vector are left unchanged.
            if (lastSavedTicketId > 0)
            {
                await _sectionRepository.UpdateLastVectorTicketIdAsync(sectionId, lastSavedTicketId, cancellationToken);
                await _serviceAIService.CalculateMeanVectorsAsync(sectionId, 0, cancellationToken);                
            }
        }

        if (updateSectionVectors)
        {
            var sectionIds = await _sectionRepository.GetSectionIdsForMeanVectors(sdAssistantEnabled, kbAssistantEnabled);
            foreach (var id in sectionIds)
            {
                // The section handled above already has a fresh mean vector, so it is skipped here
                // to avoid computing it twice.
                if (id != sectionId)
                {
                    await _serviceAIService.CalculateMeanVectorsAsync(id, 0, cancellationToken);
                }
            }
        }
    }

    /// <summary>
    /// Runs tickets, then sections, then objects, then articles if enabled, then news. Ticket
    /// vectors also need the overall daily limit to be under its cap. The ticket result is ignored,
    /// so a ticket failure does not block the rest, while from sections onward the first failure
    /// ends the chain.
    /// </summary>
    private async Task CalculateVectorsForSemanticSearchWithDbSupportAsync(bool sdAssistantEnabled, bool kbAssistantEnabled, int entitiesCount, DateTime endTime, CancellationToken cancellationToken)
    {
        logger.LogTrace("Start calculating vectors for semantic search. {SdAssistantEnabled} {KbAssistantEnabled} {EntitiesCount} {EndTime}", sdAssistantEnabled, kbAssistantEnabled, entitiesCount, endTime);

        // ticket vector calculation
        if (!_aiAssistantUsageService.IsDailyLimitExceeded() && !_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            logger.LogTrace("Updating ticket vectors.");
            await UpdateTicketVectorsAsync(entitiesCount, endTime, cancellationToken);
            logger.LogTrace("Ticket vectors updated.");
        }

        // check if embedding tokens limit is exceeded
        if (!_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            logger.LogTrace("Updating section vectors.");
            var isActive = await UpdateServiceVectorsAsync(sdAssistantEnabled, kbAssistantEnabled, entitiesCount, cancellationToken);
            if (!isActive)
            {
                return;
            }
            logger.LogTrace("Section vectors updated.");

            logger.LogTrace("Updating object vectors.");
            var isActive2 = await UpdateObjectVectorsAsync(entitiesCount, cancellationToken);
            if (!isActive2)
            {
                return;
            }
            logger.LogTrace("Object vectors updated.");

            if (_assistantActivationService.IsArticleVectorEnabled())
            {
                logger.LogTrace("Updating knowledge base vectors.");
                var isActive3 = await UpdateArticleVectorsAsync(entitiesCount, endTime, cancellationToken);
                if (!isActive3)
                {
                    return;
                }
                logger.LogTrace("Knowledge base vectors updated.");
            }

            logger.LogTrace("Updating news vectors.");
            var isActive4 = await UpdateNewsVectorsAsync(entitiesCount, endTime, cancellationToken);
            if (!isActive4)
            {
                return;
            }
            logger.LogTrace("News vectors updated.");
        }
        else
        {
            logger.LogWarning("Daily embedding limit exceeded. Skipping knowledge base and object vector updates.");
        }
    }

    /// <summary>
    /// Like the other Update methods, this returns true when it succeeds or finds nothing to do,
    /// and false after logging any exception. Quota exhaustion is logged as a warning and other
    /// failures as errors. This method reacts to the total-token limit, while the others react to
    /// the embedding-token limit.
    /// </summary>
    private async Task<bool> UpdateTicketVectorsAsync(int entitiesCount, DateTime endTime, CancellationToken cancellationToken)
    {
        try
        {
            // The age cutoff is derived from a setting: with Vectors_Tickets_MaxMonths = 6, only
            // tickets newer than now minus 6 months are considered.
            var ticketIds = await _ticketRepository.GetTicketsToCalculateDescriptionVectorsAsync(entitiesCount, _propertyService.Vectors_Tickets_MaxCount, DateTime.Now.AddMonths(-_propertyService.Vectors_Tickets_MaxMonths), cancellationToken);
            if (ticketIds is not null && ticketIds.Any())
            {
                logger.LogTrace("Found {Count} tickets to update.", ticketIds.Count());
                await _ticketAIService.CalculateDescriptionVectorAsync(ticketIds, endTime, cancellationToken);
            }
            return true;
        }
        catch (TotalTokenLimitExceededException langchainException)
        {
            logger.LogWarning(langchainException, "Quota for total tokens exceeded while updating ticket vectors.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error while updating ticket vectors.");
        }
        return false;
    }

    private async Task<bool> UpdateServiceVectorsAsync(bool sdAssistantEnabled, bool kbAssistantEnabled, int entitiesCount, CancellationToken cancellationToken)
    {
        try
        {
            var sectionIds = await _sectionRepository.GetSectionIdsToCalculateVectors(entitiesCount, cancellationToken);
            // A null or empty result counts as success with nothing to update.
            if (sectionIds is not null && sectionIds.Any())
            {
                logger.LogTrace("Found {Count} sections to update.", sectionIds.Count());
                await _serviceAIService.UpdateDescriptionVectorsAsync(sectionIds, cancellationToken);
            }
            return true;
        }
        catch (EmbeddingTokensLimitExceededException langchainException)
        {
            logger.LogWarning(langchainException, "Quota for embedding tokens exceeded while updating service vectors.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error while updating service vectors.");
        }
        return false;
    }

    private async Task<bool> UpdateArticleVectorsAsync(int entitiesCount, DateTime endTime, CancellationToken cancellationToken)
    {
        try
        {
            var articleIds = await _knowledgeBaseRepository.GetArticlesToCalculateVectorsAsync(entitiesCount, cancellationToken);
            if (articleIds is not null && articleIds.Any())
            {
                logger.LogTrace("Found {Count} articles to update.", articleIds.Count());
                await _articleAIService.UpdateArticlesAsync(articleIds, endTime, cancellationToken);
            }
            return true;
        }
        catch (EmbeddingTokensLimitExceededException langchainException)
        {
            logger.LogWarning(langchainException, "Quota for embedding tokens exceeded while updating knowledge base vectors.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error while updating knowledge base vectors.");
        }
        return false;
    }

    private async Task<bool> UpdateObjectVectorsAsync(int entitiesCount, CancellationToken cancellationToken)
    {
        try
        {
            var objectIds = await _objectRepository.GetObjectIdsForVectorComputationAsync(entitiesCount, cancellationToken);
            if (objectIds is not null && objectIds.Any())
            {
                logger.LogTrace("Found {Count} objects to update.", objectIds.Count());
                await _objectAIService.UpdateObjectsVectorsAsync(objectIds, cancellationToken);
            }
            return true;
        }
        catch (EmbeddingTokensLimitExceededException langchainException)
        {
            logger.LogWarning(langchainException, "Quota for embedding tokens exceeded while updating object vectors.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error while updating object vectors.");
        }
        return false;
    }

    private async Task<bool> UpdateNewsVectorsAsync(int entitiesCount, DateTime endTime, CancellationToken cancellationToken)
    {
        try
        {
            var newsIds = await _newsRepository.GetNewsIdsToCalculateVectorsAsync(entitiesCount, cancellationToken);
            if (newsIds is not null && newsIds.Any())
            {
                logger.LogTrace("Found {Count} news to update.", newsIds.Count());
                await _newsAIService.UpdateNewsAsync(newsIds, endTime, cancellationToken);
            }
            return true;
        }
        catch (EmbeddingTokensLimitExceededException langchainException)
        {
            logger.LogWarning(langchainException, "Quota for embedding tokens exceeded while updating news vectors.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error while updating news vectors.");
        }
        return false;
    }

    /// <summary>
    /// Reads the setting on every call, so a change takes effect on the next run. For example, "1,
    /// 13,22" becomes [1, 13, 22]. An empty setting, or any part that is not an integer, such as
    /// "a,2", yields an empty list, which makes every active-hour check fail.
    /// </summary>
    private IEnumerable<int> GetActiveHours()
    {
        try
        {
            var hours = _propertyService.Vectors_General_AtHours;
            if (string.IsNullOrEmpty(hours))
            {
                return Array.Empty<int>();
            }
            return hours.Split(',').Select(h => Convert.ToInt32(h.Trim())).ToList();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Invalid setting value in Vectors_General_AtHours.");
            return Array.Empty<int>();
        }
    }
}
