/*
 * Runs the settings checks on a CronUtils schedule built from "5" and three "*" fields, but only
 * while the Settings_Check_SendWarning property is on. Before a run, IsActivatedCore blocks the
 * task when Azure AD login is required and no tenant id is configured. In every other case the
 * task counts as activated. Action passes the cancellation token to the check service and logs any
 * exception instead of rethrowing it.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using ICheckSettingsService = Mimerex.Service.Services.Interfaces.ICheckSettingsService;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodic task that sends e-mail messages about wrong service settings.
/// </summary>
public class CheckSettingsTask : PeriodicAtTimeTask
{
    private readonly ICheckSettingsService checkSettingsService;
    private readonly IPropertyService propertyService;
    private readonly IAzureAdService azureAdService;
    /// <summary>
    /// Because this property is expression-bodied, CronUtils is called again on every read of
    /// Schedule.
    /// </summary>
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("5", "*", "*", "*");

    public CheckSettingsTask(ILogger<CheckSettingsTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
                             ICheckSettingsService checkSettingsService, IPropertyService propertyService, IAzureAdService azureAdService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.checkSettingsService = checkSettingsService;
        this.propertyService = propertyService;
        this.azureAdService = azureAdService;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        if (azureAdService.ShouldUseAADLogin() && !azureAdService.IsTenantIdConfigured())
        {
            logger.LogWarning("Azure TenantId is not configured, check settings skipped.");
            return false;
        }
        return true;
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            // The flag is read on each run, so a changed value takes effect at the next scheduled
            // run.
            if (propertyService.Settings_Check_SendWarning)
            {
                await checkSettingsService.RunAll(cancellationToken);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during checking settings.");
        }
    }
}
