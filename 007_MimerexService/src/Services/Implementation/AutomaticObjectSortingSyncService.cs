/*
 * Holds one shared semaphore that admits a single holder at a time.
 */
using System.Threading;

namespace Mimerex.Service.Services.Implementation;

public class AutomaticObjectSortingSyncService
{
	public SemaphoreSlim Semaphore { get; } = new SemaphoreSlim(1, 1);
}
