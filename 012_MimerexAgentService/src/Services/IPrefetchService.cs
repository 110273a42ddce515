/*
 * Records program usage into the shared ScanState.
 */
using Mimerex.AgentService.Models.Scan;

namespace Mimerex.AgentService.Services;

public interface IPrefetchService
{
    void ScanProductUsage(ScanState scanState);
}
