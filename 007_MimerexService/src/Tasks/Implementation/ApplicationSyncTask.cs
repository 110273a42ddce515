/*
 * Runs a scheduled sync of applications through the application service and logs any failure
 * instead of letting it escape. RunForced compares the version from the database info with the
 * stored custom-apps version. When the database version is newer, it saves that version and
 * returns true, so each newer version is reported only once.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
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
        /// The cron expression is built by CronUtils from these four fields.
        /// </summary>
        protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("1", "*", "*", "*");

        public override bool RunForced()
        {
            // Check whether software definitions for custom added application has new version
            var version = databaseService.GetInfo().Version;
            // A version that is not an integer skips the comparison and returns false, leaving the
            // stored value unchanged.
            if (int.TryParse(version, out var valueNew))
            {
                var valueOld = propertyService.CustomApps_LastUpdatedVersion;
                if (valueNew > valueOld)
                {
                    // Saving before returning true is what makes the report one-time: a stored 41
                    // with database "42" stores 42 and returns true, and a later call with "42"
                    // returns false because 42 is not greater than 42.
                    propertyService.CustomApps_LastUpdatedVersion = valueNew;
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
                // Catching here keeps a failed sync from ending the run with an exception; the
                // error is only logged.
                logger.LogError(ex, "Error during syncing certified applications.");
            }
        }
    }
}
