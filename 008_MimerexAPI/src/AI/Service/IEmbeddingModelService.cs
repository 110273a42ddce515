/*
 * Service layer over embedding models: saving and reading models, status changes, embedding
 * counts, and the reindexing lifecycle of finishing, aborting, removing a stopped run and handling
 * an aborted job.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Service
{
    public interface IEmbeddingModelService
    {
        Task SaveModelAsync(string modelName, string deploymentName, CancellationToken cancellationToken);
        string GetDeploymentName();
        Task<EmbeddingModel> GetActiveModelAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Takes the EmbeddingModelStatus enum, whereas the repository's SetStatusAsync takes an
        /// int.
        /// </summary>
        Task SetStatusAsync(int id, EmbeddingModelStatus status, CancellationToken cancellationToken);
        Task<IEnumerable<EmbeddingModel>> GetAllModelsAsync(CancellationToken cancellationToken);
        Task AbortReindexingAsync(CancellationToken cancellationToken);
        /// <summary>
        /// The only list read that is synchronous and has an opt-in cache flag, which defaults to
        /// false.
        /// </summary>
        IList<EmbeddingModel> GetEnabledModels(bool useCache = false);
        Task<EmbeddingCounts> GetEmbeddingCountsAsync(int modelId, CancellationToken cancellationToken);
        Task FinishReindexingAsync(CancellationToken cancellationToken);
        Task<bool> RemoveStoppedReindexingAsync(int modelId, CancellationToken cancellationToken);
        void OnReindexingAbortedJob(int modelId);
        int GetAbortedModelId();
    }
}
