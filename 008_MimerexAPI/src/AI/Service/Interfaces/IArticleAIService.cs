/*
 * Declares article lookups by similarity to a text, returned as knowledge tiles, chunk results or
 * entity results, plus a hook for a changed article and batch update and reindex calls. The
 * lookups default personId to 0 and count to 5, and the two async ones also take an optional
 * similarityPercent that is null by default.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model;
using Mimerex.API.Setting.Hangfire;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IArticleAIService
    {
        List<KnowledgeTile> GetSimilarKnowledgeArticles(string text, int personId = 0, int count = 5);
        Task<IEnumerable<SimilarChunkResult>> GetSimilarArticleChunksAsync(string text, int personId = 0, int count = 5, double? similarityPercent = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<SimilarEntityResult>> GetSimilarArticlesAsync(string text, int personId = 0, int count = 5, double? similarityPercent = null, CancellationToken cancellationToken = default);
        void OnArticleChange(int articleId);
        /// <summary>
        /// Of the two change-hook forms, only the job form carries the one-hour JobExpiration
        /// attribute and takes a cancellation token.
        /// </summary>
        [JobExpiration(hours: 1)]
        Task OnArticleChangeJobAsync(int articleId, CancellationToken cancellationToken = default);
        Task<int> UpdateArticlesAsync(IEnumerable<int> articleIds, DateTime endTime, CancellationToken cancellationToken = default);
        Task<bool> ReindexChunksAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);
    }
}
