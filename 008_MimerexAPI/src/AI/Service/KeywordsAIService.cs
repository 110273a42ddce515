using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Service;
using NLog;

namespace Mimerex.API.AI.Service
{
    /// <summary>
    /// Builds a ticket's keywords from its summary through the chat model, with the TicketKeywords
    /// prompt; the contract's comment: the keywords come comma-separated, and the flag says the
    /// list was reset from the summary. Written for this project from TicketAIService, its only
    /// caller, in the manner of TicketSummaryAIService.
    /// </summary>
    internal class KeywordsAIService : ServiceBase, IKeywordsAIService
    {
        private readonly ITenantLogService mTenantLogService;
        private readonly IAIAssistantUsageService mAIAssistantUsageService;
        private readonly IAssistantClientService mAssistantClientService;
        private readonly IAIAssistantLoggerHelperService mAIAssistantLoggerHelperService;
        private readonly IChatModelService mChatModelService;

        public KeywordsAIService(ITenantLogService tenantLogService,
                                 IAIAssistantUsageService aIAssistantUsageService,
                                 IAssistantClientService assistantClientService,
                                 IAIAssistantLoggerHelperService aIAssistantLoggerHelperService,
                                 IChatModelService chatModelService)
        {
            mTenantLogService = tenantLogService;
            mAIAssistantUsageService = aIAssistantUsageService;
            mAssistantClientService = assistantClientService;
            mAIAssistantLoggerHelperService = aIAssistantLoggerHelperService;
            mChatModelService = chatModelService;
        }

        /// <summary>
        /// False with empty keywords when the daily limit is reached, the model gives no answer or
        /// the call fails; entityName names the id in the log context.
        /// </summary>
        public (string, bool) ComputeKeywords(string summary, int ticketId, string entityName)
        {
            Log.Trace("{TicketId}", ticketId);

            try
            {
                if (mAIAssistantUsageService.IsDailyLimitExceeded())
                {
                    throw new TotalTokenLimitExceededException();
                }

                AIClient client = mAssistantClientService.GetAIClient();
                using var ctx = ScopeContext.PushProperty(entityName, ticketId);

                List<object> message = new List<object>()
                {
                    new { role = "system", content = mChatModelService.GetPromptWithVariables(ChatPrompt.TicketKeywords, new PromptVariables()) },
                    new { role = "user", content = summary }
                };
                (string keywords, UsageResponse usage) = client.GetSummaryFromChatCompletions(mChatModelService.GetDeploymentName(), new { max_tokens = 1000, messages = message });
                if (usage != null)
                {
                    mAIAssistantUsageService.UpdateUsage(usage, "Assistant.GetKeywords", null);
                }

                if (string.IsNullOrWhiteSpace(keywords))
                {
                    mTenantLogService.GetDiagnosticsLogger().Error("Error getting keywords for ticket {ticketId}", ticketId);
                    return (string.Empty, false);
                }
                return (keywords.Trim(), true);
            }
            catch (TotalTokenLimitExceededException ex)
            {
                mAIAssistantLoggerHelperService.LogDailyTokenLimitExceeded(mTenantLogService.GetDiagnosticsLogger(), ex, $"Daily token limit exceeded while getting keywords for ticket {ticketId}.");
                return (string.Empty, false);
            }
            catch (Exception ex)
            {
                mTenantLogService.GetDiagnosticsLogger().Error(ex, $"Error while computing keywords for ticket {ticketId}");
                return (string.Empty, false);
            }
        }

        public Task<(string keywords, bool updateVectors)> ComputeKeywordsAsync(string summary, int ticketId, string entityName, CancellationToken cancellationToken)
            => Task.FromResult<(string, bool)>(ComputeKeywords(summary, ticketId, entityName));
    }
}
