/*
 * Builds AI clients from assistant settings plus an Azure URL and key; Create returns the concrete
 * AIClient, while CreateFoundry returns the IAIClient abstraction.
 */
using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Infrastructure.Interfaces;

public interface IAIClientFactory
{
    [Obsolete("Use CreateFoundry instead. This method is retained for backward compatibility with custom applications.")]
    AIClient Create(AssistantSettings settings, string azureUrl, string azureKey);
    public IAIClient CreateFoundry(AssistantSettings settings, string azureUrl, string azureKey);
}
