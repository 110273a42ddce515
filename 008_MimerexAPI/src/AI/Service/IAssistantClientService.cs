/*
 * Supplies an AIClient and tests chat and embedding connections. Each test takes explicit model,
 * deployment, URL and key values and returns a string.
 */
using Mimerex.API.AI.Infrastructure;

namespace Mimerex.API.AI.Service
{
    public interface IAssistantClientService
    {
        AIClient GetAIClient();
        Task<string> TestChatConnectionAsync(string chatModelName, string chatDeploymentName, 
            string azureUrl, string azureKey, CancellationToken cancellationToken);
        Task<string> TestEmbeddingConnectionAsync(string embeddingsModelName, string embeddingsDeploymentName, 
            string azureUrl, string azureKey, CancellationToken cancellationToken);
    }
}
