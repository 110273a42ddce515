/*
 * Decides which AI assistant features are switched on by combining global property flags,
 * activation-key module checks and per-section customer settings looked up by string key, and
 * gathers per-ticket data for assistant processing. The single-purpose checks answer one question
 * each, while GetTicketAssistantActivationModel works out every flag for one section in a single
 * pass. GetTicketsAssistantDataModels calls it once for each distinct section among the requested
 * tickets. It then pairs each ticket with its section, those flags, the section's response
 * language and the ticket's communication acts.
 */
namespace Mimerex.API.AI.Service.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Mimerex.API.AI.Repository;
    using Mimerex.API.Common.Model.Database;
    using Mimerex.API.Common.Repository;
    using Mimerex.API.Common.Service;
    using Mimerex.API.Common.Service.Implementation;
    using Mimerex.API.AI.Model;
    using Mimerex.API.SD.Repository;
    using Mimerex.API.SD.Service;
    using Mimerex.Context;

    using NLog;
    using ActivationKey;

    internal class AssistantActivationService : ServiceBase, IAssistantActivationService
    {
        private IPropertyRepository propertyRepository;
        private IActivationKeyService activationKeyService;
        private IAssistantSettingsRepository assistantSettingsRepository;
        private ISectionRepository sectionRepository;
        private IAssistantSettingsService assistantSettingsService;
        private ITicketRepository ticketRepository;
        private ISectionService sectionService;
        private IActRepository actRepository;
        private ISpecialPersonTypeService specialPersonTypeService;

        public AssistantActivationService(
            IPropertyRepository propertyRepository, IActivationKeyService activationKeyService,
            IAssistantSettingsRepository assistantSettingsRepository,
            ISectionRepository sectionRepository,
            IAssistantSettingsService assistantSettingsService,
            ITicketRepository ticketRepository,
            ISectionService sectionService,
            IActRepository actRepository, ISpecialPersonTypeService specialPersonTypeService)
        {
            this.propertyRepository = propertyRepository;
            this.activationKeyService = activationKeyService;
            this.assistantSettingsRepository = assistantSettingsRepository;
            this.sectionRepository = sectionRepository;
            this.assistantSettingsService = assistantSettingsService;
            this.ticketRepository = ticketRepository;
            this.sectionService = sectionService;
            this.actRepository = actRepository;
            this.specialPersonTypeService = specialPersonTypeService;
        }

        /// <summary>
        /// True only when all four checks pass: the semantic search property, the Azure OpenAI
        /// property, semantic search availability from the settings service, and the SemanticSearch
        /// module. The &amp;&amp; chain stops at the first false, so later checks are not queried.
        /// </summary>
        public bool IsComputionOfSearchingVectorEnabled()
        {
            Log.Trace("");

            return propertyRepository.SemanticSearch_Enabled.Value &&
                   propertyRepository.AzureOpenAI_Enabled.Value &&
                   assistantSettingsService.IsSemanticSearchAvailable() &&
                   activationKeyService.IsModuleActivated((int)AKModuleE.SemanticSearch);
        }

        public bool IsArticleVectorEnabled()
        {
            Log.Trace("");

            // Because && binds tighter than ||, the find-tickets-solution setting alone is enough
            // once Azure OpenAI is on. For example, Azure on, FindTicketsSolution on and
            // SemanticSearch module off gives true. Otherwise semantic search must be both
            // available and activated.
            return propertyRepository.AzureOpenAI_Enabled.Value &&
                   (assistantSettingsRepository.IsAssistantFindTicketsSolutionEnabled() ||
                    assistantSettingsService.IsSemanticSearchAvailable() && activationKeyService.IsModuleActivated((int)AKModuleE.SemanticSearch));
        }

        public bool IsAssistantVectorsEnabled(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            // The section's id feeds both activation branches below; the ticket itself is not used
            // further.
            tHdSection ticketSection = sectionRepository.GetByTicketId(ticketId);

            // Same rule as isAssistantVectorEnabled in GetTicketAssistantActivationModel, applied
            // to the ticket's section, so both must change together. It needs either the
            // SDAIAssistant module with any assistant feature on in the section, or the
            // ArtificialIntelligence module with auto-create-knowledge on.
            return propertyRepository.AzureOpenAI_Enabled.Value &&
                   assistantSettingsService.IsSemanticSearchAvailable() &&
                   (activationKeyService.IsModuleActivated((int)AKModuleE.SDAIAssistant) &&
                        IsAssistantEnabled(ticketSection.iHdSectionId) ||
                    activationKeyService.IsModuleActivated((int)AKModuleE.ArtificialIntelligence) &&
                        assistantSettingsRepository.IsSettingsFromSectionCustEnabled(ticketSection.iHdSectionId, "AssistantAutoCreateKnowledgeFromTickets"));
        }

        /// <summary>
        /// With the default argument this either returns true or throws ActivationKeyException, so
        /// it never returns false. Passing false turns the failure into a false result instead.
        /// </summary>
        public bool CheckSdAiAssistantEnabled(bool throwOnMissingModule = true)
        {
            if (!activationKeyService.IsModuleActivated((int)AKModuleE.SDAIAssistant) ||
                !propertyRepository.AzureOpenAI_Enabled.Value)
            {
                if (!throwOnMissingModule) return false;
                throw new ActivationKeyException("ServiceDeskAIAssistant module is not activated or Azure OpenAI service has not been enabled.");
            }

            return true;
        }

        /// <summary>
        /// Only these four features count as the assistant being enabled; the summary,
        /// solution-proposal and auto-create-knowledge settings are not checked here. Evaluation
        /// stops at the first enabled setting.
        /// </summary>
        public bool IsAssistantEnabled(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            return assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantFindSimilarTickets") ||
                   assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantFindTicketsSolution") ||
                   assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantRecommendServicesForTickets") ||
                   assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantDetectMajorIncident");
        }

        public TicketAssistantActivationModel GetTicketAssistantActivationModel(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            // Computed once and used as the shared base for both vector flags below.
            bool vectorsEnabled = propertyRepository.AzureOpenAI_Enabled.Value && assistantSettingsService.IsSemanticSearchAvailable();
            bool autoCreateKnowledgeEnabled = assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantAutoCreateKnowledgeFromTickets");
            // Example: Azure OpenAI on, semantic search available, SDAIAssistant not activated,
            // ArtificialIntelligence activated and auto-create-knowledge on gives true through the
            // second branch.
            bool isAssistantVectorEnabled = vectorsEnabled &&
                                            (activationKeyService.IsModuleActivated((int)AKModuleE.SDAIAssistant) &&
                                                IsAssistantEnabled(sectionId) ||
                                             activationKeyService.IsModuleActivated((int)AKModuleE.ArtificialIntelligence) &&
                                                autoCreateKnowledgeEnabled);
            // Read once because it sets both its own flag and CreateSummary.
            bool detectMajorIncidentEnabled = assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantDetectMajorIncident");

            // IsDetectMajorIncidentEnabled, CreateSummary and ShowSolutionProposal come straight
            // from section settings, with no module or Azure check. CreateSummary is true when any
            // of six settings is on.
            return new TicketAssistantActivationModel
                   {
                       IsAssistantVectorEnabled = isAssistantVectorEnabled,
                       IsSearchingVectorEnabled = vectorsEnabled && propertyRepository.SemanticSearch_Enabled.Value &&
                                                   activationKeyService.IsModuleActivated((int)AKModuleE.SemanticSearch),
                       IsDetectMajorIncidentEnabled = detectMajorIncidentEnabled,
                       CreateSummary = detectMajorIncidentEnabled ||
                                       autoCreateKnowledgeEnabled ||
                                       assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantShowSummary") ||
                                       assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantFindSimilarTickets") ||
                                       assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantFindTicketsSolution") ||
                                       assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantRecommendServicesForTickets"),
                       ShowSolutionProposal = assistantSettingsRepository.IsSettingsFromSectionCustEnabled(sectionId, "AssistantShowSolutionProposal")
                   };
        }

        public IEnumerable<TicketAssistantDataModel> GetTicketsAssistantDataModels(IEnumerable<int> ticketIds)
        {
            // A null ticketIds is logged as count 0; Count() enumerates the sequence once just for
            // the log.
            Log.Trace("{TicketIdsCount}", ticketIds?.Count() ?? 0);

            IEnumerable<tHdTicket> tickets = ticketRepository.GetByIds(ticketIds);
            // Sections are loaded once per distinct section id, so activation and language are
            // computed per section rather than per ticket. For example, five tickets in two
            // sections lead to two GetTicketAssistantActivationModel calls.
            IEnumerable<tHdSection> ticketSections = sectionRepository.GetByIds(tickets.Select(t => t.liHdTicketHdSectionId).Distinct());
            Dictionary<int, tHdSection> sectionDict = ticketSections.ToDictionary(s => s.iHdSectionId);
            Dictionary<int, TicketAssistantActivationModel> sectionActivation = ticketSections.ToDictionary(s => s.iHdSectionId, s => GetTicketAssistantActivationModel(s.iHdSectionId));
            // The section's language is reduced to its English name, which becomes the response
            // language for every ticket in that section.
            Dictionary<int, string> responseLanguages = ticketSections.ToDictionary(s => s.iHdSectionId, s => sectionService.GetLanguage(s).EnglishName);
            // The system person id is fetched once and passed to every per-ticket acts query.
            int systemPersonId = specialPersonTypeService.GetSystem().iPersonId;
            
            List<TicketAssistantDataModel> ticketAssistantDataModels = new List<TicketAssistantDataModel>();
            // GetValueOrDefault leaves Section, Activation and ResponseLanguage null for a ticket
            // whose section was not returned. Acts are queried separately for each ticket, and the
            // output is sorted by ticket id whatever the input order.
            ticketAssistantDataModels.AddRange(tickets
                .Select(ticket =>
                        new TicketAssistantDataModel
                        {
                            Ticket = ticket,
                            Section = sectionDict.GetValueOrDefault(ticket.liHdTicketHdSectionId),
                            Activation = sectionActivation.GetValueOrDefault(ticket.liHdTicketHdSectionId),
                            ResponseLanguage = responseLanguages.GetValueOrDefault(ticket.liHdTicketHdSectionId),
                            Acts = actRepository.GetTicketCommunicationActs(ticket.iHdTicketId, systemPersonId).ToList()
                        }).OrderBy(m => m.Ticket.iHdTicketId));

            // AddRange has already run every query, so enumerating the result triggers no further
            // repository calls.
            return ticketAssistantDataModels.MakeIEnumarable();
        }
    }
}
