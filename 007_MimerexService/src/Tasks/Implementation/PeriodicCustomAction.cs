/*
 * Periodically runs the custom apps periodic action. The period is the configured interval in
 * minutes converted to seconds, counted from the end of the previous run, with a check period of
 * 60 seconds. The task counts as activated unless Azure AD login is on without a tenant id
 * configured. Failures go to the tenant diagnostics log instead of being thrown, so the returned
 * task always completes.
 */
namespace Mimerex.Service.Tasks.Implementation;

public class PeriodicCustomAction : PeriodicAfterPreviousTask
{
    private readonly IPropertyService propertyService;
    private readonly ICustomAppsClientService customAppsClientService;
    private readonly IAzureAdService azureAdService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;

    public PeriodicCustomAction(
        ILogger<PeriodicCustomAction> logger,
        IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationKeyService,
        IPropertyService propertyService,
        ICustomAppsClientService customAppsClientService,
        IAzureAdService azureAdService,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService
        )
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.propertyService = propertyService;
        this.customAppsClientService = customAppsClientService;
        this.azureAdService = azureAdService;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
    }

    /// <summary>
    /// Example: a setting of 5 minutes gives 300 seconds, and 0 gives 0.
    /// </summary>
    protected override int PeriodSeconds => propertyService.ServiceDesk_PeriodicActionIntervalMinutes * 60;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    protected override int CheckPeriodSeconds => 60;

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        // Equivalent to: Azure AD login is off, or a tenant id is configured.
        if (azureAdService.ShouldUseAADLogin() && azureAdService.IsTenantIdConfigured() || !azureAdService.ShouldUseAADLogin())
        {
            return true;
        }

        return false;
    }

    public override Task Action(CancellationToken cancellationToken)
    {
        try
        {
            ((API.SD.Service.ISDCustomAppsClientService)customAppsClientService).IPeriodicAction_OnPeriod();
        }
        catch (Exception ex)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during executing periodic custom actions.");
        }

        // The work above runs synchronously, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
