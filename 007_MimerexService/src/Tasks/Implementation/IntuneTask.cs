/*
 * Imports hardware data from Intune devices every 3600 seconds, counted from when the previous run
 * ended. It then imports software data when software detection is enabled and writes a summary to
 * the tenant diagnostics log. Both imports fill one IntuneStatsModel, and its counts decide
 * whether a change summary or a single "no changes" line is written. IsActivated lets the task run
 * only with the SMS module activated, a tenant ID configured and the Intune inventory feature
 * enabled.
 */
using Mimerex.API.Common.MSEntraTenant;
using Mimerex.API.Common.Service;
using Mimerex.Service.Models.AM.Intune;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class IntuneTask : PeriodicAfterPreviousTask
{
    private readonly IIntuneHardwareService intuneService;
    /// <summary>
    /// This IIntuneSoftwareService, from Mimerex.Service.Services, performs the software import.
    /// The one in Mimerex.API.AM.Service, held in softwareService, only answers whether software
    /// detection is enabled.
    /// </summary>
    private readonly Mimerex.Service.Services.IIntuneSoftwareService intuneSoftwareService;
    private readonly IAzureAdService azureAdService;
    private readonly IMSEntraTenantService msEntraTenantService;
    private readonly Mimerex.API.AM.Service.IIntuneSoftwareService softwareService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLog;
    protected override int PeriodSeconds => 3600;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public IntuneTask(
         ILogger<IntuneTask> logger,
         IServiceScopeFactory serviceScopeFactory,
         IIntuneHardwareService intuneService,
         IActivationKeyService activationService,
         IAzureAdService azureAdService,
         IMSEntraTenantService msEntraTenantService,
         Mimerex.Service.Services.IIntuneSoftwareService intuneSoftwareService,
         Mimerex.API.AM.Service.IIntuneSoftwareService softwareService,
         ITenantDiagnosticsLogService tenantDiagnosticsLog)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.intuneService = intuneService;
        this.azureAdService = azureAdService;
        this.msEntraTenantService = msEntraTenantService;
        this.intuneSoftwareService = intuneSoftwareService;
        this.softwareService = softwareService;
        this.tenantDiagnosticsLog = tenantDiagnosticsLog;
    }

    public async override Task Action(CancellationToken cancellationToken)
    {
        // One stats object goes to both imports, so the summary below counts hardware and software
        // changes together.
        IntuneStatsModel stats = new();
        // import hw data from Intune devices
        await intuneService.ImportDevicesAsync(stats, cancellationToken);

        // load sw data for Intune devices
        if (softwareService.IsSoftwareDetectionEnabled())
        {
            // Skipped when detection is off, in which case SwScansCreatedCount keeps whatever the
            // hardware import left in it.
            await intuneSoftwareService.ImportSoftwareAsync(stats, cancellationToken);
        }

        // Returning here means a run where the stats report nothing changed writes only one
        // diagnostics line.
        if (stats.NothingChanged)
        {
            tenantDiagnosticsLog.GetDiagnosticsLogger().Info("No changes in MS Intune");
            return;
        }

        // The four placeholders are filled in order by the four counts passed after the template.
        tenantDiagnosticsLog.GetDiagnosticsLogger().Info("Import from MS Intune:\r\n" +
            "- {IntuneCreatedCount} new devices was created\r\n" +
            "- {IntuneUpdatedCount} devices was updated\r\n" +
            "- {WapCreatedCount} new devices from Windows Autopilot was created\r\n" +
            "- {SwScansCreatedCount} new SW scans was created",
            stats.IntuneCreatedCount,
            stats.IntuneUpdatedCount,
            stats.WapCreatedCount,
            stats.SwScansCreatedCount);
    }

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");

        // The checks run in order and stop at the first that fails, so the tenant and feature
        // lookups happen only when the SMS module is activated.
        var isActivated = activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SMS);
        if (!isActivated)
        {
            return false;
        }

        // is configuration correct
        var tenantIdConfigured = azureAdService.IsTenantIdConfigured();
        if (!tenantIdConfigured)
        {
            return false;
        }

        var intuneSyncEnabled = msEntraTenantService.IsFeatureEnabled(Feature.IntuneInventory);
        if (!intuneSyncEnabled)
        {
            return false;
        }

        return true;
    }
}
