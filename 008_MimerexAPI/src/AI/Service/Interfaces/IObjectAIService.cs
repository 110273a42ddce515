/*
 * Declares lookups by similarity to a text for objects and for person assets, and a hook for a
 * modified object property whose job form carries a one-hour JobExpiration. It also has a call
 * that reindexes embeddings between two model ids and one that updates vectors for a set of
 * objects.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Setting.Hangfire;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IObjectAIService
    {
        Task<IEnumerable<SimilarEntityResult>> GetSimilarObjectsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<SimilarEntityResult>> GetSimilarPersonAssetsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default);
        void OnObjectPropertyModified(int objectId);
        [JobExpiration(hours: 1)]
        Task OnObjectPropertyModifiedJobAsync(int objectId, CancellationToken cancellationToken = default);
        Task<bool> ReindexEmbeddingsAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default);
        Task<bool> UpdateObjectsVectorsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default);
    }
}
