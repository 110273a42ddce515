/*
 * Scans Store apps into the shared ScanState.
 */
using Mimerex.AgentService.Models.Scan;

namespace Mimerex.AgentService.Services;

public interface IStoreAppService
{
    void ScanStoreApps(ScanState scanState);
}
