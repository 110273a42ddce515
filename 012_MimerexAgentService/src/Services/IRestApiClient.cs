/*
 * REST calls to the server: getting the agent version, downloading the installer, asking whether a
 * scan is requested, and sending scan results.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.AgentService.Models.RestApiModels;

namespace Mimerex.AgentService.Services;

public interface IRestApiClient
{
    Task<string> GetAgentVersionAsync(CancellationToken cancellationToken);

    Task<bool> GetInstallerAsync(CancellationToken cancellationToken);

    Task<ScanSettings> IsScanRequestedAsync(AgentData agentData, CancellationToken cancellationToken);

    Task<bool> SendScanAsync(string hostName, int scanId, string encodedData, CancellationToken cancellationToken);
}
