/*
 * A single cancellable RunAllAsync entry point for database log retention.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IDatabaseLogRetentionService
    {
        Task RunAllAsync(CancellationToken cancellationToken);
    }
}
