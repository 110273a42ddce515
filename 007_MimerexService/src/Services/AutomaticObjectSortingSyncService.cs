/*
 * Exposes one semaphore with a single slot, letting one caller proceed at a time.
 */
using System.Threading;

namespace Mimerex.Service.Services
{
    public class AutomaticObjectSortingSyncService
    {
        public SemaphoreSlim Semaphore { get; } = new(1, 1);
    }
}
