using Mimerex.RestApi.Models.AM;

namespace Mimerex.RestApi.Services.AM.Interfaces;

/// <summary>
/// Locates the computer that an agent reports for.
/// </summary>
public interface IComputerService
{
    /// <summary>
    /// Function searches for computer
    /// </summary>
    Task<int> Find(AgentData agentData, CancellationToken cancellationToken);
}
