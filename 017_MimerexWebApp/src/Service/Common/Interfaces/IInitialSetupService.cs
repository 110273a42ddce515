/*
 * Drives initial setup per InitialSetupSection: loading one or all sections, saving emails, the
 * service catalog, service rights and organization defaults, recording a section's status, and
 * asynchronous checks for consent, imported users and a generated token.
 */
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IInitialSetupService
    {
        Task<IEnumerable<InitialSetupSectionBaseModel>> LoadAllAsync(CancellationToken token);
        Task<InitialSetupSectionBaseModel> LoadAsync(InitialSetupSection section, CancellationToken cancellationToken);
        Task SaveOutboundInboundEmailsAsync(OutboundInboundEmailsModel model, CancellationToken cancellationToken);
        Task SaveServiceCatalogAsync(IEnumerable<int> serviceIds, CancellationToken cancellation = default);
        Task SetupServiceRightsAsync(IEnumerable<int> serviceIds, bool isSimpleCatalog, CancellationToken cancellationToken = default);
        /// <summary>
        /// These two members are synchronous and take no CancellationToken, so callers cannot
        /// cancel them.
        /// </summary>
        void UpdateSectionStatus(InitialSetupSection section, InitialSetupStatus skipped);
        void UpdateOrganizationDefaults(OrganizationsDefaultsModel model);
        Task<bool> IsConsentGrantedForFeatureAsync(string feature, CancellationToken cancellationToken = default);
        Task<bool> WasAnyUserImportedAsync(CancellationToken cancellationToken);
        Task<bool> WasSecretTokenGeneratedAsync(CancellationToken cancellationToken);
    }
}
