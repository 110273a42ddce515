/*
 * Runs the application sync through applicationService on a schedule, and lets a run be forced
 * when the database reports a numeric version newer than the one stored in properties. RunForced
 * both checks and records that version, so each newer version forces a run once. Action catches
 * and logs any sync failure, so no exception leaves it.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IApplicationService = Mimerex.Service.Services.Interfaces.IApplicationService;

namespace Mimerex.Service.Tasks;

public class ApplicationSyncTask : PeriodicAtTimeTask
{
    private readonly IApplicationService applicationService;
    private readonly IPropertyService propertyService;
    private readonly IDatabaseService databaseService;

    public ApplicationSyncTask(
        ILogger<ApplicationSyncTask> logger,
        IServiceScopeFactory serviceScopeFactory,
        IApplicationService applicationService,
        IPropertyService propertyService,
        IActivationKeyService activationKeyService,
        IDatabaseService databaseService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.applicationService = applicationService;
        this.propertyService = propertyService;
        this.databaseService = databaseService;
    }

    /// <summary>
    /// Built by CronUtils from "1" and CRON_EVERY each time the property is read.
    /// </summary>
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("1", CronUtils.CRON_EVERY);

    /// <summary>
    /// This has a side effect: on true it stores the new version, so a second call with the same
    /// database version returns false. Example: database "42" against stored 41 returns true and
    /// stores 42; "42" against 42, or a non-numeric version such as "4.2", returns false.
    /// </summary>
    public override bool RunForced()
    {
        string version = databaseService.GetInfo().Version;
        if (int.TryParse(version, out int actualAppsVersion))
        {
            int lastAppsVersion = propertyService.CustomApps_LastUpdatedVersion;
            if (actualAppsVersion > lastAppsVersion)
            {
                // The version is stored here, before any sync runs, so a sync that later fails
                // does not make this version force a run again.
                propertyService.CustomApps_LastUpdatedVersion = actualAppsVersion;
                return true;
            }
        }

        return false;
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            await applicationService.SyncApps(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during syncing certified applications.");
        }
    }
}
