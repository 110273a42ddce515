/*
 * Runs a requested scan for an agent and returns it as bytes.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.AgentService.Models.RestApiModels;

namespace Mimerex.AgentService.Services;

public interface IScanService
{
    Task<byte[]> ScanAsync(ScanSettings scanSettings, AgentData agentData, CancellationToken cancellationToken);
}
