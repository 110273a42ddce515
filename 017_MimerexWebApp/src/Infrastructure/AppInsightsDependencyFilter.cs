/*
 * A telemetry processor that drops dependency items whose Type is exactly "SQL" (ordinal,
 * case-sensitive) and forwards every other item to the next processor in the chain.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using System;

namespace Mimerex.WebApp.Infrastructure
{
	public class AppInsightsDependencyFilter : ITelemetryProcessor
	{
		private readonly ITelemetryProcessor Next;
		public AppInsightsDependencyFilter(ITelemetryProcessor next) => Next = next;

		public void Process(ITelemetry item)
		{
			if (item is DependencyTelemetry dt &&
				string.Equals(dt.Type, "SQL", StringComparison.Ordinal))
			{
				return;
			}
			Next.Process(item);
		}
	}
}
