/*
 * Collects telemetry data asynchronously as a sequence of TelemetryData items.
 */
using Mimerex.API.Common.Model;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface ITelemetryService
{
    Task<IEnumerable<TelemetryData>> GetTelemetryDataAsync(CancellationToken cancellationToken);
}
