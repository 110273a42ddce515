/*
 * Vector work for services: mean vector calculation, similar-service search, a change handler with
 * an attributed async job form, mean vector recalculation, embedding reindexing between models,
 * and description vector updates.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Setting.Hangfire;

namespace Mimerex.API.AI.Service
{
    public interface IServiceAIService
    {
        Task CalculateMeanVectorsAsync(int serviceId, int modelId = 0, CancellationToken cancellationToken = default);

        Task<IEnumerable<SimilarEntityResult>> GetSimilarServicesAsync(string text, int personId, int count, 
            double? similarityPercent = null, CancellationToken cancellationToken = default);

        void OnServiceChanged(int serviceId);

        [JobExpiration(1)]
        Task OnServiceChangedJobAsync(int serviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same prevModelId, newModelId and maxCount parameters as ReindexEmbeddingsAsync
        /// below, and both return bool.
        /// </summary>
        Task<bool> RecalculateMeanVectorsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);
        Task<bool> ReindexEmbeddingsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);
        Task UpdateDescriptionVectorsAsync(IEnumerable<int> serviceIds, CancellationToken cancellationToken = default);
    }
}
