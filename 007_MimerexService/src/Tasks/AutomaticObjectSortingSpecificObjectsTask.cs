/*
 * Sorts a narrower set of objects on a 300-second period with PreviousEnded timing, using the same
 * semaphore pattern as the all-objects task. When both tasks get the same
 * AutomaticObjectSortingSyncService instance, their sorts contend for one semaphore. The release
 * sits in finally, so a throwing sort still frees it. The exception then propagates out of Action
 * and skips the closing trace log.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;

namespace Mimerex.Service.Tasks;

internal class AutomaticObjectSortingSpecificObjectsTask : PeriodicAfterPreviousTask
{
    private readonly IAutomaticObjectSortingService automaticObjectSortingService;
    private readonly AutomaticObjectSortingSyncService sortingSyncService;

    public AutomaticObjectSortingSpecificObjectsTask(
        ILogger<AutomaticObjectSortingSpecificObjectsTask> logger,
        IActivationKeyService activationService,
        IAutomaticObjectSortingService automaticObjectSortingService,
        AutomaticObjectSortingSyncService sortingSyncService,
        IServiceScopeFactory serviceScopeFactory
    ) : base(logger, serviceScopeFactory, activationService)
    {
        this.automaticObjectSortingService = automaticObjectSortingService;
        this.sortingSyncService = sortingSyncService;
    }

    /// <summary>
    /// 300 seconds is five minutes.
    /// </summary>
    protected override int PeriodSeconds => 300;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public async override Task Action(CancellationToken cancellationToken)
    {
        logger.LogTrace("Starting automatic sorting of specific objects.");

        // The semaphore is acquired before the try, so a cancelled wait never leads to a Release
        // for a slot that was not taken.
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

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        return IsObjectSortingAvailable();
    }
}
