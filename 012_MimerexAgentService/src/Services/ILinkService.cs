/*
 * Scans links asynchronously into the shared ScanState.
 */
using System.Threading;
using Mimerex.AgentService.Models.Scan;

namespace Mimerex.AgentService.Services;

public interface ILinkService
{
    System.Threading.Tasks.Task ScanLinksAsync(ScanState scanState, CancellationToken cancellationToken);
}
