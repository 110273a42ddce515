/*
 * Sorts the specific objects through the sorting service every five minutes, under the same
 * sync-service semaphore as the all-objects task, so each run waits while the other holds it.
 * Activation uses the same object-sorting availability check as that task. Unlike the feedback and
 * vector tasks, this task does not catch exceptions from the sort. Only the semaphore is released
 * before those exceptions leave Action.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Mimerex.Service.Services.Implementation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks.Implementation
{
    class AutomaticObjectSortingSpecificObjectsTask : PeriodicAfterPreviousTask
    {
        readonly IAutomaticObjectSortingService automaticObjectSortingService;
        readonly AutomaticObjectSortingSyncService sortingSyncService;

        /// <summary>
        /// 300 seconds, counted from when the previous run ended, as PeriodicAfter selects.
        /// </summary>
        protected override int PeriodSeconds => 5 * 60;

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        public AutomaticObjectSortingSpecificObjectsTask(ILogger<AutomaticObjectSortingSpecificObjectsTask> logger,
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
            logger.LogTrace("Starting automatic sorting of specific objects.");

            // If cancellation happens while waiting, it throws before the try, so no Release runs
            // for a slot that was never taken.
            await sortingSyncService.Semaphore.WaitAsync(cancellationToken);
            try
            {
                await automaticObjectSortingService.SortSpecificObjectsAsync(cancellationToken);
            }
            finally
            {
                sortingSyncService.Semaphore.Release();
            }

            logger.LogTrace("Finished automatic sorting of specific objects.");
        }

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");
            return IsObjectSortingAvailable();
        }
    }
}
