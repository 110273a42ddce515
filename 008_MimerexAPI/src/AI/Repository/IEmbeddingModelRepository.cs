/*
 * Data access for EmbeddingModel records: sync and async reads of all models and of the active
 * one, async lookups by id or model name, create, update and delete, a status setter and per-model
 * entity counts.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Repository
{
    internal interface IEmbeddingModelRepository
    {
        IEnumerable<EmbeddingModel> GetAll();
        Task<IEnumerable<EmbeddingModel>> GetAllAsync(CancellationToken cancellationToken);
        Task<EmbeddingModel> GetByIdAsync(int id, CancellationToken cancellationToken);
        Task<EmbeddingModel> GetByModelNameAsync(string modelName, CancellationToken cancellationToken);
        EmbeddingModel GetActive();
        Task<EmbeddingModel> GetActiveAsync(CancellationToken cancellationToken);

#nullable enable

        Task<int> CreateAsync(EmbeddingModel embeddingModel);
        Task UpdateAsync(EmbeddingModel embeddingModel);
        Task DeleteAsync(int id, CancellationToken cancellationToken);
        /// <summary>
        /// The status here is a plain int, while IEmbeddingModelService.SetStatusAsync takes
        /// EmbeddingModelStatus, so this signature alone does not limit the value to defined enum
        /// members.
        /// </summary>
        Task SetStatusAsync(int id, int status, CancellationToken cancellationToken);
        Task<EmbeddingCounts> GetEntityCountAsync(int modelId, CancellationToken cancellationToken);
    }
}
