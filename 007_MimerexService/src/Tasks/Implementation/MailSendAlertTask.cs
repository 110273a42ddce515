/*
 * Processes SLA alert rules and sends the resulting alerts on an interval set in minutes by a
 * property, timed from the end of the previous run. Activation is refused, with a warning, when
 * Azure AD login is on but no tenant id is configured. Errors during processing are logged, and
 * Action still reports completion.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

public class MailSendAlertTask : PeriodicAfterPreviousTask
{
    private readonly ISlaAlertRuleService slaAlertRuleService;
    private readonly IPropertyService propertyService;
    private readonly IAzureAdService azureAdService;

    public MailSendAlertTask(ILogger<MailSendAlertTask> logger, IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationKeyService, ISlaAlertRuleService slaAlertRuleService, IPropertyService propertyService,
        IAzureAdService azureAdService) : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.propertyService = propertyService;
        this.slaAlertRuleService = slaAlertRuleService;
        this.azureAdService = azureAdService;
    }

    /// <summary>
    /// The minutes setting is read on each access and converted to seconds, e.g. a setting of 15
    /// gives 60 * 15 = 900.
    /// </summary>
    protected override int PeriodSeconds => 60 * propertyService.ServiceDesk_SendSlaAlertIntervalMinutes;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    /// <summary>
    /// The TimeSpan round trip yields a plain 60 seconds, independent of the alert interval.
    /// </summary>
    protected override int CheckPeriodSeconds => (int)TimeSpan.FromSeconds(60).TotalSeconds;

    public override bool IsActivated()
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
