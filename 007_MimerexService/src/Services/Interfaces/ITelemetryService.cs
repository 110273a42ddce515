using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Service for sending telemetry data to the Mimerex central REST API.
    /// </summary>
    internal interface ITelemetryService
    {
        /// <summary>
        /// Sends telemetry, which is skipped when DisableTelemetry is set.
        /// </summary>
        Task SendTelemetryAsync(CancellationToken cancellationToken);
    }
}
