using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Interface for settings validation and correction service.
    /// </summary>
    public interface ICheckSettingsService
    {
        /// <summary>
        /// Runs all validation checks on tenant settings.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task RunAll(CancellationToken cancellationToken);
    }
}
