/*
 * Serves the chat panel for the AI agent module and keeps one last exchange per person in a cache
 * for an hour. StoreChatbotHistory writes the query, the HTML reply and the plain-text reply under
 * three keys indexed by the current person's id. GetChatbot reads them back into the panel's view
 * model and removes each one as it goes. ChatAsync forwards the conversation to the injected chat
 * service unless the daily assistant limit is reached.
 */
using Mimerex.API.AI;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common.Chatbot;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Common;
using Microsoft.AspNetCore.Mvc;
using Localization = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Controllers.Common
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AIAgent)]
    public class ChatbotController : Infrastructure.Controller
    {
        /// <summary>
        /// Three cache names, each holding a dictionary keyed by person id; StoreChatbotHistory and
        /// GetChatbot must use the same three.
        /// </summary>
        private const string ChatbotQueryKey = "ChatbotQuery";
        private const string ChatbotResponseHtmlKey = "ChatbotResponseHtml";
        private const string ChatbotResponseTextKey = "ChatbotResponseText";

        private readonly IChatService _chatService;

        public ChatbotController(IChatService chatService)
            : base("Chatbot", AppIds.SD)
        {
            _chatService = chatService;
        }

        public ActionResult GetChatbot()
        {
            string query = null;
            string responseHtml = null;
            string responseText = null;

            // The reply parts are only looked for when a query was stored, so a cached reply
            // without its query is never shown. Removing each entry after reading means a stored
            // exchange is handed to one panel load only.
            if (CacheUtil.TryGetCachedDictionaryItem<int, string>(ChatbotQueryKey, PersonPrincipal.CurrentPersonId, out string cachedQuery))
            {
                CacheUtil.RemoveCachedDictionaryItem<int, string>(ChatbotQueryKey, PersonPrincipal.CurrentPersonId, TimeSpan.FromHours(1), CacheUtil.SpecialCacheFlags.None);
                query = cachedQuery;

                if (CacheUtil.TryGetCachedDictionaryItem<int, string>(ChatbotResponseHtmlKey, PersonPrincipal.CurrentPersonId, out string cachedHtml))
                {
                    CacheUtil.RemoveCachedDictionaryItem<int, string>(ChatbotResponseHtmlKey, PersonPrincipal.CurrentPersonId, TimeSpan.FromHours(1), CacheUtil.SpecialCacheFlags.None);
                    responseHtml = cachedHtml;
                }

                if (CacheUtil.TryGetCachedDictionaryItem<int, string>(ChatbotResponseTextKey, PersonPrincipal.CurrentPersonId, out string cachedText))
                {
                    CacheUtil.RemoveCachedDictionaryItem<int, string>(ChatbotResponseTextKey, PersonPrincipal.CurrentPersonId, TimeSpan.FromHours(1), CacheUtil.SpecialCacheFlags.None);
                    responseText = cachedText;
                }
            }

            var model = new ChatbotViewModel(query, responseHtml, responseText);
            return PartialView("~/Views/SD/Portal/_Chatbot.cshtml", model);
        }

        [HttpPost]
        public ActionResult StoreChatbotHistory([FromBody] StoreChatbotHistoryRequest request)
        {
            CacheUtil.UpdateOrCreateCachedDictionaryItem<int, string>(ChatbotQueryKey, PersonPrincipal.CurrentPersonId, request.Query, TimeSpan.FromHours(1), CacheUtil.SpecialCacheFlags.None);
            // Missing reply parts are stored as empty strings, so GetChatbot finds all three
            // entries; the query is stored as sent.
            CacheUtil.UpdateOrCreateCachedDictionaryItem<int, string>(ChatbotResponseHtmlKey, PersonPrincipal.CurrentPersonId, request.ResponseHtml ?? "", TimeSpan.FromHours(1), CacheUtil.SpecialCacheFlags.None);
            CacheUtil.UpdateOrCreateCachedDictionaryItem<int, string>(ChatbotResponseTextKey, PersonPrincipal.CurrentPersonId, request.ResponseText ?? "", TimeSpan.FromHours(1), CacheUtil.SpecialCacheFlags.None);
            return Ok();
        }

        [HttpPost]
        public async Task<JsonResult> ChatAsync([FromBody] ChatRequest request, CancellationToken cancellationToken)
        {
            // When the limit is hit the chat service is not called, and the localized quota
            // message comes back in the same response shape.
            if (Assistant.IsDailyLimitExceeded())
            {
                return Json(new ChatResponse
                {
                    Text = Localization.AIServiceQuotaExceeded ?? ""
                });
            }

            // A null body becomes an empty history with debugging off.
            return Json(await _chatService.ChatAsync(PersonPrincipal.CurrentPersonId, request?.History ?? new List<ChatMessageModel>(), request?.IsDebugOn ?? false, cancellationToken));
        }
    }
}
