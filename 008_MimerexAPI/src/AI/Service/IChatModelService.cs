/*
 * Service layer over chat models: saving a model name with its deployment name, reading the
 * deployment name and the enabled model, and resolving prompt text, optionally with
 * PromptVariables.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Service
{
    public interface IChatModelService
    {
        Task SaveModelAsync(string modelName, string deploymentName, CancellationToken cancellationToken);
        string GetDeploymentName();
        ChatModel GetEnabledModel();

#nullable enable

        string GetPromptText(ChatPrompt chatPrompt);
        string GetPromptWithVariables(ChatPrompt chatPrompt, PromptVariables variables);
    }
}
