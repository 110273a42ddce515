/*
 * Periodic task that asks the section service to recount solvers and requesters. It uses the same
 * CronUtils schedule arguments as UpdateFtsTask and is active only while IsSDActivated returns
 * true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.SD.Service;
using Mimerex.API.Common.Service;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    public class UserCounterTask : PeriodicAtTimeTask
    {
        private readonly ISectionService sectionService;

        /// <summary>
        /// Overrides the base class's check period with 600 seconds (ten minutes).
        /// </summary>
        protected override int CheckPeriodSeconds => 600;

        protected override string Schedule => Utils.CronUtils.GetExpressionWithRandomMinute("4", "*", "*", "*");

        public UserCounterTask(
            ILogger<UserCounterTask> logger, 
            IServiceScopeFactory serviceScopeFactory, 
            IActivationKeyService activationKeyService, 
            ISectionService sectionService)
            : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.sectionService = sectionService;
        }

        protected override bool IsActivatedCore()
        {
            logger.LogDebug("Checking activation.");
            return IsSDActivated();
        }

        /// <summary>
        /// Failures are logged and swallowed, and the synchronous recount returns a completed task,
        /// so a failed count never faults the run.
        /// </summary>
        public override Task Action(CancellationToken cancellationToken)
        {
            try
            {
                sectionService.RecountSolversAndRequesters();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error during counting users.");
            }

            return Task.CompletedTask;
        }
    }
}
