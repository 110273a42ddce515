/*
 * Loads and saves agent state and updates it from command-line parameters.
 */
using Mimerex.AgentService.Models;
using Mimerex.AgentService.Utils;

namespace Mimerex.AgentService.Services;

public interface IAgentDataService
{
    AgentStateModel GetState();
    void SaveState(AgentStateModel state);
    void UpdateDataFromCmdLineParameters(CmdLine cmd);
}
