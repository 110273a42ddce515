/*
 * Vector search and indexing for news: a similar-news query, a change handler plus an attributed
 * async job form, chunk reindexing between embedding models and bulk news updates.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Setting.Hangfire;

namespace Mimerex.API.AI.Service
{
    public interface INewsAIService
    {
        Task<IEnumerable<SimilarEntityResult>> GetSimilarNewsAsync(string text, int personId, int count, 
            double? similarityPercent = null, CancellationToken cancellationToken = default);

        void OnNewsChanged(int newsId);
        [JobExpiration(1)]
        Task OnNewsChangedJobAsync(int newsId, CancellationToken cancellationToken = default);

        Task<bool> ReindexChunksAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns bool, whereas IArticleAIService.UpdateArticlesAsync returns an int from the same
        /// kind of parameters.
        /// </summary>
        Task<bool> UpdateNewsAsync(IEnumerable<int> newsIds, DateTime endTime, CancellationToken cancellationToken = default);
    }
}
