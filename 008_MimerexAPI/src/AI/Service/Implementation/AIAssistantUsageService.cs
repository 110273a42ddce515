/*
 * Checks and records Azure OpenAI token use through the external-service daily counters, which are
 * keyed by counter name, feature and group. The limit checks compare today's stored total of one
 * counter with a per-day maximum from the property repository: TotalTokens for chat and
 * EmbeddingTokens for embeddings. The update methods add a response's token counts to today's
 * counters, and a null usage is ignored.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;

namespace Mimerex.API.AI.Service.Implementation;
internal class AIAssistantUsageService : ServiceBase, IAIAssistantUsageService
{
    private IExternalServiceService externalServiceService;
    private IPropertyRepository propertyRepository;

    public AIAssistantUsageService(
        IExternalServiceService externalServiceService, 
        IPropertyRepository propertyRepository)
    {
        this.externalServiceService = externalServiceService;
        this.propertyRepository = propertyRepository;
    }

    public bool IsDailyLimitExceeded()
    {
        Log.Trace("");
        // The limit is inclusive: with a maximum of 1000, a stored total of exactly 1000 already
        // counts as exceeded. An unset property makes this throw.
        return this.externalServiceService.GetTodayValue(ExternalServiceType.AzureOpenAI, "TotalTokens") >= this.propertyRepository.AzureOpenAI_Chat_MaxTokensPerDay!.Value;
    }

    public bool IsDailyEmbeddingLimitExceeded()
    {
        Log.Trace("");
        return this.externalServiceService.GetTodayValue(ExternalServiceType.AzureOpenAI, "EmbeddingTokens") >= 
            this.propertyRepository.AzureOpenAI_Embeddings_MaxTokensPerDay!.Value;
    }

    public void UpdateUsage(UsageResponse usage, string feature, string groupName)
    {
        if (usage is null)
            return;

        Log.Trace("{TotalTokens} {PromptTokens} {CompletionTokens}", usage.TotalTokens, usage.PromptTokens, usage.CompletionTokens);

        this.externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, "TotalTokens", feature, groupName, usage.TotalTokens);
        this.externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, "PromptTokens", feature, groupName, usage.PromptTokens);

        // Completion tokens are recorded only when present and positive, so responses without them
        // leave that counter untouched.
        if (usage.CompletionTokens is not null && usage.CompletionTokens > 0)
            this.externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, "CompletionTokens", feature, groupName, usage.CompletionTokens!.Value);
    }

    public void UpdateEmbeddingUsage(UsageResponse usage, string feature, string groupName)
    {
        if (usage is null)
            return;
        
        Log.Trace("{PromptTokens}", usage.PromptTokens);

        // Only the prompt count is stored, under the separate EmbeddingTokens counter that
        // IsDailyEmbeddingLimitExceeded reads.
        this.externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, "EmbeddingTokens", feature, groupName, usage.PromptTokens);
    }

    public void UpdateTicketDescriptionMetrics(UsageResponse usage)
    {
        if (usage is null)
            return;

        Log.Trace("{PromptTokens} {CompletionTokens} {TotalTokens}", usage.PromptTokens, usage.CompletionTokens, usage.TotalTokens);

        string feature = "Assistant.GetTicketDescription";

        // Unlike UpdateUsage, no group is passed, and the completion counter is always updated,
        // with 0 when CompletionTokens is null.
        this.externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, "TotalTokens", feature, null, usage.TotalTokens);
        this.externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, "PromptTokens", feature, null, usage.PromptTokens);
        this.externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, "CompletionTokens", feature, null, usage.CompletionTokens.GetValueOrDefault());
    }
}
