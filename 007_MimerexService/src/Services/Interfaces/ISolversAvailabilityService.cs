/*
 * Two independent solver-availability runs, one for automatic replies and one for calendars and
 * shifts, each cancellable.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface ISolversAvailabilityService
    {
        Task RunAutoRepliesAsync(CancellationToken cancellationToken);
        Task RunCalendarsShiftsAsync(CancellationToken cancellationToken);
    }
}
