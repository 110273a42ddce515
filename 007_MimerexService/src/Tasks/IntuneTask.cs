/*
 * Imports devices from MS Intune every hour, and software too when software detection is enabled.
 * Counts from both imports collect in one IntuneStatsModel. Device import runs first, then
 * software import adds to the same stats object, and the result goes to the tenant diagnostics log
 * as either a no-change line or a summary per category. Activation needs the SCCM feature module,
 * a configured tenant id and the Intune feature on the Entra tenant. Action has no try/catch, so
 * exceptions from either import propagate out of it.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimerex.Service.Models.AM.Intune;
using static Mimerex.API.Common.MSEntraTenant;

namespace Mimerex.Service.Tasks;

internal class IntuneTask : PeriodicAfterPreviousTask
{
    private readonly IIntuneHardwareService intuneService;
    private readonly IIntuneSoftwareService intuneSoftwareService;
    private readonly IAzureAdService azureAdService;
    private readonly IMSEntraTenantService msEntraTenantService;
    /// <summary>
    /// A second IIntuneSoftwareService, this one from the API.AM namespace. Here it only reports
    /// whether software detection is enabled, while the Service-namespace one does the import.
    /// </summary>
    private readonly API.AM.Service.Interfaces.IIntuneSoftwareService softwareService;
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
        IIntuneSoftwareService intuneSoftwareService,
        API.AM.Service.Interfaces.IIntuneSoftwareService softwareService,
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

    public override async Task Action(CancellationToken cancellationToken)
    {
        // Both imports share one stats object, so NothingChanged reflects devices and software
        // together.
        IntuneStatsModel stats = new IntuneStatsModel();
        await intuneService.ImportDevicesAsync(stats, cancellationToken);

        if(softwareService.IsSoftwareDetectionEnabled())
            await intuneSoftwareService.ImportSoftwareAsync(stats, cancellationToken);

        if (stats.NothingChanged)
        {
            tenantDiagnosticsLog.GetDiagnosticsLogger().Info("No changes in MS Intune");
        }
        else
        {
            // The placeholders are filled by position from the five counts, in the order listed.
            // Each \r\n puts one category on its own line.
            tenantDiagnosticsLog.GetDiagnosticsLogger()
                .Info("Import from MS Intune:\r\n" +
                    "- {IntuneCreatedCount} new devices were created\r\n" +
                    "- {IntuneUpdatedCount} devices were updated\r\n" +
                    "- {WapCreatedCount} new devices from Windows Autopilot were created\r\n" +
                    "- {MarkedNotFoundAmDevices} AM devices not found in Intune were marked\r\n" +
                    "- {SwScansCreatedCount} new SW scans were created",
                    stats.IntuneCreatedCount, stats.IntuneUpdatedCount, stats.WapCreatedCount, stats.MarkedNotFoundAmDevices, stats.SwScansCreatedCount);
        }
    }

    /// <summary>
    /// Each check returns false at once, so later services are not queried when an earlier
    /// condition fails.
    /// </summary>
    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        if (!activationKeyService.IsModuleActivated(ModuleId.FEATURE_AM_SCCM))
        {
            return false;
        }

        if (!azureAdService.IsTenantIdConfigured())
        {
            return false;
        }

        if (!msEntraTenantService.IsFeatureEnabled(Feature.Intune))
        {
            return false;
        }

        return true;
    }
}
