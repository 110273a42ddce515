/*
 * Sends SAM alert notifications on a schedule that CronUtils builds from the send hour in the SAM
 * alerts configuration and three "*" fields. Activation depends on the SAM SD integration module
 * and on a SAM alert service that reports itself as activated. In Action, a missing message sender
 * is recorded as a warning in the tenant diagnostics log, while every other exception goes to the
 * service logger.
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
using System;
using System.Threading;
using System.Threading.Tasks;
using MissingSenderException = Mimerex.API.Common.Exceptions.MissingSenderException;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodical task for sending SAM Alert notifications.
/// </summary>
internal class SamAlertsTask : PeriodicAtTimeTask
{
    /// <summary>
    /// This holds the same instance that is passed to the base constructor, and IsActivatedCore
    /// reads activation through this field.
    /// </summary>
    private readonly IActivationKeyService activationService;
    private readonly ISamAlertService samAlertService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly ISamAlertsService samAlertsService;

    public SamAlertsTask(ILogger<SamAlertsTask> logger, IActivationKeyService activationService, ISamAlertService samAlertService,
                  ITenantDiagnosticsLogService tenantDiagnosticsLogService, IServiceScopeFactory serviceScopeFactory, ISamAlertsService samAlertsService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.activationService = activationService;
        this.samAlertService = samAlertService;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.samAlertsService = samAlertsService;
    }

    protected override string Schedule
    {
        get
        {
            // Without a configuration no schedule can be built, so reading Schedule throws
            // SamAlertException instead of returning an expression.
            var config = samAlertsService.GetConfig()
                ?? throw new SamAlertException("Unable to plan task. Alert send time is not set.");
            // The hour is kept as a double and passed to the UTC-hour variant of CronUtils.
            double hourUtc = config.SendTimeHour;

            return CronUtils.GetExpressionFromUtcHourWithRandomMinute(hourUtc, "*", "*", "*");
        }
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            int notifCount = await samAlertsService.SendAsync(cancellationToken);
            logger.LogInformation("SAM Assistant - Alerts sent: {notificationCount}", notifCount);
        }
        catch (MissingSenderException)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("Cannot send notifications because message sender is not set.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error while checking SAM alerts.");
        }
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return activationService.IsModuleActivated(Module_SAM_Add_SD_Integration.ModuleId) && samAlertService.IsActivated();
    }
}
