/*
 * Periodic task that calls the ticket service's UpdateFtsAsync on each scheduled run. The schedule
 * comes from CronUtils.GetExpressionWithRandomMinute with "4" and three "*" fields. Activation and
 * timing are handled by the PeriodicAtTimeTask base.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    public class UpdateFtsTask : PeriodicAtTimeTask
    {
        private readonly ITicketService ticketService;

        public UpdateFtsTask(
            ILogger<UpdateFtsTask> logger, 
            IServiceScopeFactory serviceScopeFactory, 
            IActivationKeyService activationKeyService,
            ITicketService ticketService):base(logger, serviceScopeFactory, activationKeyService)
        {
            this.ticketService = ticketService;
        }
                
        protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("4", "*", "*", "*");

        /// <summary>
        /// Exceptions from UpdateFtsAsync are not caught here and propagate to the caller.
        /// </summary>
        public override async Task Action(CancellationToken cancellationToken)
        {
            await ticketService.UpdateFtsAsync(cancellationToken);
        }
    }
}
