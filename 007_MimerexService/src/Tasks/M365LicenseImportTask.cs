/*
 * Imports Microsoft 365 licenses through the import service on a 3600-second period. It activates
 * only when the ActManagement_Core module is on, a tenant id is configured, the M365Licenses
 * feature is enabled and the current local hour is in the configured list. The Azure AD, tenant
 * and property services are used only for that gate.
 */
using Mimerex.Global;
using static Mimerex.API.Common.MSEntraTenant;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.Service.Tasks
{
    class M365LicenseImportTask : PeriodicAfterPreviousTask
    {
        private readonly IAzureAdService azureAdService;
        private readonly IMSEntraTenantService msEntraTenantService;
        private readonly IPropertyService propertyService;
        private readonly IM365LicenseImportService m365LicenseImportService;

        public M365LicenseImportTask(ILogger<M365LicenseImportTask> logger, IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationService, IAzureAdService azureAdService, IMSEntraTenantService msEntraTenantService,
            IPropertyService propertyService, IM365LicenseImportService m365LicenseImportService) : base(logger, serviceScopeFactory, activationService)
        {
            this.azureAdService = azureAdService;
            this.msEntraTenantService = msEntraTenantService;
            this.propertyService = propertyService;
            this.m365LicenseImportService = m365LicenseImportService;
        }

        protected override int PeriodSeconds => 3600;
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        public override async Task Action(CancellationToken cancellationToken)
        {
            // There is no try/catch here, so exceptions from the import propagate out of Action.
            await m365LicenseImportService.ImportLicesesAsync(cancellationToken);
        }

        protected override bool IsActivatedCore()
        {
            logger.LogDebug("Checking activation.");

            if (!activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.ActManagement_Core))
                return false;

            if (!azureAdService.IsTenantIdConfigured())
                return false;

            if (!msEntraTenantService.IsFeatureEnabled(Feature.M365Licenses))
                return false;

            // Example: a setting of "2,14" yields [2, 14], so the check passes only during local
            // hours 2 and 14; a null or empty setting yields an empty list and never activates.
            if (!StringToIntList(propertyService.ImportM365Licenses_AtHours).Contains(DateTime.Now.Hour))
                return false;

            return true;
        }

        static List<int> StringToIntList(string? s)
        {
            if (string.IsNullOrEmpty(s))
                return [];

            // int.Parse accepts surrounding spaces, so "2, 14" works, but an empty entry such as
            // "2,,14" or a non-number throws FormatException.
            return s.Split(',').Select(int.Parse).ToList();
        }
    }
}
