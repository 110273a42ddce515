/*
 * On a time-based schedule, runs auto-assignment and auto-release across licenses. It does so only
 * when service settings exist and at least one auto-assign license exists. Each count is logged
 * only when it is greater than zero. The work is synchronous, and exceptions inside the try are
 * logged.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

internal class LicenseAutoAssignTask : PeriodicAtTimeTask
{
    private readonly IDetectionsService detectionsService;
    private readonly ILicenseService licenseService;

    public LicenseAutoAssignTask(ILogger<LicenseAutoAssignTask> logger, IServiceScopeFactory serviceScopeFactory, IDetectionsService detectionsService, IActivationKeyService activationService, ILicenseService licenseService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.detectionsService = detectionsService;
        this.licenseService = licenseService;
    }

    /// <summary>
    /// Built by CronUtils from "22" and CRON_EVERY on each read of the property.
    /// </summary>
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("22", CronUtils.CRON_EVERY);

    public override Task Action(CancellationToken cancellationToken)
    {
        // This call sits outside the try, so an exception here leaves Action. A null result skips
        // the run without logging.
        var settingsCache = detectionsService.GetMimerexServiceSettings();
        if (settingsCache is null)
        {
            return Task.CompletedTask;
        }

        try
        {
            if (licenseService.AutoAssignLicenseExists())
            {
                // cnt is reused for both calls through assignment inside each condition. Example:
                // AutoAssign returning 3 logs 3, and AutoRelease returning 0 logs nothing.
                int cnt = 0;

                if ((cnt = licenseService.AutoAssign()) > 0)
                {
                    logger.LogInformation("Number of automatically assigned licenses: {cnt}", cnt);
                }

                // Release runs even when assignment returned zero.
                if ((cnt = licenseService.AutoRelease()) > 0)
                {
                    logger.LogInformation("Number of automatically removed licenses: {cnt}", cnt);
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during automatic license assignment.");
        }

        return Task.CompletedTask;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        return activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.REPORT_SOFTWARE_LICENSE_OPTIMIZATION)
            && activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.REPORT_SOFTWARE_UTILIZATION);
    }
}
