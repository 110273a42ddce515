/*
 * Reads registry data into the shared ScanState.
 */
using Mimerex.AgentService.Models.Scan;

namespace Mimerex.AgentService.Services;

public interface IRegistryService
{
    void ScanRegistry(ScanState scanState);
}
