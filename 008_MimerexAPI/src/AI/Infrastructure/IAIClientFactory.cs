/*
 * Builds an AIClient from assistant settings and an explicit endpoint URL and key.
 */
namespace Mimerex.API.AI.Infrastructure
{
    public interface IAIClientFactory
    {
        AIClient Create(Model.AssistantSettings settings, string azureUrl, string azureKey);
    }
}
