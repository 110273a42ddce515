/*
 * Assembles the assistant settings record and reports whether semantic search can be used, both
 * through CacheUtil. Settings come from the repository, with the chat and embedding deployment
 * names filled in from their model services, and the combined object is cached for five minutes
 * under one fixed key. Whether the database supports semantic search is cached for a day.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using System;
using static Mimerex.API.Utils.CacheUtil;

namespace Mimerex.API.AI.Service
{
    class AssistantSettingsService : ServiceBase, IAssistantSettingsService
    {
        private readonly IAssistantSettingsRepository AssistantSettingsRepository;
        private readonly IAzureAISearchService AzureAISearchService;
        private readonly IChatModelService ChatModelService;
        private readonly IEmbeddingModelService EmbeddingModelService;
        public AssistantSettingsService(IAssistantSettingsRepository assistantSettingsRepository, IAzureAISearchService azureAISearchService, IChatModelService chatModelService, IEmbeddingModelService embeddingModelService)
        {
            AssistantSettingsRepository = assistantSettingsRepository;
            AzureAISearchService = azureAISearchService;
            ChatModelService = chatModelService;
            EmbeddingModelService = embeddingModelService;
        }

        public AssistantSettings GetSettings()
        {
            Log.Trace("");
            // GetSettingsInternal is passed as the factory for the "AssistantSettings" key with a
            // five-minute lifetime, so a returned object may carry deployment names read up to
            // that long ago.
            return CacheUtil.GetOrCreateCachedItem("AssistantSettings", GetSettingsInternal, TimeSpan.FromMinutes(5));
        }
        private AssistantSettings GetSettingsInternal()
        {
            Log.Trace("");
            var settings = AssistantSettingsRepository.Get();
            // Overwrites whatever model names the repository stored with the deployment names the
            // model services currently resolve.
            settings.GptModel = ChatModelService.GetDeploymentName();
            settings.EmbeddingsModel = EmbeddingModelService.GetDeploymentName();
            return settings;
        }

        public bool IsSemanticSearchAvailable()
        {
            Log.Trace("");
            // The || short-circuits, so the Azure AI Search service is queried only when the
            // database check returns false.
            return IsDbSemanticSearchAvailable() || AzureAISearchService.IsAvailable();
        }

        public bool IsDbSemanticSearchAvailable()
        {
            Log.Trace("");
            return CacheUtil.GetOrCreateCachedItem(nameof(IsDbSemanticSearchAvailable), AssistantSettingsRepository.IsDbSemanticSearchAvailable, TimeSpan.FromDays(1));
        }
    }
}
