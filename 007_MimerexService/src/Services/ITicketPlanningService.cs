/*
 * Declares one asynchronous run of all work that returns a Task and takes a CancellationToken so
 * callers can stop it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services
{
    public interface ITicketPlanningService
    {
        Task RunAllAsync(CancellationToken cancellationToken);
    }
}
