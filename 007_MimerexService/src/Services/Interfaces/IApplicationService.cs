using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Defines a service for managing application-related operations, including synchronization from Intune.
    /// </summary>
    public interface IApplicationService
    {
        /// <summary>
        /// Imports applications from Intune.
        /// </summary>
        Task SyncApps(CancellationToken cancellationToken);
    }
}
