/*
 * Manages the chat model the assistant uses: which stored model is enabled, its deployment name
 * and its prompt texts. Reads go through CacheUtil as ten-minute LocalOnly entries whose keys
 * start with "ChatModel". SaveModelAsync changes the enabled model inside a database transaction
 * and then removes those same keys, so the next reads reload from the repository.
 * GetPromptWithVariables builds on GetPromptText and fills user placeholders into the cached
 * template.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using static Mimerex.API.Utils.CacheUtil;

namespace Mimerex.API.AI.Service;
class ChatModelService : ServiceBase,    IChatModelService
{
    private readonly IChatModelRepository ChatModelRepository;
    private readonly IDbContext DbContext;

    public ChatModelService(IChatModelRepository chatModelRepository, IDbContext dbContext)
    {
        ChatModelRepository = chatModelRepository;
        DbContext = dbContext;
    }

    public string GetDeploymentName()
    {
        Log.Trace("");
        return CacheUtil.GetOrCreateCachedItem(nameof(ChatModel) + "_DeploymentName", () =>
        {
            var chatModel = ChatModelRepository.GetEnabled();
            if (chatModel == null)
            {
                Log.Warn("No enabled ChatModel found");
                return null;
            }
            // An empty or null DeploymentName falls back to the model name. For example, ModelName
            // "gpt-4o" with DeploymentName "" yields "gpt-4o".
            return string.IsNullOrEmpty(chatModel.DeploymentName) ? chatModel.ModelName : chatModel.DeploymentName;
        }, TimeSpan.FromMinutes(10), SpecialCacheFlags.LocalOnly);
    }

    public ChatModel GetEnabledModel()
    {
        return ChatModelRepository.GetEnabled();
    }

    public async Task SaveModelAsync(string modelName, string deploymentName, CancellationToken cancellationToken)
    {
        using (var scope = DbContext.GetScope())
        {
            scope.BeginTransaction();

            var models = ChatModelRepository.GetAll().ToList();
            // This is captured before anything changes: the enabled model, or the first stored one
            // when none is enabled. A newly created model copies its prompts from it.
            var enabledModel = models.FirstOrDefault(m => m.IsEnabled) ?? models.FirstOrDefault();
            // Matching is by exact ModelName, and with duplicate names the first match is the one
            // enabled.
            var modelToEnable = models.FirstOrDefault(m => m.ModelName == modelName);
            foreach (var model in models)
            {
                // Disables every enabled model except the target, so only the target is enabled
                // after the commit.
                if(model.IsEnabled && model.Id != modelToEnable?.Id)
                {
                    await ChatModelRepository.SetEnabledAsync(model.Id, false, cancellationToken);
                }
            }
            if (modelToEnable == null)
            {
                modelToEnable = new ChatModel { ModelName = modelName, DeploymentName = deploymentName, IsEnabled = true };
                // The id returned by CreateAsync is needed before prompts can be copied to the new
                // model.
                modelToEnable.Id = await ChatModelRepository.CreateAsync(modelToEnable);

                if(enabledModel != null)
                {
                    await ChatModelRepository.CopyPromptsAsync(enabledModel.Id, modelToEnable.Id, cancellationToken);
                }
            }
            else
            {
                modelToEnable.IsEnabled = true;
                modelToEnable.DeploymentName = deploymentName;
                await ChatModelRepository.UpdateAsync(modelToEnable);
            }
            // Cache keys are removed after the commit so the next cached reads load the committed
            // rows.
            scope.CommitTransaction();

            // Clear cache
            ClearCache();
        }
    }

    public string GetPromptText(ChatPrompt chatPrompt)
    {
        Log.Trace("{ChatPrompt}", chatPrompt);
        // The key uses the enum's integer value, so a prompt with value 3 is cached as
        // ChatModel_PromptText_3. ClearCache rebuilds keys in the same format, so both must change
        // together.
        return CacheUtil.GetOrCreateCachedItem(nameof(ChatModel) + $"_PromptText_{(int)chatPrompt}", () =>
        {
            return ChatModelRepository.GetPromptText((int)chatPrompt);
        }, TimeSpan.FromMinutes(10), SpecialCacheFlags.LocalOnly);
    }

    public string GetPromptWithVariables(ChatPrompt chatPrompt, PromptVariables variables)
    {
        Log.Trace("{ChatPrompt}", chatPrompt);
        string promptText = GetPromptText(chatPrompt);
        if (variables == null)
        {
            return promptText;
        }
        // Each placeholder is replaced wherever it occurs. A null variable becomes an empty string
        // rather than leaving the placeholder in the text.
        return promptText
                .Replace("[$UserName$]", variables.UserName ?? string.Empty)
                .Replace("[$UserOrganization$]", variables.UserOrganization ?? string.Empty)
                .Replace("[$UserDepartment$]", variables.UserDepartment ?? string.Empty)
                .Replace("[$UserWorkPosition$]", variables.UserWorkPosition ?? string.Empty)
                .Replace("[$UserLanguage$]", variables.UserLanguage ?? string.Empty)
                .Replace("[$ServiceLanguage$]", variables.ServiceLanguage ?? string.Empty);
    }

    private void ClearCache()
    {
        CacheUtil.RemoveItem(nameof(ChatModel) + "_DeploymentName");

        // Removes one prompt key per ChatPrompt value, so a new enum member is covered without
        // changing this method.
        var promptValues = Enum.GetValues<ChatPrompt>();
        foreach (var prompt in promptValues)
        {
            CacheUtil.RemoveItem(nameof(ChatModel) + $"_PromptText_{(int)prompt}");
        }
    }
}
