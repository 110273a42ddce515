/*
 * Manages the stored embedding models and how one is swapped for another. The Primary model serves
 * lookups, and an Active or Promoting model is a candidate while reindexing runs. Reads of the
 * deployment name and the enabled models are cached locally for ten minutes. Every method that
 * writes status or rows, except AbortReindexingAsync, ends by calling ClearCache, so the next read
 * goes back to the repository. Aborting works in two steps: statuses are set to Aborted, and a
 * Hangfire job records the aborted id in the cache. GetAbortedModelId reads that id, and
 * RemoveStoppedReindexingAsync clears it and deletes the row.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Hangfire;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AI.Service.Interfaces;

namespace Mimerex.API.AI.Service
{
    internal class EmbeddingModelService : ServiceBase, IEmbeddingModelService
    {
        private readonly IBackgroundJobService backgroundJobService;
        private readonly IEmbeddingModelRepository repo;
        /// <summary>
        /// Used only to open the connection scope that wraps the transaction in SaveModelAsync.
        /// </summary>
        private readonly IDbContext dboContext;

        public EmbeddingModelService(IBackgroundJobService backgroundJobService, IEmbeddingModelRepository embeddingModelRepository, IDbContext dbContext)
        {
            this.backgroundJobService = backgroundJobService;
            this.repo = embeddingModelRepository;
            this.dboContext = dbContext;
        }

        /// <summary>
        /// Returns the active model's DeploymentName, or its ModelName when DeploymentName is null
        /// or empty, or null when the repository has no active model. The result is cached for ten
        /// minutes, or until ClearCache runs.
        /// </summary>
        public string GetDeploymentName()
        {
            Log.Trace("");
            return CacheUtil.GetOrCreateCachedItem("EmbeddingModel_DeploymentName", () =>
            {
                EmbeddingModel activeModel = repo.GetActive();
                if (activeModel == null)
                {
                    Log.Warn("No active EmbeddingModel found");
                    return null;
                }
                else if (string.IsNullOrEmpty(activeModel.DeploymentName))
                {
                    return activeModel.ModelName;
                }
                return activeModel.DeploymentName;
            },
            TimeSpan.FromMinutes(10),
            flags: CacheUtil.SpecialCacheFlags.LocalOnly);
        }

        public async Task<IEnumerable<EmbeddingModel>> GetAllModelsAsync(CancellationToken cancellationToken)
        {
            return await repo.GetAllAsync(cancellationToken);
        }

        /// <summary>
        /// With useCache set, callers may see a list up to ten minutes old unless a write in this
        /// class has cleared the key in the meantime.
        /// </summary>
        public IList<EmbeddingModel> GetEnabledModels(bool useCache = false)
        {
            Log.Trace("{UseCache}", useCache);
            if (useCache)
            {
                return CacheUtil.GetOrCreateCachedItem("EmbeddingModel_EnabledModels", () =>
                {
                    return GetEnabledModelsInternal();
                }, TimeSpan.FromMinutes(10), flags: CacheUtil.SpecialCacheFlags.LocalOnly);
            }
            else
            {
                return GetEnabledModelsInternal();
            }
        }

        /// <summary>
        /// Enabled means Primary, Active or Promoting. Aborted models and any other status are left
        /// out.
        /// </summary>
        private List<EmbeddingModel> GetEnabledModelsInternal()
        {
            return repo.GetAll().Where(m => m.Status == (int)EmbeddingModelStatus.Primary || m.Status == (int)EmbeddingModelStatus.Active || m.Status == (int)EmbeddingModelStatus.Promoting).ToList();
        }

        public Task<EmbeddingModel> GetActiveModelAsync(CancellationToken cancellationToken)
        {
            return repo.GetActiveAsync(cancellationToken);
        }

        /// <summary>
        /// Either updates an existing row or creates a new one inside one transaction. The cache is
        /// cleared only after the commit.
        /// </summary>
        public async Task SaveModelAsync(string modelName, string deploymentName, CancellationToken cancellationToken)
        {
            using (IConnectionScope connection = dboContext.GetScope())
            {
                connection.BeginTransaction();
                var models = (await repo.GetAllAsync(cancellationToken)).ToList();
                var activeModel = models.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Primary);
                var modelToEnable = models.FirstOrDefault(m => m.ModelName == modelName);

                // activeModel and modelToEnable come from the same list, so reference equality
                // holds exactly when the named model is the current Primary. In that case only its
                // deployment name changes and it stays Primary.
                if (modelToEnable != null && activeModel == modelToEnable)
                {
                    modelToEnable.DeploymentName = deploymentName;
                    await repo.UpdateAsync(modelToEnable);
                }
                else if (modelToEnable == null)
                {
                    // An unknown model name starts as Active, which makes it a reindexing
                    // candidate rather than the Primary.
                    modelToEnable = new EmbeddingModel()
                    {
                        ModelName = modelName,
                        DeploymentName = deploymentName,
                        Status = (int)EmbeddingModelStatus.Active,
                    };
                    // The id returned by CreateAsync is written back onto the entity if the two
                    // differ.
                    var id = await repo.CreateAsync(modelToEnable);
                    if (modelToEnable.Id != id)
                        modelToEnable.Id = id;
                }
                else
                {
                    // An existing model that is not Primary, for example an Aborted one, becomes
                    // Active again with the new deployment name.
                    modelToEnable.DeploymentName = deploymentName;
                    modelToEnable.Status = (int)EmbeddingModelStatus.Active;
                    await repo.UpdateAsync(modelToEnable);
                }

                connection.CommitTransaction();
                ClearCache();
            }
        }

        public async Task SetStatusAsync(int id, EmbeddingModelStatus status, CancellationToken cancellationToken)
        {
            Log.Trace("{Id} {Status}", id, status);
            await repo.SetStatusAsync(id, (int)status, cancellationToken);
            ClearCache();
        }

        /// <summary>
        /// Marks every Active or Promoting model Aborted, then queues one background job per model
        /// to record its id.
        /// </summary>
        public async Task AbortReindexingAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            var models = (await repo.GetAllAsync(cancellationToken)).ToList();
            foreach (var model in models.Where(m => m.Status == (int)EmbeddingModelStatus.Active || m.Status == (int)EmbeddingModelStatus.Promoting))
            {
                await repo.SetStatusAsync(model.Id, (int)EmbeddingModelStatus.Aborted, cancellationToken);
                // Hangfire records the model.Id argument when the job is queued. A worker later
                // resolves IEmbeddingModelService and runs OnReindexingAbortedJob with that id.
                backgroundJobService.BackgroundJobClient.Enqueue<IEmbeddingModelService>(s => s.OnReindexingAbortedJob(model.Id));
            }
        }

        private const string AbortedModelCacheId = "EmbeddingModel_AbortedModelId";
        /// <summary>
        /// Runs as a Hangfire job and stores the aborted model id under a shared cache key. Each
        /// later abort overwrites the earlier id.
        /// </summary>
        public void OnReindexingAbortedJob(int modelId)
        {
            Log.Trace("{ModelId}", modelId);
            CacheUtil.UpdateOrCreateItem(AbortedModelCacheId, modelId, 10);
        }

        /// <summary>
        /// Ignores the boolean result of TryGetFromCache and returns whatever value the out
        /// parameter holds.
        /// </summary>
        public int GetAbortedModelId()
        {
            CacheUtil.TryGetFromCache<int>(AbortedModelCacheId, out var modelId);
            return modelId;
        }

        /// <summary>
        /// Returns false, and changes nothing, when the model is missing or its status is not
        /// Aborted. Otherwise it drops the cached aborted id, deletes the row and clears the
        /// caches.
        /// </summary>
        public async Task<bool> RemoveStoppedReindexingAsync(int modelId, CancellationToken cancellationToken)
        {
            var model = await repo.GetByIdAsync(modelId, cancellationToken);
            if (model == null || model.Status != (int)EmbeddingModelStatus.Aborted)
            {
                return false;
            }

            CacheUtil.RemoveItem(AbortedModelCacheId);
            await repo.DeleteAsync(modelId, cancellationToken);
            ClearCache();
            return true;
        }

        /// <summary>
        /// Promotes the first Active or Promoting model to Primary and deletes the previous
        /// Primary. When no candidate exists, nothing changes.
        /// </summary>
        public async Task FinishReindexingAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            var models = (await repo.GetAllAsync(cancellationToken)).ToList();
            var activeModel = models.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Primary);
            // If several candidates exist, only the first in the repository's order is promoted.
            // The others keep their status.
            var promotingModel = models.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Active || m.Status == (int)EmbeddingModelStatus.Promoting);
            if (promotingModel != null)
            {
                await repo.SetStatusAsync(promotingModel.Id, (int)EmbeddingModelStatus.Primary, cancellationToken);
                if (activeModel != null)
                {
                    // The old Primary row is deleted only after the candidate has been set to
                    // Primary.
                    await repo.DeleteAsync(activeModel.Id, cancellationToken);
                }
                ClearCache();
            }
        }

        public async Task<EmbeddingCounts> GetEmbeddingCountsAsync(int modelId, CancellationToken cancellationToken)
        {
            return await repo.GetEntityCountAsync(modelId, cancellationToken);
        }

        /// <summary>
        /// Removes both cached read keys so that GetDeploymentName and cached GetEnabledModels
        /// reload from the repository.
        /// </summary>
        private void ClearCache()
        {
            CacheUtil.RemoveItem("EmbeddingModel_DeploymentName");
            CacheUtil.RemoveItem("EmbeddingModel_EnabledModels");
        }
    }
}
