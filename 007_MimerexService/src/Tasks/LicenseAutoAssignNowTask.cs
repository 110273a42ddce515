/*
 * Every 120 seconds, processes licenses flagged for immediate auto-assignment. For each one it
 * assigns, releases, logs both counts and then clears the flag with DisableAutoAssignNow. All work
 * is synchronous, and the method returns a completed task. Activation needs both the
 * license-optimization and the software-utilization modules.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

internal class LicenseAutoAssignNowTask : PeriodicAfterPreviousTask
{
    private readonly ILicenseService licenseService;

    public LicenseAutoAssignNowTask(
        ILogger<LicenseAutoAssignNowTask> logger,
        IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationService,
        ILicenseService licenseService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.licenseService = licenseService;
    }

    protected override int PeriodSeconds => 120;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public override Task Action(CancellationToken cancellationToken)
    {
        var forcedAssign = licenseService.GetLicensesToAssignNow();
        // When nothing is flagged, the method returns early and skips the loop and its logging.
        if (!forcedAssign.Any())
        {
            return Task.CompletedTask;
        }

        // One try covers the whole loop, so an exception on one license stops the remaining
        // licenses for this run. The DisableAutoAssignNow call for the failing license is never
        // reached.
        try
        {
            foreach (var lic in forcedAssign)
            {
                var assigned = licenseService.AutoAssign(licenseId: lic.intLicHistId);
                var released = licenseService.AutoRelease(licenseId: lic.intLicHistId);

                logger.LogInformation("License {txtLicName} was assigned to {assigned} and released from {released} computers.", lic.txtLicName, assigned, released);

                // The flag is cleared only after both assign and release have returned.
                licenseService.DisableAutoAssignNow(lic.intLicHistId);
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
