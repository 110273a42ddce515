/*
 * Vector search and indexing for knowledge articles: similar-article and similar-chunk queries, a
 * change handler plus an async job form, chunk reindexing from one embedding model id to another,
 * and bulk article updates.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Setting.Hangfire;

namespace Mimerex.API.AI.Service
{
    public interface IArticleAIService
    {
        /// <summary>
        /// personId defaults to 0 and count to 5, and similarityPercent is optional and null unless
        /// given.
        /// </summary>
        Task<IEnumerable<SimilarChunkResult>> GetSimilarArticleChunksAsync(string text, int personId = 0, int count = 5, 
            double? similarityPercent = null, CancellationToken cancellationToken = default);

        Task<IEnumerable<SimilarEntityResult>> GetSimilarArticlesAsync(string text, int personId = 0, int count = 5, 
            double? similarityPercent = null, CancellationToken cancellationToken = default);

        void OnArticleChange(int articleId);
        /// <summary>
        /// Carries the JobExpiration attribute from the project's Hangfire namespace, unlike the
        /// synchronous OnArticleChange above.
        /// </summary>
        [JobExpiration(1)]
        Task OnArticleChangeJobAsync(int articleId, CancellationToken cancellationToken = default);

        Task<bool> ReindexChunksAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);

        Task<int> UpdateArticlesAsync(IEnumerable<int> articleIds, DateTime endTime, CancellationToken cancellationToken = default);
        /// <summary>
        /// The only synchronous search here. It returns KnowledgeTile items rather than similarity
        /// results and takes no similarity threshold or cancellation token.
        /// </summary>
        List<KnowledgeTile> GetSimilarKnowledgeArticles(string text, int personId = 0, int count = 5);
    }
}
