/*
 * Runs every ticket planning job by awaiting TicketPlanning.RunAllAsync, passing the caller's
 * cancellation token through so the jobs can be stopped early.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Internal;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    /// <inheritdoc cref="ITicketPlanningService"/>
    public class TicketPlanningService : ServiceBase, ITicketPlanningService
    {
        public TicketPlanningService(ILogger<TicketPlanningService> logger) : base(logger)
        {
        }

        /// <inheritdoc/>
        public async Task RunAllAsync(CancellationToken cancellationToken)
        {
            await TicketPlanning.RunAllAsync(cancellationToken);
        }
    }
}
