/*
 * Vector search and embedding upkeep for objects: similar objects, similar person assets, a
 * property-change handler with an attributed async job form, embedding reindexing between models
 * and bulk vector updates.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Setting.Hangfire;

namespace Mimerex.API.AI.Service
{
    public interface IObjectAIService
    {
        Task<IEnumerable<SimilarEntityResult>> GetSimilarObjectsAsync(string text, int personId, int count, 
            double? similarityPercent = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike the article search, personId and count have no defaults here, as in
        /// GetSimilarObjectsAsync.
        /// </summary>
        Task<IEnumerable<SimilarEntityResult>> GetSimilarPersonAssetsAsync(string text, int personId, int count, 
            double? similarityPercent = null, CancellationToken cancellationToken = default);

        [JobExpiration(1)]
        Task OnObjectPropertyModifiedJobAsync(int objectId, CancellationToken cancellationToken = default);

        Task<bool> ReindexEmbeddingsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);

        void OnObjectPropertyModified(int objectId);
        /// <summary>
        /// Unlike the article and news updates, it takes no endTime, only the ids and a token.
        /// </summary>
        Task<bool> UpdateObjectsVectorsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default);
    }
}
