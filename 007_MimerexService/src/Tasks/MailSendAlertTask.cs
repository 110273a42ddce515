/*
 * Processes SLA alert rules and sends the resulting alerts at an interval taken from
 * configuration, counted from the end of the previous run. Activation is refused when Azure AD
 * login is required and no tenant id is configured; otherwise the task is always activated. Action
 * calls the SLA alert service synchronously, logs any exception instead of rethrowing it and then
 * returns a completed task.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodic task for sending alerts
/// </summary>
public class MailSendAlertTask : PeriodicAfterPreviousTask
{
    private readonly ISlaAlertRuleService slaAlertRuleService;
    private readonly IPropertyService propertyService;
    private readonly IAzureAdService azureAdService;

    /// <summary>
    /// Converts the minutes in ServiceDesk_SendSlaAlertIntervalMinutes to seconds; for example, 15
    /// minutes gives 60 * 15 = 900. Because the property is expression-bodied, the setting is
    /// reread on every access.
    /// </summary>
    protected override int PeriodSeconds => 60 * propertyService.ServiceDesk_SendSlaAlertIntervalMinutes;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    /// <summary>
    /// Overrides the base check period to 60 seconds.
    /// </summary>
    protected override int CheckPeriodSeconds => 60;

    public MailSendAlertTask(ILogger<MailSendAlertTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
                             ISlaAlertRuleService slaAlertRuleService, IPropertyService propertyService, IAzureAdService azureAdService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.slaAlertRuleService = slaAlertRuleService;
        this.propertyService = propertyService;
        this.azureAdService = azureAdService;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        if (azureAdService.ShouldUseAADLogin() && !azureAdService.IsTenantIdConfigured())
        {
            logger.LogWarning("Azure TenantId is not configured, send SLA alerts skipped.");
            return false;
        }
        return true;
    }

    public override Task Action(CancellationToken cancellationToken)
    {
        try
        {
            slaAlertRuleService.ProcessAndSendAlerts();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during sending SLA alerts.");
        }

        return Task.CompletedTask;
    }
}
