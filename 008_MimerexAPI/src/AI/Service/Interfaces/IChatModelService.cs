/*
 * Saves a chat model by model name and deployment name, and reads back the enabled model and the
 * deployment name. It also turns a ChatPrompt into text, either plainly or with PromptVariables
 * filled in.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IChatModelService
    {
        Task SaveModelAsync(string modelName, string deploymentName, CancellationToken cancellationToken);
        string GetDeploymentName();
        ChatModel GetEnabledModel();
        string GetPromptText(ChatPrompt chatPrompt);
        string GetPromptWithVariables(ChatPrompt chatPrompt, PromptVariables variables);
    }
}
