/*
 * Runs the settings checks on a cron schedule, but only when warnings are switched on in the
 * properties and, under Azure AD login, only once a tenant id is configured. The
 * PeriodicAtTimeTask base gets its cron expression from Schedule, and this class supplies the
 * IsActivated gate and the Action body. Errors inside Action are logged and swallowed, so they
 * never leave the method.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

public class CheckSettingsTask : PeriodicAtTimeTask
{
    private readonly ICheckSettingsService checkSettingsService;
    private readonly IPropertyService propertyService;
    private readonly IAzureAdService azureAdService;

    public CheckSettingsTask(ILogger<CheckSettingsTask> logger, IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationKeyService, ICheckSettingsService checkSettingsService,
        IPropertyService propertyService, IAzureAdService azureAdService) : base(logger,
        serviceScopeFactory, activationKeyService)
    {
        this.checkSettingsService = checkSettingsService;
        this.propertyService = propertyService;
        this.azureAdService = azureAdService;
    }


    /// <summary>
    /// Expression-bodied, so the helper is called again on every read rather than once per
    /// instance.
    /// </summary>
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("5");

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");

        // Without AAD login the tenant check is skipped by short-circuit, and the task is always
        // active.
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
