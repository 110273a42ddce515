/*
 * Declares news lookups by similarity to a text and a change hook by news id, whose job form
 * carries a one-hour JobExpiration and takes a token. It also has reindex and batch update calls
 * that return bools. Unlike the article lookups, personId and count have no defaults here.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Setting.Hangfire;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface INewsAIService
    {
        Task<IEnumerable<SimilarEntityResult>> GetSimilarNewsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default);
        void OnNewsChanged(int newsId);
        [JobExpiration(hours: 1)]
        Task OnNewsChangedJobAsync(int newsId, CancellationToken cancellationToken = default);
        Task<bool> ReindexChunksAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);
        Task<bool> UpdateNewsAsync(IEnumerable<int> newsIds, DateTime endTime, CancellationToken cancellationToken = default);
    }
}
