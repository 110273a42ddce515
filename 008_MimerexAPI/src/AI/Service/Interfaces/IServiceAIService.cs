/*
 * Declares similarity lookups over services, a change hook whose job form carries a one-hour
 * JobExpiration, description vector updates and embedding reindexing. It also handles mean vectors
 * per service: they are computed for one service, with modelId defaulting to 0, and recalculated
 * in bulk between a previous and a new model id up to a maximum count.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Setting.Hangfire;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IServiceAIService
    {
        Task CalculateMeanVectorsAsync(int serviceId, int modelId = 0, CancellationToken cancellationToken = default);
        Task<IEnumerable<SimilarEntityResult>> GetSimilarServicesAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default);
        void OnServiceChanged(int serviceId);
        [JobExpiration(hours: 1)]
        Task OnServiceChangedJobAsync(int serviceId, CancellationToken cancellationToken = default);
        Task<bool> RecalculateMeanVectorsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);
        Task<bool> ReindexEmbeddingsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);
        Task UpdateDescriptionVectorsAsync(IEnumerable<int> serviceIds, CancellationToken cancellationToken = default);
    }
}
