/*
 * Two asset-assignment runs, automatic sending and user confirmation, each started and cancelled
 * independently.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IAssetAssignmentService
    {
        Task RunAutoSendAsync(CancellationToken cancellationToken);
        Task RunUserConfirmAsync(CancellationToken cancellationToken);
    }
}
