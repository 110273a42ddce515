/*
 * Produces an AI-written description and solution for a ticket from its conversation.
 * CalculateDescriptionAndSolution hands the ticket's acts to the conversation service, with
 * GetDescriptionFromChatCompletions as the per-part callback. Each conversation part then becomes
 * one chat completion request under the ticket-description system prompt. Failures, including the
 * daily token limit, are logged and turned into an empty string instead of being thrown.
 */
using NLog;
using Mimerex.API.AI.Exceptions;
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.AI.Service.Interfaces;

namespace Mimerex.API.AI.Service
{
    internal class TicketDescriptionAIService : ServiceBase, ITicketDescriptionAIService
    {
        private IAIAssistantUsageService mAiAssistantUsageService;
        private ITenantLogService mTenantLogService;
        private IAssistantClientService mAssistantClientService;
        private ITicketConversationService mTicketConversationService;
        private IAIAssistantLoggerHelperService mAIAssistantLoggerHelperService;
        private IChatModelService mChatModelService;

        public TicketDescriptionAIService
        (
            IAIAssistantUsageService aiAssistantUsageService,
            ITenantLogService tenantLogService,
            IAssistantClientService assistantClientService,
            ITicketConversationService ticketConversationService,
            IAIAssistantLoggerHelperService aiAssistantLoggerHelperService,
            IChatModelService chatModelService
        )
        {
            mAiAssistantUsageService = aiAssistantUsageService;
            mTenantLogService = tenantLogService;
            mAssistantClientService = assistantClientService;
            mTicketConversationService = ticketConversationService;
            mAIAssistantLoggerHelperService = aiAssistantLoggerHelperService;
            mChatModelService = chatModelService;
        }

        #region Public methods

        public string CalculateDescriptionAndSolution(TicketAssistantDataModel dataModel)
        {
            int ticketId = dataModel.Ticket.iHdTicketId;

            Log.Trace("{TicketId}", ticketId);

            try
            {
                // Adds TicketId to every log event written inside the try, including those from
                // the conversation service, and removes it when the try block exits.
                using var ctx = ScopeContext.PushProperty("TicketId", ticketId);
                AIClient client = mAssistantClientService.GetAIClient();

                // Passing true puts the ticket name at the top of the first, unsplit attempt.
                string computedDescription = mTicketConversationService.GetAIResultFromActs(dataModel.Ticket, dataModel.Acts, client, dataModel.ResponseLanguage, GetDescriptionFromChatCompletions, true);

                Log.Trace("Description and solution retrieved for ticket {TicketId}, description: {Description}", ticketId, computedDescription);

                return computedDescription;
            }
            catch (TotalTokenLimitExceededException ex)
            {
                // The callback throws this before any part once the daily limit is reached.
                // GetAIResultFromActs catches only TokenRateException, so the exception ends up
                // here and the whole result is dropped, even if earlier parts succeeded.
                mAIAssistantLoggerHelperService.LogDailyTokenLimitExceeded(mTenantLogService.GetDiagnosticsLogger(), ex, (string)$"Daily token limit exceeded while getting description and solution for ticket {ticketId}");
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Other errors, such as a failure to obtain the client, also yield an empty
                // string, so callers cannot tell a failure from an empty conversation.
                mTenantLogService.GetDiagnosticsLogger().Error(ex, $"Error while getting description and solution for ticket {ticketId}", ticketId);
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs synchronously and ignores the cancellation token; the returned task is already
        /// completed.
        /// </summary>
        public Task<string> CalculateDescriptionAndSolutionAsync(TicketAssistantDataModel dataModel, CancellationToken cancellationToken)
            => Task.FromResult(CalculateDescriptionAndSolution(dataModel));

        #endregion

        #region Private methods

        /// <summary>
        /// The parameter order must match the delegate the conversation service invokes: deployment
        /// name, part text, client, response language, maximum response tokens.
        /// </summary>
        private string GetDescriptionFromChatCompletions(string model, string text, AIClient client, string responseLanguage, int maxResponseTokenCount)
        {
            // Checked before every part, so reaching the limit can stop a multi-part run midway.
            if (mAiAssistantUsageService.IsDailyLimitExceeded())
            {
                throw new TotalTokenLimitExceededException();
            }

            // Get system prompt from settings
            PromptVariables promptVariables = new PromptVariables()
            {
                ServiceLanguage = responseLanguage
            };

            string defaultSystemPrompt = mChatModelService.GetPromptWithVariables(ChatPrompt.TicketDescription, promptVariables);

            // The conversation is wrapped in start and end markers, which separate it from the
            // system instructions.
            List<object> message = new List<object>()
            {
                new { role = "system", content = defaultSystemPrompt },
                new { role = "user", content = $"--- Conversation start ---\n{text}\n--- Conversation end ---" }
            };

            (string aiResult, UsageResponse usage) = client.GetSummaryFromChatCompletions(model, new { max_tokens = maxResponseTokenCount, messages = message });

            // Usage is recorded only when the client returns it. The answer is returned either
            // way, and it may be null or empty.
            if (usage != null)
            {
                mAiAssistantUsageService.UpdateTicketDescriptionMetrics(usage);
            }

            return aiResult;
        }

        #endregion
    }
}
