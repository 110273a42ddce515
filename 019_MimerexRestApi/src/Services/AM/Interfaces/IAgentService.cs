using Mimerex.RestApi.Models.AM;

namespace Mimerex.RestApi.Services.AM.Interfaces;

/// <summary>
/// Inventory agent versioning, installation, scheduling and scan ingestion.
/// </summary>
public interface IAgentService
{
    /// <summary>
    /// Function return actual version of agent
    /// </summary>
    Agent GetVersion();
    
    /// <summary>
    /// Function return agent installer
    /// </summary>
    AgentInstaller GetInstaller();
    
    /// <summary>
    /// Function calculate next scheduled scan
    /// </summary>
    Task<AgentNextScheduledScan> GetNextScheduledScanAsync(AgentData agentData, CancellationToken cancellationToken);

    /// <summary>
    /// Process MimerexAgent scan
    /// </summary>
    Task ProcessAgentScanAsync(AgentScan agentScan, CancellationToken cancellationToken);
}
