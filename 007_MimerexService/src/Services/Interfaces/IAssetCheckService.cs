/*
 * A single cancellable entry point that runs the asset check.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IAssetCheckService
    {
        Task RunAssetCheckAsync(CancellationToken cancellationToken);
    }
}
