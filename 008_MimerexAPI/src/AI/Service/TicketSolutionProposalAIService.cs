/*
 * Builds an AI solution proposal for a ticket from a message's text and stores it.
 * UpdateSolutionProposal stops early when the feature is off or the message has no text after HTML
 * stripping. It returns the stored proposal unless force is set. Otherwise it asks the chat model
 * through GetSolutionProposal and writes the answer back through the entity info repository.
 * Errors and the daily token limit are logged and give an empty string.
 */
using Mimerex.API.AI.Exceptions;
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.AI.Utils;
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
    internal class TicketSolutionProposalAIService : ServiceBase, ITicketSolutionProposalAIService
    {
        private ITenantLogService mTenantLogService;
        private IAIAssistantUsageService mAiAssistantUsageService;
        private IEntityInfoRepository mEntityInfoRepository;
        private IAssistantClientService mAssistantClientService;
        private IAIAssistantLoggerHelperService mAIAssistantLoggerHelperService;
        private IChatModelService mChatModelService;

        public TicketSolutionProposalAIService
        (
            ITenantLogService tenantLogService,
            IAIAssistantUsageService aiAssistantUsageService,
            IEntityInfoRepository entityInfoRepository,
            IAssistantClientService assistantClientService,
            IAIAssistantLoggerHelperService aIAssistantLoggerHelperService,
            IChatModelService chatModelService
        )
        {
            mTenantLogService = tenantLogService;
            mAiAssistantUsageService = aiAssistantUsageService;
            mEntityInfoRepository = entityInfoRepository;
            mAssistantClientService = assistantClientService;
            mAIAssistantLoggerHelperService = aIAssistantLoggerHelperService;
            mChatModelService = chatModelService;
        }

        #region Public methods

        public string UpdateSolutionProposal(TicketAssistantDataModel dataModel, string message, bool force = false)
        {
            int ticketId = dataModel.Ticket.iHdTicketId;

            Log.Trace("{TicketId}", ticketId);

            // With the feature off, nothing is read, requested or stored.
            if (!dataModel.Activation.ShowSolutionProposal)
            {
                return string.Empty;
            }

            try
            {
                // The message is stripped with the flag set to true, the same flag the
                // conversation service uses for a ticket's starting act.
                string text = TextFormater.StripHtml(message, true);
                if (string.IsNullOrWhiteSpace(text))
                {
                    return string.Empty;
                }
                AIClient client = mAssistantClientService.GetAIClient();
                // The scope is pushed after the client is obtained, so log events from GetAIClient
                // carry no TicketId.
                using var ctx = ScopeContext.PushProperty("TicketId", ticketId);

                string currentSolutionProposal = mEntityInfoRepository.GetSolutionProposal(ticketId);
                // A stored proposal wins unless force is set. An empty stored value counts as
                // missing and triggers a new request.
                if (!string.IsNullOrEmpty(currentSolutionProposal) && !force)
                {
                    return currentSolutionProposal;
                }

                string solutionProposal = GetSolutionProposal(dataModel.Ticket.sHdTicket, text, client, dataModel.ResponseLanguage);
                // A null answer is stored as an empty string. Because empty counts as missing
                // above, the next call asks the model again.
                if (solutionProposal == null)
                {
                    mTenantLogService.GetDiagnosticsLogger().Error($"Error getting solution proposal for ticket {ticketId}");
                    solutionProposal = string.Empty;
                }

                // Stored even when empty, which replaces any earlier proposal when force is set.
                mEntityInfoRepository.UpdateSolutionProposal(ticketId, solutionProposal);

                return solutionProposal;
            }
            catch (TotalTokenLimitExceededException ex)
            {
                // The limit is checked before any request is sent, so in this case nothing is
                // stored.
                mAIAssistantLoggerHelperService.LogDailyTokenLimitExceeded(mTenantLogService.GetDiagnosticsLogger(), ex, (string)$"Daily token limit exceeded while updating solution proposal for ticket {ticketId}");
                return string.Empty;
            }
            catch (Exception ex)
            {
                mTenantLogService.GetDiagnosticsLogger().Error(ex, $"Error while updating solution proposal for ticket {ticketId}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs synchronously and ignores the cancellation token; the returned task is already
        /// completed.
        /// </summary>
        public Task<string> UpdateSolutionProposalAsync(TicketAssistantDataModel dataModel, string message, bool force = false, CancellationToken cancellationToken = default)
            => Task.FromResult(UpdateSolutionProposal(dataModel, message, force));

        #endregion

        #region Private methods

        /// <summary>
        /// Called with the ticket name as subject and the stripped message as body.
        /// </summary>
        private string GetSolutionProposal(string subject, string body, AIClient client, string responseLanguage)
        {
            // Checked before the request, so once the limit is reached no request is sent and no
            // usage is recorded.
            if (mAiAssistantUsageService.IsDailyLimitExceeded())
            {
                throw new TotalTokenLimitExceededException();
            }

            // Get system prompt from settings
            PromptVariables promptVariables = new PromptVariables()
            {
                ServiceLanguage = responseLanguage
            };

            string defaultSystemPrompt = mChatModelService.GetPromptWithVariables(ChatPrompt.TicketSolutionProposal, promptVariables);

            // The user turn joins subject and body with CRLF. The request uses the
            // ticket-solution-proposal system prompt and a fixed cap of 1000 response tokens
            // instead of the settings value.
            List<object> message = new List<object>()
            {
                new { role = "system", content = defaultSystemPrompt },
                new { role = "user", content = String.Format("{0}\r\n{1}", subject, body) }
            };
            (string aiResult, UsageResponse usage) = client.GetSolutionProposal(mChatModelService.GetDeploymentName(), new { max_tokens = 1000, messages = message });

            // Usage is recorded under the label "Assistant.GetSolutionProposal", with null as the
            // third argument.
            if (usage != null)
            {
                mAiAssistantUsageService.UpdateUsage(usage, "Assistant.GetSolutionProposal", null);
            }

            return aiResult;
        }

        #endregion
    }
}
