using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Infrastructure
{
    /// <summary>
    /// Makes a client for the given settings, endpoint and key, so a connection can be tried with
    /// values not yet saved.
    /// </summary>
    internal class AIClientFactory : IAIClientFactory
    {
        [Obsolete("Use CreateFoundry instead. This method is retained for backward compatibility with custom applications.")]
        public AIClient Create(AssistantSettings settings, string azureUrl, string azureKey)
        {
            return new AIClient(settings, azureUrl, azureKey);
        }

        public IAIClient CreateFoundry(AssistantSettings settings, string azureUrl, string azureKey)
        {
            return new FoundryAIClient(settings, azureUrl, azureKey);
        }
    }
}
