/*
 * Imports M365 licenses through IM365LicenseImportService on an hourly period. It runs only when
 * the asset module is activated, a tenant id is configured, the Entra tenant feature is enabled
 * and the current local hour is in the configured hour list. IsActivated applies these checks in
 * that order and stops at the first one that fails.
 */
using Mimerex.API.AM.Service;
using Mimerex.API.Common.MSEntraTenant;
using Mimerex.API.Common.Service;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    internal class M365LicenseImportTask : PeriodicAfterPreviousTask
    {
        private readonly IAzureAdService azureAdService;
        private readonly IMSEntraTenantService msEntraTenantService;
        private readonly IPropertyService propertyService;
        private readonly IM365LicenseImportService m365LicenseImportService;

        public M365LicenseImportTask(ILogger<M365LicenseImportTask> logger,
            IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationService,
            IAzureAdService azureAdService,
            IMSEntraTenantService msEntraTenantService,
            IPropertyService propertyService,
            IM365LicenseImportService m365LicenseImportService) : base(logger, serviceScopeFactory, activationService)
        {
            this.azureAdService = azureAdService;
            this.msEntraTenantService = msEntraTenantService;
            this.propertyService = propertyService;
            this.m365LicenseImportService = m365LicenseImportService;
        }

        protected override int PeriodSeconds => 60 * 60; //1hour
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        public override async Task Action(CancellationToken cancellationToken)
        {
            // Action has no try/catch, unlike the other tasks here, so an exception from the
            // import leaves Action and reaches its caller.
            await m365LicenseImportService.ImportLicesesAsync(cancellationToken);
        }

        #region OVERRIDES
        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            if (!activationKeyService.IsModuleActivated(ModuleId.MimerexAM_Assets))
                return false;  

            if (!azureAdService.IsTenantIdConfigured()) //don't execute M365 section if Tenant ID is not configured
                return false;  

            if (!msEntraTenantService.IsFeatureEnabled(Feature.LisencesForAM_Assets)) //and check if it is enabled in Tenant
                return false; 

            // ImportM365Licenses_AtHours holds a comma-separated list of hours: "6,18" gives [6,
            // 18], so the task counts as activated only during hours 6 and 18 local time.
            if (!StringToIntList(propertyService.ImportM365Licenses_AtHours).Contains(DateTime.Now.Hour))
                return false; //dont import if time of day is not configured

            return true;
        }
        private static List<int> StringToIntList(string s) //helper
        {
            if (string.IsNullOrEmpty(s))
            {
                return [];
            }

            // Null or empty input gives an empty list, which never matches an hour. int.Parse
            // accepts surrounding spaces such as " 18", but an empty or non-numeric entry, as in
            // "6,,18", throws FormatException, and that exception escapes IsActivated.
            return s.Split(',').Select(int.Parse).ToList();
        }
        #endregion
    }
}
