/*
 * Tracks daily Azure OpenAI token use through the external service store and compares it with
 * configured daily maxima. Callers check IsDailyLimitExceeded or IsDailyEmbeddingLimitExceeded
 * before calling the model, then record the returned UsageResponse with one of the Update methods.
 * Chat and embedding usage are kept under separate counter names taken from UsageResponse property
 * names, so each limit sees only its own kind of tokens.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.AI.Service;
internal class AIAssistantUsageService(IExternalServiceService externalServiceService, IPropertyRepository propertyRepository) : ServiceBase, IAIAssistantUsageService
{
    public bool IsDailyLimitExceeded()
    {
        Log.Trace("");
        // The check is inclusive: with a maximum of 100000 and exactly 100000 tokens counted
        // today, the limit is reported as exceeded. The counter key is the string produced by
        // nameof, so renaming the property changes which stored value is read.
        return externalServiceService.GetTodayValue(ExternalServiceType.AzureOpenAI, nameof(UsageResponse.TotalTokens)) >= propertyRepository.AzureOpenAI_Chat_MaxTokensPerDay.Value;
    }

    public bool IsDailyEmbeddingLimitExceeded()
    {
        Log.Trace("");
        // Reads the EmbeddingTokens counter, which only the embedding update writes, so chat usage
        // never counts toward this limit.
        return externalServiceService.GetTodayValue(ExternalServiceType.AzureOpenAI, nameof(UsageResponse.EmbeddingTokens)) >= propertyRepository.AzureOpenAI_Embeddings_MaxTokensPerDay.Value;
    }

    public void UpdateUsage(UsageResponse usage, string feature, string groupName)
    {
        // A null usage records nothing and does not throw.
        if (usage is null)
            return;

        Log.Trace("{TotalTokens} {PromptTokens} {CompletionTokens}", usage.TotalTokens, usage.PromptTokens, usage.CompletionTokens);
        externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, nameof(UsageResponse.TotalTokens), feature, groupName, usage.TotalTokens);
        externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, nameof(UsageResponse.PromptTokens), feature, groupName, usage.PromptTokens);
        // Total and prompt tokens are written on every call, but a null or zero completion count
        // is skipped rather than stored.
        if (usage.CompletionTokens != null && usage.CompletionTokens > 0)
            externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, nameof(UsageResponse.CompletionTokens), feature, groupName, usage.CompletionTokens.Value);
    }

    public void UpdateEmbeddingUsage(UsageResponse usage, string feature, string groupName)
    {
        if (usage is null)
            return;

        Log.Trace("{PromptTokens}", usage.PromptTokens);
        // The prompt token count is stored under the EmbeddingTokens name, which is the counter
        // IsDailyEmbeddingLimitExceeded reads.
        externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, nameof(UsageResponse.EmbeddingTokens), feature, groupName, usage.PromptTokens);
    }

    public void UpdateTicketDescriptionMetrics(UsageResponse usage)
    {
        if (usage is null)
            return;

        Log.Trace("{PromptTokens} {CompletionTokens} {TotalTokens}", usage.PromptTokens, usage.CompletionTokens, usage.TotalTokens);
        var feature = "Assistant.GetTicketDescription";
        // Unlike UpdateUsage, this uses a fixed feature name with no group and writes completion
        // tokens even when they are null, as 0.
        externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, nameof(UsageResponse.TotalTokens), feature, null, usage.TotalTokens);
        externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, nameof(UsageResponse.PromptTokens), feature, null, usage.PromptTokens);
        externalServiceService.UpdateTodayValue(ExternalServiceType.AzureOpenAI, nameof(UsageResponse.CompletionTokens), feature, null, usage.CompletionTokens ?? 0);
    }
}
