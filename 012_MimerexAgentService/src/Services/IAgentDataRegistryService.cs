/*
 * Reads agent state from the registry and purges stale registry data.
 */
using Mimerex.AgentService.Models;

namespace Mimerex.AgentService.Services;

public interface IAgentDataRegistryService
{
    AgentStateModel GetStateFromRegistry();
    void PurgeStaleRegistryDataIfPresent();
}
