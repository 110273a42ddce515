/*
 * Runs the periodic custom actions of the custom apps client service on an interval configured in
 * minutes, timed from the end of the previous run. PeriodSeconds reads the property each time it
 * is asked, so a changed interval applies whenever the base next reads it. The task stays active
 * unless AAD login is on and no tenant ID is configured.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks.Implementation
{
    public class PeriodicCustomActionTask : PeriodicAfterPreviousTask
    {
        #region Constructor
        public PeriodicCustomActionTask(
            ILogger<PeriodicCustomActionTask> logger,
            IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationKeyService,
            IPropertyService propertyService,
            ICustomAppsClientService customAppsClientService,
            IAzureAdService azureAdService,
            ITenantDiagnosticsLogService tenantDiagnosticsLogService) : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.propertyService = propertyService;
            this.customAppsClientService = customAppsClientService;
            this.azureAdService = azureAdService;
            this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        }
        #endregion

        #region PeriodicTask implementation
        /// <summary>
        /// The property holds minutes, so a value of 5 gives 300 seconds.
        /// </summary>
        protected override int PeriodSeconds => propertyService.ServiceDesk_PeriodicActionIntervalMinutes * 60;

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        protected override int CheckPeriodSeconds => 60; // Check for config changes every 1 minute

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            // Together the two flags reduce to this: AAD login is off, or AAD login is on and a
            // tenant ID is configured. Only AAD login on without a tenant ID deactivates the task.
            bool shouldSkipAD = azureAdService.ShouldUseAADLogin() && azureAdService.IsTenantIdConfigured();
            bool shouldNotUseAD = !azureAdService.ShouldUseAADLogin();

            return shouldSkipAD || shouldNotUseAD;
        }

        /// <summary>
        /// Runs synchronously, ignores the token and returns a completed task. If the injected
        /// service does not implement ISDCustomAppsClientService, the cast throws
        /// InvalidCastException, and the catch logs it like any other failure.
        /// </summary>
        public override Task Action(CancellationToken cancellationToken)
        {
            try
            {
                ((ISDCustomAppsClientService)customAppsClientService).IPeriodicAction_OnPeriod();
            }
            catch (Exception e)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(e, "Error during executing periodic custom actions.");
            }

            return Task.CompletedTask;
        }
        #endregion

        #region Private members
        private readonly IPropertyService propertyService;
        private readonly ICustomAppsClientService customAppsClientService;
        private readonly IAzureAdService azureAdService;
        private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
        #endregion
    }
}
