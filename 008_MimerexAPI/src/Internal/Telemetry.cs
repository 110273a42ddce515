/*
 * Static async wrapper that returns the telemetry records ITelemetryService produces, via
 * ActionInvoker and the caller's cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public static class Telemetry
{
    public static async Task<IEnumerable<TelemetryData>> GetTelemetryDataAsync(CancellationToken cancellationToken)
    {
        return await ActionInvoker<ITelemetryService>.InvokeActionAsync(async (service) => await service.GetTelemetryDataAsync(cancellationToken));
    }
}
