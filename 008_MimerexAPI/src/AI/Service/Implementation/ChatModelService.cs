/*
 * Keeps exactly one chat model enabled and serves its deployment name and its prompt texts.
 * Deployment names and prompts are read through a local ten-minute cache. SaveModelAsync switches
 * the enabled model inside a transaction and then clears every cached key. A new model receives a
 * copy of the prompts of the model it replaces. GetPromptWithVariables builds on GetPromptText and
 * fills user and language placeholders.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Implementation
{
    internal class ChatModelService : ServiceBase, IChatModelService
    {
        private readonly IChatModelRepository repo;
        private readonly IDbContext dboContext;

        public ChatModelService(IChatModelRepository chatModelRepository, IDbContext dbContext)
        {
            repo = chatModelRepository;
            dboContext = dbContext;
        }

        /// <summary>
        /// Falls back to ModelName when DeploymentName is empty. Returns null, with a warning, when
        /// no model is enabled.
        /// </summary>
        public string GetDeploymentName()
        {
            Log.Trace("");
            return CacheUtil.GetOrCreateCachedItem("ChatModel_DeploymentName", () =>
            {
                Common.Model.Database.ChatModel enabledModel = repo.GetEnabled();
                if (enabledModel == null)
                {
                    Log.Warn("No enabled ChatModel found");
                    return null;
                }
                else if (string.IsNullOrEmpty(enabledModel.DeploymentName))
                {
                    return enabledModel.ModelName;
                }
                return enabledModel.DeploymentName;
            },
            TimeSpan.FromMinutes(10),
            cacheFlags: CacheUtil.SpecialCacheFlags.LocalOnly);
        }

        public Common.Model.Database.ChatModel GetEnabledModel()
        {
            return repo.GetEnabled();
        }

        /// <summary>
        /// Disables every other enabled model, then enables or creates the named one, all in one
        /// transaction. For example, with A enabled and B disabled, saving "C" disables A, creates
        /// C as enabled and copies A's prompts to C.
        /// </summary>
        public async Task SaveModelAsync(string modelName, string deploymentName, CancellationToken cancellationToken)
        {
            using (IConnectionScope connection = dboContext.GetScope())
            {
                connection.BeginTransaction();
                var models = repo.GetAll().ToList();
                // The prompt source is the enabled model, or the first model when none is enabled.
                // It is chosen before the loop below disables anything.
                var enabledModel = models.FirstOrDefault(m => m.IsEnabled)
                    ?? models.FirstOrDefault();
                var modelToEnable = models.FirstOrDefault(m => m.ModelName == modelName);

                // When the named model is new, modelToEnable?.Id is null, so every enabled model
                // is disabled.
                foreach (var model in models)
                {
                    if (model.IsEnabled
                        && model.Id != modelToEnable?.Id)
                    {
                        await repo.SetEnabledAsync(model.Id, false, cancellationToken);
                    }
                }

                if (modelToEnable == null)
                {
                    modelToEnable = new Common.Model.Database.ChatModel()
                    {
                        ModelName = modelName,
                        DeploymentName = deploymentName,
                        IsEnabled = true,
                    };
                    var id = await repo.CreateAsync(modelToEnable);
                    if (modelToEnable.Id != id)
                        modelToEnable.Id = id;
                    // Prompts are copied only when at least one model existed before, so a first
                    // model starts without prompts.
                    if (enabledModel != null)
                        await repo.CopyPromptsAsync(enabledModel.Id, modelToEnable.Id, cancellationToken);
                }
                else
                {
                    // An existing model is re-enabled with the new deployment name, and its
                    // prompts are kept as they are.
                    modelToEnable.IsEnabled = true;
                    modelToEnable.DeploymentName = deploymentName;
                    await repo.UpdateAsync(modelToEnable);
                }

                connection.CommitTransaction();
                ClearCache();
            }
        }

        /// <summary>
        /// Each prompt is cached under its own key, built from the enum's integer value.
        /// </summary>
        public string GetPromptText(ChatPrompt chatPrompt)
        {
            Log.Trace("{ChatPrompt}", chatPrompt);
            return CacheUtil.GetOrCreateCachedItem($"ChatModel_PromptText_{(int)chatPrompt}", () =>
            {
                return repo.GetPromptText((int)chatPrompt);
            },
            TimeSpan.FromMinutes(10),
            cacheFlags: CacheUtil.SpecialCacheFlags.LocalOnly);
        }

        /// <summary>
        /// When variables is null, the stored text is returned unchanged, placeholders included.
        /// </summary>
        public string GetPromptWithVariables(ChatPrompt chatPrompt, PromptVariables variables)
        {
            Log.Trace("{ChatPrompt}", chatPrompt);
            var prompt = GetPromptText(chatPrompt);
            if (variables == null)
                return prompt;

            // Every placeholder occurrence is replaced. A null variable becomes an empty string,
            // so with UserName null the "[$UserName$]" marker is removed.
            return prompt
                .Replace("[$UserName$]", variables.UserName ?? string.Empty)
                .Replace("[$UserOrganization$]", variables.UserOrganization ?? string.Empty)
                .Replace("[$UserDepartment$]", variables.UserDepartment ?? string.Empty)
                .Replace("[$UserWorkPosition$]", variables.UserWorkPosition ?? string.Empty)
                .Replace("[$UserLanguage$]", variables.UserLanguage ?? string.Empty)
                .Replace("[$ServiceLanguage$]", variables.ServiceLanguage ?? string.Empty)
                ;
        }

        /// <summary>
        /// Walks all ChatPrompt values so that every prompt key is removed along with the
        /// deployment name.
        /// </summary>
        private void ClearCache()
        {
            CacheUtil.RemoveItem("ChatModel_DeploymentName");
            foreach (ChatPrompt chatPrompt in Enum.GetValues<ChatPrompt>())
            {
                CacheUtil.RemoveItem($"ChatModel_PromptText_{(int)chatPrompt}");
            }
        }
    }
}
