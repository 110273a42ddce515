/*
 * Hands out the AI clients, one as AIClient and one through the IAIClient interface. It also tests
 * a chat or an embedding connection from a model name, a deployment name, an Azure URL and a key
 * passed in as arguments, and each test returns a string.
 */
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.Common.Model;
using Azure.AI.OpenAI;
using NLog;
using OpenAI;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IAssistantClientService 
    {
        AIClient GetAIClient();
        IAIClient GetFoundryAIClient();
        Task<string> TestChatConnectionAsync(string chatModelName, string chatDeploymentName, string azureUrl, string azureKey, CancellationToken cancellationToken);
        Task<string> TestEmbeddingConnectionAsync(string embeddingsModelName, string embeddingsDeploymentName, string azureUrl, string azureKey, CancellationToken cancellationToken);
    }
}
