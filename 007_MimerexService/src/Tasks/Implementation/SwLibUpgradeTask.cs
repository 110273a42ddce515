/*
 * Every ten minutes, timed from the end of the previous run, downloads and applies the software
 * library update through the library service, while automatic updates are enabled.
 */
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks.Implementation
{
    public class SwLibUpgradeTask : PeriodicAfterPreviousTask
    {
        private readonly ISwLibService swLibService;
        private readonly IPropertyService propertyService;

        protected override int PeriodSeconds => 600; // 10 minutes

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        protected override int CheckPeriodSeconds => 60; // Check for config changes every 1 minute

        public SwLibUpgradeTask(
            ILogger<SwLibUpgradeTask> logger,
            IServiceScopeFactory serviceScopeFactory,
            ISwLibService swLibService,
            IPropertyService propertyService,
            API.Common.Service.IActivationKeyService activationService) : base(logger, serviceScopeFactory, activationService)
        {
            this.swLibService = swLibService;
            this.propertyService = propertyService;
        }

        public override async Task Action(CancellationToken cancellationToken)
        {
            // Exceptions are not caught here, so they pass on to the caller of Action.
            await swLibService.DownloadAndUpdateLibraryAsync(cancellationToken);
        }

        /// <summary>
        /// Automatic updates must be enabled first. After that, either the Db_Sample property or an
        /// activated SoftwareLibrary module is enough. For example, with updates enabled, Db_Sample
        /// false and the module not activated, the result is false.
        /// </summary>
        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            if(!swLibService.IsAutomaticUpdateEnabled())
                return false;

            return propertyService.Db_Sample || activationKeyService.IsModuleActivated(ModuleId.SoftwareLibrary);
        }
    }
}
