/*
 * Manages embedding models: saving one by model and deployment name, reading the active, enabled
 * or all models, setting a model's status and counting its embeddings. It also steers reindexing
 * through abort, finish and removal of a stopped run. Besides GetDeploymentName and
 * GetEnabledModels, only the aborted-job hook and GetAbortedModelId are synchronous.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IEmbeddingModelService
    {
        Task SaveModelAsync(string modelName, string deploymentName, CancellationToken cancellationToken);
        string GetDeploymentName();
        Task<EmbeddingModel> GetActiveModelAsync(CancellationToken cancellationToken);
        Task SetStatusAsync(int id, EmbeddingModelStatus status, CancellationToken cancellationToken);
        Task<IEnumerable<EmbeddingModel>> GetAllModelsAsync(CancellationToken cancellationToken);
        Task AbortReindexingAsync(CancellationToken cancellationToken);
        IList<EmbeddingModel> GetEnabledModels(bool useCache = false);
        Task<EmbeddingCounts> GetEmbeddingCountsAsync(int modelId, CancellationToken cancellationToken);
        Task FinishReindexingAsync(CancellationToken cancellationToken);
        Task<bool> RemoveStoppedReindexingAsync(int modelId, CancellationToken cancellationToken);
        void OnReindexingAbortedJob(int modelId);
        int GetAbortedModelId();
    }
}
