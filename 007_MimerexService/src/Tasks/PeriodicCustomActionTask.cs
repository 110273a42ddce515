/*
 * Runs the periodic custom actions through the custom apps client service. The interval comes from
 * the ServiceDesk_PeriodicActionIntervalMinutes property, counted from when the previous run
 * ended, and CheckPeriodSeconds is set to 60. Activation depends only on the Azure AD settings,
 * not on any module key. Exceptions are logged to the tenant diagnostics logger and swallowed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

public class PeriodicCustomActionTask : PeriodicAfterPreviousTask
{
    private readonly IPropertyService propertyService;
    private readonly ICustomAppsClientService customAppsClientService;
    private readonly IAzureAdService azureAdService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;

    public PeriodicCustomActionTask(ILogger<PeriodicCustomActionTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
        IPropertyService propertyService, ICustomAppsClientService customAppsClientService, IAzureAdService azureAdService,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.propertyService = propertyService;
        this.customAppsClientService = customAppsClientService;
        this.azureAdService = azureAdService;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
    }

    /// <summary>
    /// Converts the property from minutes to seconds, so 5 gives 300. The property is read each
    /// time this getter is called.
    /// </summary>
    protected override int PeriodSeconds => propertyService.ServiceDesk_PeriodicActionIntervalMinutes * 60;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    protected override int CheckPeriodSeconds => 60;

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        // When Azure AD login is off, the task is active. When it is on, the task is active only
        // if a tenant id is configured.
        return (azureAdService.ShouldUseAADLogin() && azureAdService.IsTenantIdConfigured()) || !azureAdService.ShouldUseAADLogin();
    }

    public override Task Action(CancellationToken cancellationToken)
    {
        // The cast to ISDCustomAppsClientService happens inside this try block. If the injected
        // service does not implement that interface, the InvalidCastException is caught and logged
        // below.
        try
        {
            ((ISDCustomAppsClientService)customAppsClientService).IPeriodicAction_OnPeriod();
        }
        catch (Exception ex)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during executing periodic custom actions.");
        }

        return Task.CompletedTask;
    }
}
