/*
 * Keeps a ticket's AI-derived data in step with the ticket: summary, keywords, solution proposal,
 * an AI description, and embedding vectors for its communication, custom fields, linked objects
 * and description, plus a weighted composite uploaded to Azure AI Search. Change hooks for acts,
 * ticket properties and object properties run synchronously and build a TicketAssistantDataModel.
 * When vectors are enabled for the ticket's section, they enqueue a background job after commit,
 * and that job runs the calculation with the captured model. Batch entry points walk many tickets
 * under a wall-clock deadline, and a reindex method re-embeds stored vectors for a new embedding
 * model. Similarity search embeds a query and uses Azure AI Search when it is available, otherwise
 * a repository query. Per-service column lists and assistant settings are cached on the instance
 * after first use.
 */
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using HtmlAgilityPack;
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.AI.Utils;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Service;
using Mimerex.API.Setting.Hangfire;
using Microsoft.Data.SqlClient;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AI.Service.Interfaces;

namespace Mimerex.API.AI.Service;

internal class TicketAIService : ServiceBase, ITicketAIService
{
    #region Fields and Constructors
    private readonly IBackgroundJobService backgroundJobService;
    private readonly ISectionRepository sectionRepository;
    private readonly ITicketTypeRepository ticketTypeRepository;
    private readonly ITicketTypeColumnRepository ticketTypeColumnRepository;
    private readonly IColumnRepository columnRepository;
    private readonly ICustomItemRepository customItemRepository;
    private readonly ITicketRepository ticketRepository;
    private readonly IActRepository actRepository;
    private readonly IVectorService vectorService;
    private readonly IEntityInfoRepository entityInfoRepository;
    private readonly ISimilarEntityRepository similarEntityRepository;
    private readonly ITicketSummaryAIService ticketSummaryAIService;
    private readonly IKeywordsAIService keywordsAIService;
    private readonly ITicketSolutionProposalAIService ticketSolutionProposalAIService;
    private readonly IObjectRepository objectRepository;
    private readonly IObjectClassRepository objectClassRepository;
    private readonly IObjectPropertyKindRepository objectPropertyKindRepository;
    private readonly ITicketNodeRepository ticketNodeRepository;
    private readonly IAssistantActivationService assistantActivationService;
    private readonly ITicketDescriptionAIService ticketDescriptionAIService;
    private readonly IAIAssistantUsageService aiAssistantUsageService;
    private readonly IAssistantSettingsRepository settingsRepository;
    private readonly ISectionService sectionService;
    private readonly ISpecialPersonTypeService specialPersonTypeService;
    private readonly IAzureAISearchService azureAISearchService;

    /// <summary>
    /// Loaded from settingsRepository on first access and then kept for the life of this instance,
    /// so settings changed afterwards are not seen by it.
    /// </summary>
    private AssistantSettings? _settings;
    private AssistantSettings Settings => _settings ??= settingsRepository.Get();
    /// <summary>
    /// Per-service name, process name and custom columns filled by GetServiceData; entries are
    /// never removed, so the cache lives as long as this instance.
    /// </summary>
    private readonly Dictionary<int, ServiceData> serviceDataById;

    public TicketAIService(
        IBackgroundJobService backgroundJobService,
        ISectionRepository sectionRepository,
        ITicketTypeRepository ticketTypeRepository,
        ITicketTypeColumnRepository ticketTypeColumnRepository,
        IColumnRepository columnRepository,
        ICustomItemRepository customItemRepository,
        ITicketRepository ticketRepository,
        IActRepository actRepository,
        IVectorService vectorService,
        IEntityInfoRepository entityInfoRepository,
        ISimilarEntityRepository similarEntityRepository,
        ITicketSummaryAIService ticketSummaryAIService,
        IKeywordsAIService keywordsAIService,
        ITicketSolutionProposalAIService ticketSolutionProposalAIService,
        IObjectRepository objectRepository,
        IObjectClassRepository objectClassRepository,
        IObjectPropertyKindRepository objectPropertyKindRepository,
        ITicketNodeRepository ticketNodeRepository,
        IAssistantActivationService assistantActivationService,
        ITicketDescriptionAIService ticketDescriptionAIService,
        IAIAssistantUsageService aiAssistantUsageService,
        IAssistantSettingsRepository settingsRepository,
        ISectionService sectionService,
        ISpecialPersonTypeService specialPersonTypeService,
        IAzureAISearchService azureAISearchService
    )
    {
        this.backgroundJobService = backgroundJobService;
        this.sectionRepository = sectionRepository;
        this.ticketTypeRepository = ticketTypeRepository;
        this.ticketTypeColumnRepository = ticketTypeColumnRepository;
        this.columnRepository = columnRepository;
        this.customItemRepository = customItemRepository;
        this.ticketRepository = ticketRepository;
        this.actRepository = actRepository;
        this.vectorService = vectorService;
        this.entityInfoRepository = entityInfoRepository;
        this.similarEntityRepository = similarEntityRepository;
        this.ticketSummaryAIService = ticketSummaryAIService;
        this.keywordsAIService = keywordsAIService;
        this.ticketSolutionProposalAIService = ticketSolutionProposalAIService;
        this.objectRepository = objectRepository;
        this.objectClassRepository = objectClassRepository;
        this.objectPropertyKindRepository = objectPropertyKindRepository;
        this.ticketNodeRepository = ticketNodeRepository;
        this.assistantActivationService = assistantActivationService;
        this.ticketDescriptionAIService = ticketDescriptionAIService;
        this.aiAssistantUsageService = aiAssistantUsageService;
        this.settingsRepository = settingsRepository;
        this.sectionService = sectionService;
        this.specialPersonTypeService = specialPersonTypeService;
        this.azureAISearchService = azureAISearchService;
        serviceDataById = new();
    }

    #endregion

    #region "Act Processing"

    /// <summary>
    /// Hook for a newly created act. The data model, including the ticket and its communication
    /// acts, is built here and handed to the job, so the job works from the state read at this
    /// point. Nothing is enqueued unless the ticket's section has assistant or searching vectors
    /// enabled.
    /// </summary>
    public void OnActCreated(int actId)
    {
        Log.Trace("{ActId}", actId);

        (bool shouldEnqueue, TicketActAssistantDataModel dataModel) = ShouldEnqueueActEvent(actId);
        if (shouldEnqueue)
        {
            // The lambda captures dataModel, so the job receives the model built above rather than
            // only the act id.
            backgroundJobService.EnqueueAfterCommit<ITicketAIService>(s => s.OnActCreatedJobAsync(dataModel, CancellationToken.None));
        }
    }

    /// <summary>
    /// All three act jobs share CalculateAIDataOnActEventAsync, so created, changed and removed
    /// acts are recalculated the same way.
    /// </summary>
    [JobExpiration(1)]
    public async Task OnActCreatedJobAsync(TicketActAssistantDataModel dataModel, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ActId}", dataModel.ActId);

        await CalculateAIDataOnActEventAsync(dataModel, cancellationToken);
    }

    /// <summary>
    /// Same flow as OnActCreated, but it enqueues the changed-act job.
    /// </summary>
    public void OnActChanged(int actId)
    {
        Log.Trace("{ActId}", actId);

        (bool shouldEnqueue, TicketActAssistantDataModel dataModel) = ShouldEnqueueActEvent(actId);
        if (shouldEnqueue)
        {
            backgroundJobService.EnqueueAfterCommit<ITicketAIService>(s => s.OnActChangedJobAsync(dataModel, CancellationToken.None));
        }
    }

    [JobExpiration(1)]
    public async Task OnActChangedJobAsync(TicketActAssistantDataModel dataModel, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ActId}", dataModel.ActId);

        await CalculateAIDataOnActEventAsync(dataModel, cancellationToken);
    }

    /// <summary>
    /// Same flow as OnActCreated, but it enqueues the removed-act job.
    /// </summary>
    public void OnActRemoved(int actId)
    {
        Log.Trace("{ActId}", actId);

        (bool shouldEnqueue, TicketActAssistantDataModel dataModel) = ShouldEnqueueActEvent(actId);
        if (shouldEnqueue)
        {
            backgroundJobService.EnqueueAfterCommit<ITicketAIService>(s => s.OnActRemovedJobAsync(dataModel, CancellationToken.None));
        }
    }

    [JobExpiration(1)]
    public async Task OnActRemovedJobAsync(TicketActAssistantDataModel dataModel, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ActId}", dataModel.ActId);

        await CalculateAIDataOnActEventAsync(dataModel, cancellationToken);
    }

    /// <summary>
    /// Builds the act-specific model from the ticket that owns the act, copying the shared fields
    /// from GetTicketAssistantDataModel and adding ActId. The bool is true only when the ticket
    /// exists and either vector feature is on.
    /// </summary>
    private (bool, TicketActAssistantDataModel) ShouldEnqueueActEvent(int actId)
    {
        var ticket = ticketRepository.GetByActId(actId);

        TicketAssistantDataModel taModel = GetTicketAssistantDataModel(ticket);

        var dataModel = new TicketActAssistantDataModel()
        {
            Ticket = ticket,
            ActId = actId,
            Section = taModel.Section,
            Activation = taModel.Activation,
            ResponseLanguage = taModel.ResponseLanguage,
            Acts = taModel.Acts
        };

        return (IsTicketVectorsEnabled(dataModel), dataModel);
    }

    /// <summary>
    /// Either flag suffices: assistant vectors cover communication, fields, objects and the
    /// composite, while searching vectors cover the description vector.
    /// </summary>
    private bool IsTicketVectorsEnabled(TicketAssistantDataModel dataModel)
    {
        return dataModel.Ticket != null && (dataModel.Activation.IsAssistantVectorEnabled || dataModel.Activation.IsSearchingVectorEnabled);
    }

    private async Task CalculateAIDataOnActEventAsync(TicketActAssistantDataModel dataModel, CancellationToken cancellationToken = default)
    {
        int actId = dataModel.ActId;

        try
        {
            // Forces a new summary, then builds the communication and description vectors. Fields
            // and objects vectors are not touched by act events, and keywords follow only if the
            // recomputed summary came back flagged as JSON.
            await CalculateTicketAIDataAsync(dataModel, VectorType.Communication | VectorType.Description, true, false, false, 0, cancellationToken);

            // Only the ticket's starting act feeds the solution proposal, so edits to later acts
            // never refresh it. This path passes true, while the ticket paths pass false.
            if (dataModel.Ticket.liHdTicketStartingActId == dataModel.ActId)
            {
                var act = actRepository.GetById(dataModel.ActId);

                ticketSolutionProposalAIService.UpdateSolutionProposal(dataModel, act.ActHtml, true);
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so the background job completes even when
            // the calculation fails.
            Log.Error(ex, "Error processing act change for act {actId}", actId);
        }
    }

    #endregion

    #region "Ticket Processing"

    /// <summary>
    /// Batch rebuild of description vectors only. Tickets whose section has searching vectors
    /// disabled are skipped, and the loop stops at the first ticket reached after endTime, leaving
    /// the remaining ids unprocessed.
    /// </summary>
    public async Task CalculateDescriptionVectorAsync(IEnumerable<int> ticketIds, DateTime endTime, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TicketIdsCount}, {EndTime}", ticketIds?.Count() ?? 0, endTime);

        var dataModels = assistantActivationService.GetTicketsAssistantDataModels(ticketIds);
        foreach (var dataModel in dataModels)
        {
            // DateTime.Now is local time, so endTime is compared as a local timestamp.
            if (DateTime.Now > endTime)
            {
                break;
            }

            if (dataModel.Activation.IsSearchingVectorEnabled)
            {
                await UpdateDescriptionVectorAsync(dataModel, GetTicketFieldValues(dataModel.Ticket.liHdTicketHdSectionId, dataModel.Ticket.iHdTicketId), 0, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Ticket-level counterpart of ShouldEnqueueActEvent; it loads the ticket by its own id instead
    /// of through an act.
    /// </summary>
    private (bool, TicketAssistantDataModel) ShouldDoOnTicketEvent(int ticketId)
    {
        var ticket = ticketRepository.GetById(ticketId);

        var dataModel = GetTicketAssistantDataModel(ticket);

        return (IsTicketVectorsEnabled(dataModel), dataModel);
    }

    /// <summary>
    /// Reads activation and section by the ticket's section id. The response language is the
    /// English name of the section's language, and Acts holds the ticket's communication acts
    /// fetched with the system person's id. The result is a snapshot that the enqueued jobs receive
    /// as is.
    /// </summary>
    private TicketAssistantDataModel GetTicketAssistantDataModel(tHdTicket ticket)
    {
        var activation = assistantActivationService.GetTicketAssistantActivationModel(ticket.liHdTicketHdSectionId);
        var section = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
        return new TicketAssistantDataModel()
        {
            Ticket = ticket,
            Section = section,
            Activation = activation,
            ResponseLanguage = sectionService.GetLanguage(section).EnglishName,
            Acts = actRepository.GetTicketCommunicationActs(ticket.iHdTicketId, specialPersonTypeService.GetSystem().iPersonId).ToList()
        };
    }

    /// <summary>
    /// Hook for ticket property changes. properties is turned into a list before enqueueing, so the
    /// job gets a concrete collection rather than a deferred enumeration.
    /// </summary>
    public void UpdateTicketOnChange(int ticketId, params IEnumerable<string> properties)
    {
        Log.Trace("{TicketId}, {PropertiesCount}", ticketId, properties?.Count() ?? 0);

        (bool shouldEnqueue, TicketAssistantDataModel dataModel) = ShouldDoOnTicketEvent(ticketId);
        if (shouldEnqueue)
        {
            List<string> propertyList = properties.ToList();

            backgroundJobService.EnqueueAfterCommit<ITicketAIService>(s => s.UpdateTicketOnChangeJobAsync(dataModel, propertyList, CancellationToken.None));
        }
    }

    [JobExpiration(1)]
    public async Task UpdateTicketOnChangeJobAsync(TicketAssistantDataModel dataModel, List<string> properties, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TicketId}, {PropertiesCount}", dataModel.Ticket.iHdTicketId, properties?.Count ?? 0);

        // Each flag is an exact match on a property key. When none of the five keys is present,
        // the job returns without doing any work.
        bool nameChanged = properties.Contains("tHdTicket.sHdTicket");
        bool customFieldChanged = properties.Contains("tHdTicketCust.");
        bool sectionChanged = properties.Contains("tHdTicket.liHdTicketHdSectionId");
        bool objectsChanged = properties.Contains("tHdTicket.Objects");
        bool ticketStateChanged = properties.Contains("tHdTicket.TicketStateId");

        if (!(nameChanged || customFieldChanged || sectionChanged || objectsChanged || ticketStateChanged))
        {
            return;
        }

        // Assistant branch: a name or section change recomputes the summary and the solution
        // proposal from the initial act message, and rebuilds the communication vector only when
        // the summary came back as JSON. Custom field or section changes rebuild the fields
        // vector, and object changes rebuild the objects vector. No composite is uploaded on this
        // path.
        if (dataModel.Activation.IsAssistantVectorEnabled)
        {
            if (nameChanged || sectionChanged)
            {
                (string summary, bool json) = CalculateAndSaveSummary(dataModel);
                ticketSolutionProposalAIService.UpdateSolutionProposal(dataModel, actRepository.GetInitialActMessage(dataModel.Ticket.iHdTicketId), false);

                if (json)
                {
                    await CalculateAndSaveCommunicationVectorAsync(dataModel.Ticket, summary, 0, cancellationToken);
                }
            }

            if (customFieldChanged || sectionChanged)
            {
                // Passing null makes CalculateAndSaveFieldsVectorAsync read the field values
                // itself.
                await CalculateAndSaveFieldsVectorAsync(dataModel.Ticket, null, 0, cancellationToken);
            }

            if (objectsChanged)
            {
                await CalculateAndSaveObjectsVectorAsync(dataModel.Ticket, 0, cancellationToken);
            }
        }

        // An objects change alone does not touch the description vector, because its prompt holds
        // only the title, service, message or AI description, and fields.
        if (dataModel.Activation.IsSearchingVectorEnabled && (nameChanged || sectionChanged || ticketStateChanged || customFieldChanged))
        {
            if (ticketStateChanged)
            {
                // Clearing AIDescription on the in-memory model makes UpdateDescriptionVectorAsync
                // regenerate it for a resolved ticket instead of reusing the stored text. The new
                // text is saved there when it differs.
                dataModel.Ticket.AIDescription = null;
            }

            string ticketFields = GetTicketFieldValues(dataModel.Ticket.liHdTicketHdSectionId, dataModel.Ticket.iHdTicketId);
            await UpdateDescriptionVectorAsync(dataModel, ticketFields, 0, cancellationToken);
        }
    }

    /// <summary>
    /// Batch recalculation of the selected vector types. Summary, keywords and solution proposal
    /// are computed only when missing, because all three force flags are left false. Returns the
    /// highest ticket id processed.
    /// </summary>
    public async Task<int> UpdateTicketsAsync(IEnumerable<int> ticketIds, DateTime endTime, VectorType vectorType, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TicketIdsCount}, {EndTime}, {VectorType}", ticketIds?.Count() ?? 0, endTime, vectorType);

        var dataModels = this.assistantActivationService.GetTicketsAssistantDataModels(ticketIds);
        return await UpdateTicketsVectorsAsync(dataModels, endTime, vectorType, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Walks the models in order until endTime passes. Tickets with neither vector feature enabled
    /// are skipped and do not affect the result. The result is the largest processed ticket id, not
    /// the last one, and 0 when nothing was processed; for example, enabled ids 12, 7 and 30 give
    /// 30.
    /// </summary>
    private async Task<int> UpdateTicketsVectorsAsync(IEnumerable<TicketAssistantDataModel> dataModels, DateTime endTime, VectorType vectorType, bool calculateSummary = false, bool calculateKeywords = false, bool calculateSolutionProposal = false, CancellationToken cancellationToken = default)
    {
        int lastEntityId = 0;

        foreach (var dataModel in dataModels)
        {
            if (DateTime.Now > endTime)
            {
                break;
            }

            if (dataModel.Activation.IsSearchingVectorEnabled || dataModel.Activation.IsAssistantVectorEnabled)
            {
                await CalculateTicketAIDataAsync(dataModel, vectorType, calculateSummary, calculateKeywords, calculateSolutionProposal, 0, cancellationToken);
                if (lastEntityId < dataModel.Ticket.iHdTicketId)
                {
                    lastEntityId = dataModel.Ticket.iHdTicketId;
                }

                // Adds 100 ms per processed ticket. A cancelled token makes this delay throw
                // instead of returning, which ends the batch.
                await Task.Delay(100, cancellationToken);
            }
        }

        return lastEntityId;
    }

    public void UpdateTicketsOnObjectChange(int objectId, int propertKindId)
    {
        Log.Trace("{ObjectId}, {PropertyKindId}", objectId, propertKindId);

        // Nothing happens unless IsObjectNameChange finds the property's column in the object
        // class's name template.
        if (!IsObjectNameChange(objectId, propertKindId))
        {
            return;
        }

        int[] ids = ticketNodeRepository.GetLinkedTickets(objectId).ToArray();
        var dataModels = assistantActivationService.GetTicketsAssistantDataModels(ids);

        // The job is enqueued when at least one linked ticket has a vector feature on. The whole
        // list goes with it, and UpdateTicketsVectorsAsync later skips the inactive tickets.
        if (!dataModels.Any(sa => sa.Activation.IsAssistantVectorEnabled || sa.Activation.IsSearchingVectorEnabled))
        {
            return;
        }

        backgroundJobService.EnqueueAfterCommit<ITicketAIService>(s => s.UpdateTicketsOnObjectChangeJobAsync(objectId, propertKindId, dataModels.ToList(), CancellationToken.None));
    }

    [JobExpiration(1)]
    public async Task UpdateTicketsOnObjectChangeJobAsync(int objectId, int propertKindId, List<TicketAssistantDataModel> dataModels, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ObjectId}, {PropertyKindId}", objectId, propertKindId);

        // Rebuilds only objects vectors and the composite, with a one-hour deadline counted from
        // when the job starts. Tickets with only searching vectors enabled get no work, because
        // the Description flag is not set.
        await UpdateTicketsVectorsAsync(dataModels, DateTime.Now.AddHours(1), VectorType.Objects, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Re-embeds up to maxCount tickets whose stored vectors belong to prevModelId, writing them
    /// under newModelId. One extra row is fetched so the return value shows whether rows remain.
    /// With maxCount 50 and 51 rows fetched, it stops at count 50 and returns true; with 30 rows
    /// fetched, it processes all 30 and returns false. Cancellation also ends the loop early,
    /// leaving rows unprocessed.
    /// </summary>
    public async Task<bool> ReindexEmbeddingsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default)
    {
        // The daily limit is checked once before the batch, not for each ticket.
        if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            throw new EmbeddingTokensLimitExceededException();
        }

        IEnumerable<TicketEmbedding> embeddings = await ticketRepository.GetEmbeddingsToReindexAsync(prevModelId, newModelId, maxCount + 1, cancellationToken);
        // Models are keyed by ticket id so each embedding row can find its ticket.
        IDictionary<int, TicketAssistantDataModel> dataModels = assistantActivationService.GetTicketsAssistantDataModels(embeddings.Select(e => e.Id)).ToDictionary(m => m.Ticket.iHdTicketId);

        int countToReindex = embeddings.Count();
        int count = 0;
        foreach (var embedding in embeddings)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            count++;

            // Tickets with no data model are skipped, but they still count toward maxCount.
            dataModels.TryGetValue(embedding.Id, out TicketAssistantDataModel dataModel);
            if (dataModel != null)
            {
                var timeColumns = new List<string>();
                var vectorColumns = new Dictionary<string, float[]>();

                // PresentFlag records which vector types the ticket already had, and only those
                // are recomputed for the new model. Each absent type instead gets a null vector
                // entry and its time column for the UpdateVectors call below.
                VectorType presentFlag = (VectorType)embedding.PresentFlag;

                if (presentFlag.HasFlag(VectorType.Description))
                {
                    string ticketFields = GetTicketFieldValues(dataModel.Ticket.liHdTicketHdSectionId, dataModel.Ticket.iHdTicketId);
                    await UpdateDescriptionVectorAsync(dataModel, ticketFields, newModelId, cancellationToken);
                }
                else
                {
                    timeColumns.Add("DescriptionTime");
                    vectorColumns.Add("DescriptionVector", null);
                }

                Dictionary<int, float[]> communicationVectors = [];
                Dictionary<int, float[]> objectsVectors = [];
                Dictionary<int, float[]> fieldsVectors = [];

                // The stored summary is reused; reindexing never recomputes the summary, keywords
                // or solution proposal.
                string summary = entityInfoRepository.GetSummary(dataModel.Ticket.iHdTicketId);

                if (presentFlag.HasFlag(VectorType.Communication))
                {
                    communicationVectors = await CalculateAndSaveCommunicationVectorAsync(dataModel.Ticket, summary, newModelId, cancellationToken);
                }
                else
                {
                    timeColumns.Add("CommunicationTime");
                    vectorColumns.Add("CommunicationVector", null);
                }

                if (presentFlag.HasFlag(VectorType.Fields))
                {
                    fieldsVectors = await CalculateAndSaveFieldsVectorAsync(dataModel.Ticket, null, newModelId, cancellationToken);
                }
                else
                {
                    timeColumns.Add("FieldsTime");
                    vectorColumns.Add("FieldsVector", null);
                }

                if (presentFlag.HasFlag(VectorType.Objects))
                {
                    objectsVectors = await CalculateAndSaveObjectsVectorAsync(dataModel.Ticket, newModelId, cancellationToken);
                }
                else
                {
                    timeColumns.Add("ObjectsTime");
                    vectorColumns.Add("ObjectsVector", null);
                }

                // timeColumns is non-empty exactly when at least one type was absent from
                // PresentFlag.
                if (timeColumns.Count > 0)
                {
                    entityInfoRepository.UpdateVectors(newModelId, nameof(TicketEmbedding), embedding.Id, vectorColumns, timeColumns, writeVectors: true);
                }

                // The composite is rebuilt from the vectors just computed, and absent types
                // contribute empty dictionaries.
                await UpdateCompositeVectorAsync(dataModel, dataModel.Ticket.iHdTicketId, communicationVectors, objectsVectors, fieldsVectors, cancellationToken);
            }

            // The count limit is checked after every row, so a skipped row cannot push the batch
            // past maxCount and hide the rows that remain.
            if (count >= maxCount)
            {
                break;
            }
        }

        return count < countToReindex;
    }

    /// <summary>
    /// False when the object, its class name template or the property kind is missing.
    /// </summary>
    private bool IsObjectNameChange(int objectId, int propertyKindId)
    {
        var node = objectRepository.GetById(objectId);
        if (node == null)
        {
            return false;
        }

        GetObjectTypeModel data = objectClassRepository.GetTypeData(node.lintClassId);
        if (data?.ObjectNameTemplate == null)
        {
            return false;
        }

        var kind = objectPropertyKindRepository.GetByKindId(propertyKindId);
        if (kind == null)
        {
            return false;
        }

        // The match is a plain substring test of the template against the token built from the
        // kind's column name, so any occurrence anywhere in the template counts.
        string fullColumnName = ObjectTemplateNameVariable.FullString(kind.ColumnName, "");
        return data.ObjectNameTemplate.Contains(fullColumnName);
    }

    /// <summary>
    /// Core per-ticket calculation. Under assistant vectors, a stored summary is loaded unless
    /// calculateSummary forces a new one. A summary is computed when forced, or when CreateSummary
    /// is on and none is stored. Keywords follow a forced flag or a freshly computed JSON summary,
    /// and the solution proposal is loaded or recomputed in the same way. Next, the requested
    /// vector types are built and combined into the composite. Under searching vectors, the
    /// description vector is built when the Description flag is set.
    /// </summary>
    private async Task CalculateTicketAIDataAsync(TicketAssistantDataModel dataModel, VectorType type, bool calculateSummary, bool calculateKeywords, bool calculateSolutionProposal, int embeddingModelId, CancellationToken cancellationToken = default)
    {
        int ticketId = dataModel.Ticket.iHdTicketId;
        // Field text is read at most once and shared by the fields vector and the description
        // vector.
        string? ticketFields = null;

        if (dataModel.Activation.IsAssistantVectorEnabled)
        {
            // summaryChanged stays true when no summary was recomputed, so the communication
            // vector is still built from the stored or null summary. It becomes false only when a
            // recomputation did not come back as JSON.
            bool summaryChanged = true;
            string? summary = null;
            if (dataModel.Activation.CreateSummary && !calculateSummary)
            {
                summary = entityInfoRepository.GetSummary(ticketId);
            }

            bool jsonEnabled = false;
            if (calculateSummary || (dataModel.Activation.CreateSummary && string.IsNullOrWhiteSpace(summary)))
            {
                (summary, summaryChanged) = CalculateAndSaveSummary(dataModel);
                jsonEnabled = summaryChanged;
            }

            if ((calculateKeywords || jsonEnabled) && !string.IsNullOrWhiteSpace(summary))
            {
                CalculateKeywords(ticketId, summary);
            }

            string? solutionProposal = null;
            if (dataModel.Activation.ShowSolutionProposal && !calculateSolutionProposal)
            {
                solutionProposal = entityInfoRepository.GetSolutionProposal(ticketId);
            }

            if (calculateSolutionProposal || (dataModel.Activation.ShowSolutionProposal && string.IsNullOrWhiteSpace(solutionProposal)))
            {
                string firstAct = actRepository.GetInitialActMessage(ticketId);

                ticketSolutionProposalAIService.UpdateSolutionProposal(dataModel, firstAct, false);
            }

            Dictionary<int, float[]> communicationVectors = [];
            Dictionary<int, float[]> objectsVectors = [];
            Dictionary<int, float[]> fieldsVectors = [];

            if (type.HasFlag(VectorType.Communication) && summaryChanged)
            {
                communicationVectors = await CalculateAndSaveCommunicationVectorAsync(dataModel.Ticket, summary, embeddingModelId, cancellationToken);
            }

            if (type.HasFlag(VectorType.Fields))
            {
                if (ticketFields == null)
                {
                    ticketFields = GetTicketFieldValues(dataModel.Ticket.liHdTicketHdSectionId, ticketId);
                }

                fieldsVectors = await CalculateAndSaveFieldsVectorAsync(dataModel.Ticket, ticketFields, embeddingModelId, cancellationToken);
            }

            if (type.HasFlag(VectorType.Objects))
            {
                objectsVectors = await CalculateAndSaveObjectsVectorAsync(dataModel.Ticket, embeddingModelId, cancellationToken);
            }

            // Called even when no vector type was requested; with three empty dictionaries it
            // uploads nothing.
            await UpdateCompositeVectorAsync(dataModel, ticketId, communicationVectors, objectsVectors, fieldsVectors, cancellationToken);
        }

        if (dataModel.Activation.IsSearchingVectorEnabled && type.HasFlag(VectorType.Description))
        {
            if (ticketFields == null)
            {
                ticketFields = GetTicketFieldValues(dataModel.Ticket.liHdTicketHdSectionId, ticketId);
            }

            await UpdateDescriptionVectorAsync(dataModel, ticketFields, 0, cancellationToken);
        }
    }

    /// <summary>
    /// Builds one composite per embedding model id found in any of the three dictionaries,
    /// weighting each non-empty vector by its SimilarTickets setting. For example, a model with
    /// only communication and fields vectors gets GetWeightedComposite over those two, and objects
    /// is left out rather than counted as zero. Nothing is uploaded when Azure AI Search is
    /// unavailable, or for a model id whose vectors are all null or empty.
    /// </summary>
    private async Task UpdateCompositeVectorAsync(TicketAssistantDataModel dataModel, int ticketId, Dictionary<int, float[]> communicationVectors, Dictionary<int, float[]> objectsVectors, Dictionary<int, float[]> fieldsVectors, CancellationToken cancellationToken)
    {
        bool saveToAzureSearch = azureAISearchService.IsAvailable();
        if (!saveToAzureSearch)
        {
            return;
        }

        var modelIds = communicationVectors.Keys.Union(objectsVectors.Keys).Union(fieldsVectors.Keys);
        foreach (var modelId in modelIds)
        {
            List<(float[] Vector, float Weight)> vectors = [];

            if (communicationVectors.TryGetValue(modelId, out float[] communicationVector) && communicationVector?.Length > 0)
            {
                vectors.Add(new(communicationVector, (float)Settings.SimilarTickets.CommunicationVectorWeight));
            }

            if (objectsVectors.TryGetValue(modelId, out float[] objectsVector) && objectsVector?.Length > 0)
            {
                vectors.Add(new(objectsVector, (float)Settings.SimilarTickets.ObjectsVectorWeight));
            }

            if (fieldsVectors.TryGetValue(modelId, out float[] fieldsVector) && fieldsVector?.Length > 0)
            {
                vectors.Add(new(fieldsVector, (float)Settings.SimilarTickets.FieldsVectorWeight));
            }

            if (saveToAzureSearch && vectors.Count > 0)
            {
                float[] vector = Similarity.GetWeightedComposite(vectors);

                await azureAISearchService.UploadEntitiesAsync([new AzureAISearchEntity
                    {
                        ModelId = modelId,
                        EntityType = AzureAISearchEntityType.TicketComposite,
                        EntityId = ticketId,
                        ServiceId = dataModel.Ticket.liHdTicketHdSectionId,
                        Vector = vector
                    }],
                    cancellationToken);
            }
        }
    }

    /// <summary>
    /// The summary is saved only when the summary service flags it as JSON. The text and flag are
    /// returned either way, so callers can gate keywords and the communication vector on the flag.
    /// </summary>
    private (string, bool) CalculateAndSaveSummary(TicketAssistantDataModel dataModel)
    {
        (string summary, bool json) = ticketSummaryAIService.ComputeSummary(dataModel);
        if (json)
        {
            entityInfoRepository.UpdateSummary(dataModel.Ticket.iHdTicketId, summary);
        }

        return (summary, json);
    }

    /// <summary>
    /// Keywords are saved only when the keywords service reports an update for this ticket id.
    /// </summary>
    private void CalculateKeywords(int ticketId, string summary)
    {
        (string keywords, bool updated) = keywordsAIService.ComputeKeywords(summary, ticketId, "TicketId");
        if (updated)
        {
            entityInfoRepository.UpdateKeywords(ticketId, keywords);
        }
    }

    /// <summary>
    /// Builds the description prompt and stores its embedding. Resolved tickets, those with
    /// dHdTicketResolved set, use a description-and-solution text taken from the ticket or, when
    /// blank, generated and written back to both the repository and the in-memory model. Open
    /// tickets use the starting act stripped of HTML. Returns true when the first returned vector
    /// is non-null, and false on a missing vector or any exception, which is logged and not
    /// rethrown.
    /// </summary>
    private async Task<bool> UpdateDescriptionVectorAsync(TicketAssistantDataModel dataModel, string ticketFields, int modelId, CancellationToken cancellationToken = default)
    {
        int ticketId = dataModel.Ticket.iHdTicketId;
        Log.Trace("{TicketId}", ticketId);
        try
        {
            string firstAct = string.Empty;
            // Without a starting act, the initial message stays empty rather than failing.
            if (dataModel.Ticket.liHdTicketStartingActId.HasValue)
            {
                firstAct = actRepository.GetById(dataModel.Ticket.liHdTicketStartingActId.Value).ActHtml;
            }

            string prompt;
            if (dataModel.Ticket.dHdTicketResolved != null)
            {
                string descriptionAndSolution = dataModel.Ticket.AIDescription;
                if (string.IsNullOrWhiteSpace(descriptionAndSolution))
                {
                    descriptionAndSolution = ticketDescriptionAIService.CalculateDescriptionAndSolution(dataModel);
                }

                if (dataModel.Ticket.AIDescription != descriptionAndSolution)
                {
                    ticketRepository.SetAIDescription(ticketId, descriptionAndSolution);
                    dataModel.Ticket.AIDescription = descriptionAndSolution;
                }

                prompt = FormatPromptForDescriptionVectorResolved(dataModel.Ticket.sHdTicket, dataModel.Section.sHdSection, descriptionAndSolution, ticketFields);
            }
            else
            {
                prompt = FormatPromptForDescriptionVector(dataModel.Ticket.sHdTicket, dataModel.Section.sHdSection, GetTicketDescription(firstAct), ticketFields);
            }

            // Event and batch paths pass modelId 0, while the reindex path passes the new model
            // id.
            var values = await vectorService.UpdateVectorAsync(AzureAISearchEntityType.TicketDescription, ticketId, dataModel.Ticket.liHdTicketHdSectionId, prompt, modelId, cancellationToken);
            if (values.Values.FirstOrDefault() == null)
            {
                Log.Trace("Getting embedding failed for ticket {TicketId}", ticketId);
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error calculating description vector for ticket {ticketId}", ticketId);
        }

        return false;
    }

    /// <summary>
    /// Title "Printer jam", service "IT", message "Paper stuck" and fields "Priority: High" give
    /// four CRLF-separated lines. With blank fields, the prompt ends in a CRLF and has no Fields
    /// line.
    /// </summary>
    private string FormatPromptForDescriptionVector(string title, string serviceName, string firstMessage, string fields)
    {
        return $"Title: {title}\r\nService: {serviceName}\r\nInitial Message: {firstMessage}\r\n{(string.IsNullOrWhiteSpace(fields) ? "" : "Fields: " + fields)}";
    }

    /// <summary>
    /// Same layout as the open-ticket prompt, but the trimmed description-and-solution text takes
    /// the place of the Initial Message line and carries no label.
    /// </summary>
    private string FormatPromptForDescriptionVectorResolved(string title, string serviceName, string descriptionAndSolution, string fields)
    {
        return $"Title: {title}\r\nService: {serviceName}\r\n{descriptionAndSolution.Trim()}\r\n{(string.IsNullOrWhiteSpace(fields) ? "" : "Fields: " + fields)}";
    }

    private string GetTicketDescription(string initialAct)
    {
        return TextFormater.StripHtml(initialAct, true);
    }

    /// <summary>
    /// Throws when the daily embedding limit is used up, and returns an empty result when the
    /// embedding fails. With Azure AI Search, description vectors are searched with at most count
    /// hits and with SearchSimilarity as the default threshold. Results are ordered by similarity,
    /// highest first. Without Azure AI Search, the repository performs the search with the caller's
    /// threshold, which may be null.
    /// </summary>
    public async Task<IEnumerable<SimilarEntityResult>> GetSimilarTicketsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
    {
        if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            throw new EmbeddingTokensLimitExceededException();
        }

        (float[] vector, bool ok) = vectorService.GetEmbedding(text, "Ticket.Search", null, 0);
        if (!ok)
        {
            return Array.Empty<SimilarEntityResult>();
        }

        if (azureAISearchService.IsAvailable())
        {
            similarityPercent ??= Settings.SimilarTickets.SearchSimilarity;
            var foundEntities = await azureAISearchService.SearchAsync(new AzureAISearchEntitySetting
            {
                EntityType = AzureAISearchEntityType.TicketDescription,
                Vector = vector,
                SimilarityPercent = similarityPercent,
                Top = count
            }, cancellationToken);

            if (!foundEntities.Any())
            {
                return Array.Empty<SimilarEntityResult>();
            }

            // For personId above 0, hits are narrowed to the ticket ids the repository returns for
            // that person, so fewer than count may remain. A personId of 0 or below returns every
            // hit.
            if (personId > 0)
            {
                List<int> ids = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();

                IEnumerable<int> allowedIds = await ticketRepository.GetIdsByPersonAsync(personId, ids, cancellationToken);
                HashSet<int> allowedIdSet = allowedIds.ToHashSet();

                foundEntities = foundEntities.Where(e => allowedIdSet.Contains(e.Document.EntityId));
            }

            return foundEntities
                .Select(e => new SimilarEntityResult
                {
                    EntityId = e.Document.EntityId,
                    Similarity = e.Similarity,
                })
                .OrderByDescending(r => r.Similarity);
        }

        return await similarEntityRepository.GetTickets(vector, personId, count, similarityPercent, cancellationToken);
    }

    /// <summary>
    /// Mirror of GetSimilarTicketsAsync with its own embedding tag and the Similarity setting as
    /// the default threshold. Hits are filtered to the ids from GetIdsByRequesterAsync, and the
    /// fallback uses the requesters query.
    /// </summary>
    public async Task<IEnumerable<SimilarEntityResult>> GetSimilarRequestersTicketsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
    {
        if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            throw new EmbeddingTokensLimitExceededException();
        }

        (float[] vector, bool ok) = vectorService.GetEmbedding(text, "Ticket.Search.Requesters", null, 0);
        if (!ok)
        {
            return Array.Empty<SimilarEntityResult>();
        }

        if (azureAISearchService.IsAvailable())
        {
            similarityPercent ??= Settings.SimilarTickets.Similarity;
            var foundEntities = await azureAISearchService.SearchAsync(new AzureAISearchEntitySetting
            {
                EntityType = AzureAISearchEntityType.TicketDescription,
                Vector = vector,
                SimilarityPercent = similarityPercent,
                Top = count
            }, cancellationToken);

            if (!foundEntities.Any())
            {
                return Array.Empty<SimilarEntityResult>();
            }

            if (personId > 0)
            {
                List<int> ids = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();

                IEnumerable<int> allowedIds = await ticketRepository.GetIdsByRequesterAsync(personId, ids, cancellationToken);
                HashSet<int> allowedIdSet = allowedIds.ToHashSet();

                foundEntities = foundEntities.Where(e => allowedIdSet.Contains(e.Document.EntityId));
            }

            return foundEntities
                .Select(e => new SimilarEntityResult
                {
                    EntityId = e.Document.EntityId,
                    Similarity = e.Similarity,
                })
                .OrderByDescending(r => r.Similarity);
        }

        return await similarEntityRepository.GetRequestersTickets(vector, personId, count, similarityPercent, cancellationToken);
    }

    /// <summary>
    /// Embeds the subject followed by the summary; a null summary yields just the subject and a
    /// blank line.
    /// </summary>
    private async Task<Dictionary<int, float[]>> CalculateAndSaveCommunicationVectorAsync(tHdTicket ticket, string summary, int modelId, CancellationToken cancellationToken = default)
    {
        int ticketId = ticket.iHdTicketId;
        string text = GetCommunicationText(summary, ticket.sHdTicket);

        return await vectorService.UpdateVectorAsync(AzureAISearchEntityType.TicketCommunication, ticketId, ticket.liHdTicketHdSectionId, text, modelId, cancellationToken);
    }

    /// <summary>
    /// A null ticketFields triggers a fresh read, while an empty string is embedded as is.
    /// </summary>
    private async Task<Dictionary<int, float[]>> CalculateAndSaveFieldsVectorAsync(tHdTicket ticket, string ticketFields = null, int modelId = 0, CancellationToken cancellationToken = default)
    {
        int ticketId = ticket.iHdTicketId;

        if (ticketFields == null)
        {
            ticketFields = GetTicketFieldValues(ticket.liHdTicketHdSectionId, ticket.iHdTicketId);
        }

        return await vectorService.UpdateVectorAsync(AzureAISearchEntityType.TicketFields, ticketId, ticket.liHdTicketHdSectionId, ticketFields, modelId, cancellationToken);
    }

    private async Task<Dictionary<int, float[]>> CalculateAndSaveObjectsVectorAsync(tHdTicket ticket, int modelId, CancellationToken cancellationToken = default)
    {
        int ticketId = ticket.iHdTicketId;
        string text = GetObjectsText(ticketId);
        return await vectorService.UpdateVectorAsync(AzureAISearchEntityType.TicketObjects, ticketId, ticket.liHdTicketHdSectionId, text, modelId, cancellationToken);
    }

    /// <summary>
    /// Subject "Printer jam" and summary "Line one\nLine two" become "Printer jam", a blank line,
    /// then "Line one Line two".
    /// </summary>
    private string GetCommunicationText(string summary, string subject)
    {
        summary = summary ?? string.Empty;
        return subject + "\r\n\r\n" + summary.ReplaceLineEndings(" ");
    }

    /// <summary>
    /// Turns related-object rows into one line per node: the node type and path, followed by each
    /// relation, with relations separated by semicolons. Rows are grouped by NodeId only while they
    /// are consecutive, so the repository's order decides the grouping. For example, a row for node
    /// 5 (type Server, name srv1, end relation "runs" app1) followed by a row for node 5 (begin
    /// relation "hosted in" rack2) gives "Server srv1 runs app1; hosted in rack2".
    /// </summary>
    private string GetObjectsText(int ticketId)
    {
        var rlshList = objectRepository.GetTicketRelatedObjects(ticketId);

        var sb = string.Empty;
        int currentNodeId = 0;
        string rowSeparator = string.Empty;
        string relationSeparator = string.Empty;
        foreach (var rlsh in rlshList)
        {
            if (currentNodeId != rlsh.NodeId)
            {
                currentNodeId = rlsh.NodeId;
                sb = sb + rowSeparator + rlsh.NodeType + " " + GetFullObjectPath(rlsh.NodePath, rlsh.NodeName);
                rowSeparator = "\r\n";
                relationSeparator = string.Empty;
            }

            if (rlsh.EndNodeName != null)
            {
                sb += $"{relationSeparator} {rlsh.EndRelation} {GetFullObjectPath(rlsh.EndNodePath, rlsh.EndNodeName)}";
                relationSeparator = ";";
            }

            if (rlsh.BeginNodeName != null)
            {
                sb += $"{relationSeparator} {rlsh.BeginRelation} {GetFullObjectPath(rlsh.BeginNodePath, rlsh.BeginNodeName)}";
                relationSeparator = ";";
            }
        }

        return sb;
    }

    /// <summary>
    /// Path "DC1/Rack2" and name "srv1" give "DC1/Rack2/srv1"; an empty or null path gives just the
    /// name.
    /// </summary>
    private static string GetFullObjectPath(string parentPath, string name)
    {
        return string.IsNullOrEmpty(parentPath) ? name : parentPath + "/" + name;
    }

    #endregion

    #region "Shared Helpers"

    /// <summary>
    /// Returns the cached column set for a service, loading it on first use. The set is the union
    /// of the section's new-ticket form columns and its ticket type's columns, deduplicated,
    /// keeping only columns stored in tHdTicketCust. When the section is not found, an empty data
    /// object is returned without being cached, so the next call looks it up again.
    /// </summary>
    private ServiceData GetServiceData(int serviceId)
    {
        if (serviceDataById.TryGetValue(serviceId, out var data))
        {
            return data;
        }

        data = new ServiceData()
        {
            ServiceId = serviceId,
            Columns = []
        };

        var section = sectionRepository.GetById(serviceId);
        if (section == null)
        {
            return data;
        }

        data.ServiceName = section.sHdSection;

        var ticketType = ticketTypeRepository.GetById(section.TicketTypeId);
        data.ProcessName = ticketType._TicketType;

        var columns = sectionRepository.GetNewTicketFormColumns(section.iHdSectionId);
        var processColumns = ticketTypeColumnRepository.GetById(section.TicketTypeId);

        var columnIds = columns.Select(c => c.ColumnId).Union(processColumns.Select(c => c.ColumnId)).Distinct().ToList();
        foreach (int columnId in columnIds)
        {
            var column = columnRepository.GetById(columnId);
            if (column != null && column.sTable == "tHdTicketCust")
            {
                data.Columns.Add(column);
            }
        }

        serviceDataById[serviceId] = data;
        return data;
    }

    /// <summary>
    /// Builds the "Title: value" list embedded for the fields and description vectors. Datetime
    /// columns use the date-time getter and other columns the generic one. Values are formatted
    /// with the invariant culture, line endings become spaces, and null or blank values are
    /// dropped. For example, Priority High, an empty Location and Room 12 give "Priority: High,
    /// Room: 12".
    /// </summary>
    private string GetTicketFieldValues(int sectionId, int ticketId)
    {
        var data = GetServiceData(sectionId);

        var text = new StringBuilder();
        foreach (var column in data.Columns)
        {
            object value = column.Type == "datetime"
                ? customItemRepository.GetTicketDateTimeValue(column.sColumn, ticketId)
                : customItemRepository.GetTicketValue(column.sColumn, ticketId, 1033);
            if (value != null)
            {
                string valueString = string.Format(CultureInfo.InvariantCulture, "{0}", value).ReplaceLineEndings(" ").Trim();

                if (!string.IsNullOrEmpty(valueString))
                {
                    if (text.Length > 0)
                    {
                        text.Append(", ");
                    }

                    text.Append($"{column.sTitle}: {valueString}");
                }
            }
        }

        string textToStore = text.ToString();

        return textToStore;
    }

    /// <summary>
    /// Cache entry built by GetServiceData. Columns is always initialized, so GetTicketFieldValues
    /// can iterate it even for a service that was not found.
    /// </summary>
    private class ServiceData
    {
        public int ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string ProcessName { get; set; }
        public string Text { get; set; }
        public List<tColumn> Columns { get; set; }
    }

    #endregion
}
