/*
 * Runs a sort of all objects through the sorting service on a cron schedule with a random minute
 * and second "0", while holding the semaphore of the sorting sync service. The specific-objects
 * task takes the same semaphore, so when both tasks get the same sync service instance their sort
 * runs can only overlap as far as the semaphore's count allows. The task runs only when object
 * sorting is reported available.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Mimerex.Service.Services.Implementation;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks.Implementation
{
    class AutomaticObjectSortingAllObjectsTask : PeriodicAtTimeTask
    {
        readonly IAutomaticObjectSortingService automaticObjectSortingService;
        readonly AutomaticObjectSortingSyncService sortingSyncService;

        protected override string Schedule => CronUtils.GetExpressionWithRandomMinute(seconds: "0");

        public AutomaticObjectSortingAllObjectsTask(ILogger<AutomaticObjectSortingAllObjectsTask> logger,
            IActivationKeyService activationService,
            IAutomaticObjectSortingService automaticObjectSortingService,
            AutomaticObjectSortingSyncService sortingSyncService,
            IServiceScopeFactory serviceScopeFactory)
            : base(logger, serviceScopeFactory, activationService)
        {
            this.automaticObjectSortingService = automaticObjectSortingService;
            this.sortingSyncService = sortingSyncService;
        }

        public override async Task Action(CancellationToken cancellationToken)
        {
            logger.LogTrace("Starting automatic sorting of all objects.");

            // The wait sits before the try so that, if cancellation throws here, Release is never
            // called for a slot that was not taken.
            await sortingSyncService.Semaphore.WaitAsync(cancellationToken);
            try
            {
                await automaticObjectSortingService.SortAllObjectsAsync(cancellationToken);
            }
            finally
            {
                // Releasing in finally means a failed or cancelled sort does not leave the
                // specific-objects task waiting on the semaphore.
                sortingSyncService.Semaphore.Release();
            }

            logger.LogTrace("Finished automatic sorting of all objects.");
        }

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");
            return IsObjectSortingAvailable();
        }
    }
}
