/*
 * Summarises a ticket's conversation by passing its acts to the conversation service along with a
 * per-part callback. The callback checks the daily token limit, builds a system prompt and a user
 * message, calls the chat completion client and records usage. The conversation service may split
 * the acts and call the callback once per part, joining the results. It retries token rate errors
 * there with more parts, while the daily limit exception escapes to ComputeSummary. ComputeSummary
 * turns each caught exception into an empty string with false.
 */
using Mimerex.API.AI.Exceptions;
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.AI.Service.Interfaces;

namespace Mimerex.API.AI.Service
{
    /// <summary>
    /// Summarises a ticket's conversation. The bool in the result distinguishes a real summary from
    /// a skip or failure.
    /// </summary>
    internal class TicketSummaryAIService : ServiceBase, ITicketSummaryAIService
    {
        private ITenantLogService mTenantLogService;
        private IAIAssistantUsageService mAIAssistantIUsageService;
        private IAssistantClientService mAssistantClientService;
        private ITicketConversationService mTicketConversationService;
        private IAIAssistantLoggerHelperService mAIAssistantLoggerHelperService;
        private IChatModelService mChatModelService;

        public TicketSummaryAIService(ITenantLogService tenantLogService,
                                     IAIAssistantUsageService aIAssistantIUsageService,
                                     IAssistantClientService assistantClientService,
                                     ITicketConversationService ticketConversationService,
                                     IAIAssistantLoggerHelperService aIAssistantLoggerHelperService,
                                     IChatModelService chatModelService)
        {
            mTenantLogService = tenantLogService;
            mAIAssistantIUsageService = aIAssistantIUsageService;
            mAssistantClientService = assistantClientService;
            mTicketConversationService = ticketConversationService;
            mAIAssistantLoggerHelperService = aIAssistantLoggerHelperService;
            mChatModelService = chatModelService;
        }

        #region Public methods

        /// <summary>
        /// Success is true even when the summary text is empty, for example when no act had
        /// content. False means disabled, limit reached or an error.
        /// </summary>
        public (string ticketSummary, bool success) ComputeSummary(TicketAssistantDataModel dataModel)
        {
            int ticketId = dataModel.Ticket.iHdTicketId;

            Log.Trace("{TicketId}", ticketId);

            try
            {
                // The activation check sits inside the try, so an exception while reading
                // Activation is logged like any other error instead of propagating.
                if (!dataModel.Activation.CreateSummary)
                {
                    return (string.Empty, false);
                }

                AIClient client = mAssistantClientService.GetAIClient();

                // The TicketId property stays on log events until the method returns, so it also
                // covers the warnings logged inside the conversation service.
                using var ctx = ScopeContext.PushProperty("TicketId", ticketId);
                // addTicketName is left at its default of false, so unlike the description service
                // the ticket name is never prepended. The callback's max token count comes from
                // the assistant settings read there.
                string computedSummary = mTicketConversationService.GetAIResultFromActs(dataModel.Ticket, dataModel.Acts, client, dataModel.ResponseLanguage, GetSummaryFromChatCompletions);

                return (computedSummary, true);
            }
            catch (TotalTokenLimitExceededException ex)
            {
                // The daily limit goes through the helper's dedicated logging rather than being
                // logged as an error.
                mAIAssistantLoggerHelperService.LogDailyTokenLimitExceeded(mTenantLogService.GetDiagnosticsLogger(), ex, $"Daily token limit exceeded while getting summary for ticket {ticketId}.");
                return (string.Empty, false);
            }
            catch (Exception ex)
            {
                mTenantLogService.GetDiagnosticsLogger().Error(ex, $"Error while computing summary for ticket {ticketId}");
                return (string.Empty, false);
            }
        }

        /// <summary>
        /// Runs ComputeSummary synchronously and wraps its tuple in a completed task, where the
        /// success flag is named updateVectors.
        /// </summary>
        public Task<(string summary, bool updateVectors)> ComputeSummaryAsync(TicketAssistantDataModel dataModel, CancellationToken cancellationToken)
            => Task.FromResult<(string, bool)>(ComputeSummary(dataModel));

        #endregion

        #region Private methods

        /// <summary>
        /// This is the per-part callback for GetAIResultFromActs, checking the daily limit before
        /// each part.
        /// </summary>
        private string GetSummaryFromChatCompletions(string model, string text, AIClient client, string responseLanguage, int maxResponseTokenCount)
        {
            if (mAIAssistantIUsageService.IsDailyLimitExceeded())
            {
                // GetAIResultFromActs only catches TokenRateException, so this ends the whole
                // summary. Results from earlier parts are lost, though their usage was already
                // recorded.
                throw new TotalTokenLimitExceededException();
            }

            // Get system prompt from settings
            PromptVariables promptVariables = new PromptVariables()
            {
                ServiceLanguage = responseLanguage
            };

            string defaultSystemPrompt = mChatModelService.GetPromptWithVariables(ChatPrompt.TicketSummary, promptVariables);

            // With several parts, each call receives only its own slice of the acts between the
            // start and end markers.
            List<object> message = new List<object>()
            {
                new { role = "system", content = defaultSystemPrompt },
                new { role = "user", content = $"--- Conversation start ---\n{text}\n--- Conversation end ---" }
            };
            (string aiResult, UsageResponse usage) = client.GetSummaryFromChatCompletions(model, new { max_tokens = maxResponseTokenCount, messages = message });
            // UpdateUsage runs once per part whose response carries usage. For example, a
            // conversation split into four parts makes up to four calls.
            if (usage != null)
            {
                mAIAssistantIUsageService.UpdateUsage(usage, "Assistant.GetSummary", null);
            }

            // A null or empty result is logged by the conversation service and left out of the
            // summary, and it does not trigger a retry.
            return aiResult;
        }

        #endregion
    }
}
