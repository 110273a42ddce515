/*
 * Falls into three kinds of call: reads that return a value at once (daily limit, vector
 * computation switch, settings, semantic search availability, embedding), similarity searches that
 * return the service's task as it is, without awaiting it, and the On…/Update… notifications that
 * only pass a record's id to a service. No member keeps state; every call goes through
 * ActionInvoker again with the interface it names, so two calls can reach different instances.
 */
using Mimerex.API.Utils;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service.Interfaces;

namespace Mimerex.API.AI
{
    // The static entry to the AI assistant for callers without the service container (the web
    // application's models and services, the REST API's services), in the manner of TextAnalytics:
    // each member resolves the service that does the work through ActionInvoker and hands on.
    public static class Assistant
    {
        /// <summary>
        /// Answered by IAIAssistantUsageService, the only member that uses that interface.
        /// </summary>
        public static bool IsDailyLimitExceeded()
            => ActionInvoker<IAIAssistantUsageService>.InvokeAction(service => service.IsDailyLimitExceeded());

        /// <summary>
        /// Answered by IAssistantActivationService, the only member that uses that interface.
        /// </summary>
        public static bool IsComputionOfSearchingVectorEnabled()
            => ActionInvoker<IAssistantActivationService>.InvokeAction(service => service.IsComputionOfSearchingVectorEnabled());

        /// <summary>
        /// Settings and semantic search availability both come from IAssistantSettingsService.
        /// </summary>
        public static AssistantSettings GetSettings()
            => ActionInvoker<IAssistantSettingsService>.InvokeAction(service => service.GetSettings());

        public static bool IsDbSemanticSearchAvailable()
            => ActionInvoker<IAssistantSettingsService>.InvokeAction(service => service.IsDbSemanticSearchAvailable());

        /// <summary>
        /// The caller should check success before using vector; vectorName and entityName go
        /// through unchanged and are null by default.
        /// </summary>
        public static (float[] vector, bool success) GetEmbedding(string text, string vectorName = null, string entityName = null)
            => ActionInvoker<IVectorService>.InvokeAction(service => service.GetEmbedding(text, vectorName, entityName));

        /// <summary>
        /// Only the article search has defaults for personId (0) and count (5); the news, service,
        /// ticket and requester searches must be given both.
        /// </summary>
        public static Task<IEnumerable<SimilarEntityResult>> GetSimilarArticlesAsync(string text, int personId = 0, int count = 5, double? similarityPercent = null, CancellationToken cancellationToken = default)
            => ActionInvoker<IArticleAIService>.InvokeActionAsync(service => service.GetSimilarArticlesAsync(text, personId, count, similarityPercent, cancellationToken));

        public static Task<IEnumerable<SimilarEntityResult>> GetSimilarNewsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
            => ActionInvoker<INewsAIService>.InvokeActionAsync(service => service.GetSimilarNewsAsync(text, personId, count, similarityPercent, cancellationToken));

        public static Task<IEnumerable<SimilarEntityResult>> GetSimilarServicesAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
            => ActionInvoker<IServiceAIService>.InvokeActionAsync(service => service.GetSimilarServicesAsync(text, personId, count, similarityPercent, cancellationToken));

        /// <summary>
        /// Both ticket searches go to ITicketAIService with the same arguments and differ only in
        /// the service method they call.
        /// </summary>
        public static Task<IEnumerable<SimilarEntityResult>> GetSimilarTicketsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
            => ActionInvoker<ITicketAIService>.InvokeActionAsync(service => service.GetSimilarTicketsAsync(text, personId, count, similarityPercent, cancellationToken));

        public static Task<IEnumerable<SimilarEntityResult>> GetSimilarRequestersTicketsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
            => ActionInvoker<ITicketAIService>.InvokeActionAsync(service => service.GetSimilarRequestersTicketsAsync(text, personId, count, similarityPercent, cancellationToken));

        /// <summary>
        /// The assets of the person (userId 0: every asset) most like the text, at most
        /// semanticTopK of them.
        /// </summary>
        public static Task<IEnumerable<SimilarEntityResult>> GetSimilarPersonAssetsAsync(string text, int userId, int semanticTopK, double? similarityPercent = null, CancellationToken cancellationToken = default)
            => ActionInvoker<IObjectAIService>.InvokeActionAsync(service => service.GetSimilarPersonAssetsAsync(text, userId, semanticTopK, similarityPercent, cancellationToken));

        /// <summary>
        /// ITicketAIService also receives the act notifications, so one interface serves ticket
        /// searches and ticket updates.
        /// </summary>
        public static void OnActChanged(int actId)
            => ActionInvoker<ITicketAIService>.InvokeAction(service => service.OnActChanged(actId));

        public static void OnActRemoved(int actId)
            => ActionInvoker<ITicketAIService>.InvokeAction(service => service.OnActRemoved(actId));

        /// <summary>
        /// The property names are handed on as given, without being checked or copied.
        /// </summary>
        public static void UpdateTicketOnChange(int ticketId, IEnumerable<string> properties)
            => ActionInvoker<ITicketAIService>.InvokeAction(service => service.UpdateTicketOnChange(ticketId, properties));

        public static void OnArticleChange(int articleId)
            => ActionInvoker<IArticleAIService>.InvokeAction(service => service.OnArticleChange(articleId));

        /// <summary>
        /// IObjectAIService handles both this notification and the person asset search.
        /// </summary>
        public static void OnObjectPropertyModified(int objectId)
            => ActionInvoker<IObjectAIService>.InvokeAction(service => service.OnObjectPropertyModified(objectId));

        public static void OnNewsChanged(int newsId)
            => ActionInvoker<INewsAIService>.InvokeAction(service => service.OnNewsChanged(newsId));

        /// <summary>
        /// The only member whose name differs from the service method it calls: OnServiceChange
        /// calls OnServiceChanged.
        /// </summary>
        public static void OnServiceChange(int serviceId)
            => ActionInvoker<IServiceAIService>.InvokeAction(service => service.OnServiceChanged(serviceId));
    }
}
