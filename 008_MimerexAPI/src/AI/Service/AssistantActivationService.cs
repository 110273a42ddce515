/*
 * Decides which AI assistant features are on by combining global Azure OpenAI and semantic search
 * properties, module checks on the activation key service, and per-section settings looked up by
 * name. The predicate methods each answer one question. GetTicketAssistantActivationModel bundles
 * a section's flags into one model. GetTicketsAssistantDataModels builds that model once per
 * distinct section of a ticket batch and joins it to each ticket with its section and response
 * language. Nothing is cached between calls, so every answer is read fresh from the injected
 * repositories and services.
 */
using Mimerex.ActivationKey;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.AI.Service;

internal class AssistantActivationService : ServiceBase, IAssistantActivationService
{
    private readonly IPropertyRepository propertyRepository;
    private readonly IActivationKeyService activationKeyService;
    private readonly IAssistantSettingsRepository assistantSettingsRepository;
    private readonly ISectionRepository sectionRepository;
    private readonly IAssistantSettingsService assistantSettingsService;
    private readonly ITicketRepository ticketRepository;
    private readonly ISectionService sectionService;
    private readonly ISpecialPersonTypeService specialPersonTypeService;

    public AssistantActivationService(
        IPropertyRepository? propertyRepository,
        IActivationKeyService activationKeyService,
        IAssistantSettingsRepository assistantSettingsRepository,
        ISectionRepository? sectionRepository,
        IAssistantSettingsService assistantSettingsService,
        ITicketRepository? ticketRepository,
        ISectionService? sectionService,
        ISpecialPersonTypeService specialPersonTypeService)
    {
        // The nullable parameters are stored with the null-forgiving operator, so a null passed
        // here is kept and only fails when a method first dereferences that field.
        this.propertyRepository = propertyRepository!;
        this.activationKeyService = activationKeyService;
        this.assistantSettingsRepository = assistantSettingsRepository;
        this.sectionRepository = sectionRepository!;
        this.assistantSettingsService = assistantSettingsService;
        this.ticketRepository = ticketRepository!;
        this.sectionService = sectionService!;
        this.specialPersonTypeService = specialPersonTypeService;
    }

    public bool IsComputionOfSearchingVectorEnabled()
    {
        Log.Trace();
        // All four conditions must hold, and the && chain stops at the first false one, so the
        // later services are not queried once an earlier flag is off.
        return propertyRepository.SemanticSearch_Enabled!.Value
            && propertyRepository.AzureOpenAI_Enabled!.Value
            && assistantSettingsService.IsSemanticSearchAvailable()
            && activationKeyService.IsModuleActivated(696);
    }

    public bool IsArticleVectorEnabled()
    {
        Log.Trace();
        // Azure OpenAI must be enabled. After that, the find-tickets-solution setting alone is
        // enough, or else semantic search availability together with module 696 (the
        // SemanticSearch_Enabled property is not checked here).
        return propertyRepository.AzureOpenAI_Enabled!.Value
            && (assistantSettingsRepository.IsAssistantFindTicketsSolutionEnabled()
                || (assistantSettingsService.IsSemanticSearchAvailable() && activationKeyService.IsModuleActivated(696)));
    }

    public bool IsAssistantVectorsEnabled(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        // The section of the ticket supplies the iHdSectionId that both branches below evaluate
        // their settings against.
        var section = sectionRepository.GetByTicketId(ticketId);
        // There are two independent routes. The first is the full assistant route: Azure, semantic
        // search, module 1498 and at least one of the IsAssistantEnabled features. The second is
        // the knowledge route: module 962 plus AssistantAutoCreateKnowledgeFromTickets. For
        // example, with Azure disabled but module 962 active and that setting on, the result is
        // still true.
        return (propertyRepository.AzureOpenAI_Enabled!.Value
                && assistantSettingsService.IsSemanticSearchAvailable()
                && activationKeyService.IsModuleActivated(1498)
                && IsAssistantEnabled(section.iHdSectionId))
            || (activationKeyService.IsModuleActivated(962) && assistantSettingsRepository.IsSettingsFromSectionCustEnabled(section.iHdSectionId, "AssistantAutoCreateKnowledgeFromTickets"));
    }

    public bool CheckSdAiAssistantEnabled(bool throwOnMissingModule = true)
    {
        // The result is true only when module 1498 is activated and Azure OpenAI is enabled.
        // Otherwise the method throws ActivationKeyException by default, or returns false when
        // throwOnMissingModule is false, letting a caller test without catching.
        if (!activationKeyService.IsModuleActivated(1498) || !propertyRepository.AzureOpenAI_Enabled!.Value)
        {
            if (throwOnMissingModule)
                throw new ActivationKeyException("ServiceDeskAIAssistant module is not activated or Azure OpenAI service has not been enabled.");
            return false;
        }
        return true;
    }

    public bool IsAssistantEnabled(int sectionId)
    {
        Log.Trace("{SectionId}", sectionId);
        // Any one of these four settings counts as enabled. AssistantShowSummary and
        // AssistantShowSolutionProposal do not take part in this check.
        return assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantFindSimilarTickets")
            || assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantFindTicketsSolution")
            || assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantRecommendServicesForTickets")
            || assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantDetectMajorIncident");
    }

    public TicketAssistantActivationModel GetTicketAssistantActivationModel(int sectionId)
    {
        Log.Trace("{SectionId}", sectionId);

        var semanticSearchAvailable = propertyRepository.AzureOpenAI_Enabled!.Value && assistantSettingsService.IsSemanticSearchAvailable();
        var autoCreateAIKnowledge = assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantAutoCreateKnowledgeFromTickets");
        // Unlike IsAssistantVectorsEnabled, here the knowledge route also requires
        // semanticSearchAvailable, so Azure disabled makes this false regardless of module 962.
        var assistantEnabled = semanticSearchAvailable
            && ((activationKeyService.IsModuleActivated(1498) && IsAssistantEnabled(sectionId))
                || (activationKeyService.IsModuleActivated(962) & autoCreateAIKnowledge));

        var detectMajorIncident = assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantDetectMajorIncident");

        // IsSearchingVectorEnabled repeats the conditions of IsComputionOfSearchingVectorEnabled.
        // CreateSummary is true if any of six settings is on, so with only AssistantShowSummary on
        // it is true while IsAssistantVectorEnabled stays false.
        return new TicketAssistantActivationModel
        {
            IsAssistantVectorEnabled = assistantEnabled,
            IsSearchingVectorEnabled = semanticSearchAvailable && propertyRepository.SemanticSearch_Enabled!.Value && activationKeyService.IsModuleActivated(696),
            IsDetectMajorIncidentEnabled = detectMajorIncident,
            CreateSummary = detectMajorIncident
                || autoCreateAIKnowledge
                || assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantShowSummary")
                || assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantFindSimilarTickets")
                || assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantFindTicketsSolution")
                || assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantRecommendServicesForTickets"),
            ShowSolutionProposal = assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantShowSolutionProposal"),
        };
    }

    public IEnumerable<TicketAssistantDataModel> GetTicketsAssistantDataModels(IEnumerable<int> ticketIds)
    {
        // Count() enumerates the sequence just for logging, and a null ticketIds logs as 0.
        Log.Trace("{TicketIdsCount}", ticketIds?.Count() ?? 0);

        var tickets = ticketRepository.GetByIds(ticketIds!)!;
        // Distinct makes each section fetch once, however many of its tickets are in the batch.
        var sections = sectionRepository.GetByIds(tickets.Select(t => t.liHdTicketHdSectionId).Distinct())!;

        var sectionDict = sections.ToDictionary(s => s.iHdSectionId);
        // The activation model is computed per section rather than per ticket: 50 tickets spread
        // over 3 sections cost 3 calls. ToDictionary throws if two sections share an iHdSectionId.
        var sectionActivation = sections.ToDictionary(s => s.iHdSectionId, s => GetTicketAssistantActivationModel(s.iHdSectionId));
        var responseLanguages = sections.ToDictionary(s => s.iHdSectionId, s => sectionService.GetLanguage(s).EnglishName);

        _ = specialPersonTypeService.GetSystem()!.iPersonId;

        // GetValueOrDefault leaves Section, Activation and ResponseLanguage null for a ticket
        // whose section was not returned. The list is materialized and sorted by ticket id
        // ascending, independent of input order.
        return [.. tickets.Select(ticket => new TicketAssistantDataModel
        {
            Ticket = ticket,
            Section = sectionDict.GetValueOrDefault(ticket.liHdTicketHdSectionId),
            Activation = sectionActivation.GetValueOrDefault(ticket.liHdTicketHdSectionId),
            ResponseLanguage = responseLanguages.GetValueOrDefault(ticket.liHdTicketHdSectionId)
        }).OrderBy(m => m.Ticket.iHdTicketId)];
    }
}
