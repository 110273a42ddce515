/*
 * A single cancellable call that runs endpoint autodiscovery.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IEndpointsDiscoveryService
    {
        Task RunAutodiscovery(CancellationToken cancellationToken);
    }
}
