/*
 * Synchronizes portraits through azurePortraitSyncService on a schedule built from "4" and
 * CRON_EVERY. Whether the task is active is decided entirely by the service's
 * IsSynchronizationActive. Exceptions from SynchronizePortraitsAsync are not caught.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Task for importing portraits from Entra ID into ServiceDesk database
/// </summary>
internal class PortraitSynchronizationTask : PeriodicAtTimeTask
{
    private readonly IAzurePortraitSyncService azurePortraitSyncService;

    public PortraitSynchronizationTask(ILogger<PortraitSynchronizationTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, IAzurePortraitSyncService azurePortraitSyncService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.azurePortraitSyncService = azurePortraitSyncService;
    }

    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("4", CronUtils.CRON_EVERY);

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        // No activation-key module is checked here; the service's answer alone decides.
        return azurePortraitSyncService.IsSynchronizationActive();
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        await azurePortraitSyncService.SynchronizePortraitsAsync(cancellationToken);
    }
}
