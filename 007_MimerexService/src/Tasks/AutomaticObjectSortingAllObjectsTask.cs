/*
 * Runs a full sort of all objects on a cron schedule, holding the sorting semaphore for as long as
 * the sort takes. The task counts as activated only when the base class reports object sorting as
 * available. Exceptions from the sort are not caught here, so they leave Action and the closing
 * trace log is skipped.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;

namespace Mimerex.Service.Tasks;

internal class AutomaticObjectSortingAllObjectsTask : PeriodicAtTimeTask
{
    private readonly IAutomaticObjectSortingService automaticObjectSortingService;
    private readonly AutomaticObjectSortingSyncService sortingSyncService;

    public AutomaticObjectSortingAllObjectsTask(
        ILogger<AutomaticObjectSortingAllObjectsTask> logger,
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
    /// The cron string is built by CronUtils, with the other four fields passed as shown.
    /// </summary>
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("0", "*", "*", "*");

    public async override Task Action(CancellationToken cancellationToken)
    {
        logger.LogTrace("Starting automatic sorting of all objects.");

        // The wait sits outside the try, so a wait cancelled by the token throws before any slot
        // is taken and nothing is released.
        await sortingSyncService.Semaphore.WaitAsync(cancellationToken);
        try
        {
            await automaticObjectSortingService.SortAllObjectsAsync(cancellationToken);
        }
        finally
        {
            sortingSyncService.Semaphore.Release();
        }

        logger.LogTrace("Finished automatic sorting of all objects.");
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        return IsObjectSortingAvailable();
    }
}
