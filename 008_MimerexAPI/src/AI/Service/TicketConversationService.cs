/*
 * Turns a ticket's acts into plain-text conversation parts and runs a caller-supplied AI function
 * over each part, joining the non-empty answers line by line. GetAIResultFromActs first sends the
 * whole conversation as one part. Each time the AI function throws TokenRateException, it rebuilds
 * the text with twice as many parts and tries again, up to eight parts. GetConversationTexts does
 * the splitting: it strips HTML from each act and heads it with the act's sender. The deployment
 * name and the response token limit are passed to the AI function for every part.
 */
using Mimerex.API.AI.Exceptions;
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.AI.Utils;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.AI.Service.Interfaces;

namespace Mimerex.API.AI.Service
{
    internal class TicketConversationService : ServiceBase, ITicketConversationService
    {
        private ITenantLogService mTenantLogService;
        private IAssistantSettingsRepository mAssistantSettingsRepository;
        private IChatModelService mChatModelService;

        public TicketConversationService
        (
            ITenantLogService tenantLogService,
            IAssistantSettingsRepository assistantSettingsRepository,
            IChatModelService chatModelService
        )
        {
            mTenantLogService = tenantLogService;
            mAssistantSettingsRepository = assistantSettingsRepository;
            mChatModelService = chatModelService;
        }

        // Attempts with the text split into 1, 2, 4 and 8 parts.
        public string GetAIResultFromActs(tHdTicket ticket, IEnumerable<tAct> acts, AIClient client, string responseLanguage, Func<string, string, AIClient, string, int, string> aiComputationFunction, bool addTicketName = false)
        {
            // Doubles after each token-rate failure: 1, 2, 4, 8, then 16 ends the loop. If the
            // 8-part attempt also fails, the method returns whatever that attempt appended before
            // the exception.
            int chunkCount = 1;
            StringBuilder result = new StringBuilder();
            // Settings are read once, so every attempt and every part uses the same maximum
            // response token count.
            AssistantSettings settings = mAssistantSettingsRepository.Get();

            // The ticket name is added only on the single-part attempt, so split retries carry
            // acts only.
            while (chunkCount <= 8)
            {
                // Get text chunks
                IList<string> conversationTexts = GetConversationTexts(ticket, acts, chunkCount, addTicketName && chunkCount == 1);
                // An empty list means no act had text after stripping and no ticket name was
                // added, so no AI call is made.
                if (conversationTexts.Count == 0)
                {
                    return string.Empty;
                }

                int textLength = 0;
                try
                {
                    // Each attempt starts from an empty builder, so answers from an aborted
                    // attempt never mix with the retry. Parts already answered in a failed attempt
                    // are sent again.
                    result.Clear();
                    foreach (string text in conversationTexts)
                    {
                        // Keeps the length of the part being sent, so the warning shows the size
                        // that hit the rate limit.
                        textLength = text.Length;
                        string aiResult = aiComputationFunction.Invoke(mChatModelService.GetDeploymentName(), text, client, responseLanguage, settings.MaxResponseTokenCount);
                        // An empty answer is logged and the remaining parts are still processed,
                        // so the result can lack some parts.
                        if (!string.IsNullOrEmpty(aiResult))
                        {
                            result.AppendLine(aiResult);
                        }
                        else
                        {
                            mTenantLogService.GetDiagnosticsLogger().Error("Error getting AI data from ticket conversation for ticket {ticketId}", ticket.iHdTicketId);
                        }
                    }
                    // Reached only when every part finished without TokenRateException. Any other
                    // exception passes to the caller.
                    break;
                }
                catch (TokenRateException ex)
                {
                    mTenantLogService.GetDiagnosticsLogger().Warn(ex, $"Error getting AI data from ticket conversation for ticket {{ticketId}}, {{textLength}}, {{chunkCount}}", ticket.iHdTicketId, textLength, chunkCount);
                    chunkCount *= 2;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Groups the non-empty acts into consecutive parts of chunkSize acts each, so there are at
        /// most chunkCount parts.
        /// </summary>
        private IList<string> GetConversationTexts(tHdTicket ticket, IEnumerable<tAct> acts, int chunkCount, bool addTicketName)
        {
            List<string> result = new List<string>();
            StringBuilder textBuilder = new StringBuilder();
            bool isContentEmpty = true;
            // Example: 10 acts with chunkCount 4 give chunkSize ceil(2.5) = 3, so the parts hold
            // 3, 3, 3 and 1 acts. With chunkCount 8 the size is 2, and only 5 parts result. The
            // size counts all acts, but only acts with text advance index, so skipped acts can
            // mean fewer parts.
            int chunkSize = (int)Math.Ceiling((double)acts.Count() / chunkCount);
            // With no acts the size would be 0, which would make the modulo below divide by zero.
            if (chunkSize < 1)
            {
                chunkSize = 1;
            }
            if (addTicketName)
            {
                textBuilder.AppendLine($"Ticket name: {ticket.sHdTicket}");
            }
            int index = 0;
            foreach (tAct act in acts)
            {
                // The ticket's starting act is stripped with a different flag than the other acts.
                bool isStartingAct = ticket.liHdTicketStartingActId == act.iActId;
                string stripedHtml = TextFormater.StripHtml(act.ActHtml, isStartingAct);
                if (string.IsNullOrWhiteSpace(stripedHtml))
                {
                    continue;
                }
                // Inserts a blank line between acts in the same part, but never before the first
                // act of a part.
                if(!isContentEmpty)
                {
                    textBuilder.AppendLine();
                }
                textBuilder.Append("=== ");
                textBuilder.Append(act.sActFrom);
                textBuilder.AppendLine(" ===");
                textBuilder.AppendLine(stripedHtml);
                isContentEmpty = false;
                index++;
                // Closes a part after every chunkSize-th non-empty act and starts the next one
                // empty.
                if(index % chunkSize == 0)
                {
                    result.Add(textBuilder.ToString());
                    textBuilder.Clear();
                    isContentEmpty = true;
                }
            }
            // Leftover acts form the final part. When no act has text, this part holds only the
            // ticket name.
            if (textBuilder.Length > 0)
            {
                result.Add(textBuilder.ToString());
            }
            return result;
        }
    }
}
