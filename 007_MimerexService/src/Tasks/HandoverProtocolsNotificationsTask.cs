/*
 * Sends handover-protocol notifications at an hour taken from the notification config, and only
 * while the handover-protocols module is active. The number of sent messages goes to the tenant
 * diagnostics log. A missing sender is reported there as a warning, while any other failure goes
 * to the service logger. If the config is null, reading Schedule throws instead of returning a
 * schedule.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MissingSenderException = Mimerex.API.Common.Exceptions.MissingSenderException;

namespace Mimerex.Service.Tasks;

public class HandoverProtocolsNotificationsTask : PeriodicAtTimeTask
{
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly IHandoverProtocolNotificationService handoverProtocolNotificationService;

    public HandoverProtocolsNotificationsTask(
        ILogger<HandoverProtocolsNotificationsTask> logger,
        IActivationKeyService activationService,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        IServiceScopeFactory serviceScopeFactory,
        IHandoverProtocolNotificationService handoverProtocolNotificationService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.handoverProtocolNotificationService = handoverProtocolNotificationService;
    }

    protected override string Schedule
    {
        get
        {
            // A null config throws HandoverProtocolNotificationException, so no schedule exists
            // until a send time is configured. SendTimeHour is a double and is passed on
            // unchanged.
            double hour = (handoverProtocolNotificationService.GetConfig() ?? throw new HandoverProtocolNotificationException("Unable to plan task. Alert send time is not set.")).SendTimeHour;
            return CronUtils.GetExpressionFromUtcHourWithRandomMinute(hour, CronUtils.CRON_EVERY, CronUtils.CRON_EVERY, CronUtils.CRON_EVERY);
        }
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            int notificationCount = await handoverProtocolNotificationService.SendAsync(cancellationToken);

            tenantDiagnosticsLogService.GetDiagnosticsLogger().Info("Sent messages about not signed documents: {notificationCount}", notificationCount);
        }
        catch (MissingSenderException)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("Cannot send notifications because message sender is not set.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error while checking Handover protocol notifications.");
        }
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        return activationKeyService.IsModuleActivated(ModuleId.MSTE_HANDOVER_PROTOCOLS);
    }
}
