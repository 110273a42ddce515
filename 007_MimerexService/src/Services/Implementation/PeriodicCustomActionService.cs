/*
 * Runs the periodic custom actions defined through CustomApps in a single synchronous call, with
 * no extra logic here.
 */
using Microsoft.Extensions.Logging;
using Mimerex.API.SD;

namespace Mimerex.Service.Services.Implementation
{
    /// <inheritdoc cref="IPeriodicCustomActionService"/>
    public class PeriodicCustomActionService : ServiceBase, IPeriodicCustomActionService
    {
        public PeriodicCustomActionService(ILogger<PeriodicCustomActionService> logger) : base(logger) { }

        public void RunPeriodicCustomActions()
        {
            CustomApps.RunPeriodicCustomActions();
        }
    }
}
