using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Defines a service for synchronizing user portraits from Microsoft Entra ID into the Mimerex database.
    /// </summary>
    public interface IAzurePortraitSyncService
    {
        /// <summary>
        /// Determines whether user portrait synchronization from Microsoft Entra ID should be performed.
        /// </summary>
        /// <returns>
        /// <c>true</c> if portraits should be synchronized; otherwise, <c>false</c>.
        /// </returns>
        bool IsSynchronizationActive();

        /// <summary>
        /// Pulls portraits from Microsoft Entra ID and stores them; callers check
        /// IsSynchronizationActive first.
        /// </summary>
        Task SynchronizePortraitsAsync(CancellationToken cancellationToken);
    }
}
