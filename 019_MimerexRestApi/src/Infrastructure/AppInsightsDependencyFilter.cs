/*
 * Drops Application Insights dependency telemetry whose type is exactly "SQL" and hands every
 * other item to the next processor, so SQL calls never reach later processors or the channel.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Mimerex.RestApi.Infrastructure;

public class AppInsightsDependencyFilter : ITelemetryProcessor
{
    private readonly ITelemetryProcessor Next;

    public AppInsightsDependencyFilter(ITelemetryProcessor next)
    {
        Next = next;
    }

    public void Process(ITelemetry item)
    {
        if (item is DependencyTelemetry dependency &&
            dependency.Type == "SQL")
        {
            return;
        }

        Next.Process(item);
    }
}
