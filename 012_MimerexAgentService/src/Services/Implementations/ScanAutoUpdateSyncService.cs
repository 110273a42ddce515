/*
 * Pairs scan and auto-update in-progress flags with one lock object that callers can synchronize
 * on.
 */
namespace Mimerex.AgentService.Services.Implementations
{
    public class ScanAutoUpdateSyncService
    {
        public bool IsAutoUpdateInProgress { get; set; }
        public bool IsScanInProgress { get; set; }
        public object ConditionsLock { get; } = new();
    }
}
