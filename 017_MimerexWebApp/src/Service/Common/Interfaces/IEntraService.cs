/*
 * Manages Entra tenants: AzureAdTenant records, SCIM secret token generation, tenant id clashes,
 * and feature models with their permissions, rights check, consent link and enabled state.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.ViewModels.Admin.Settings;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IEntraService
    {
        int CreateOrUpdate(AzureAdTenant model);
        GenerateTokenViewModel GenerateSecretScimToken(int id);
        AzureAdTenant GetById(int id);
        void Remove(IEnumerable<int> ids);
        /// <summary>
        /// id defaults to 0, so SetFeature can be called with the feature alone.
        /// </summary>
        void SetFeature(EntraFeatureModel feature, int id = 0);
        bool TenantIdAlreadyExists(int? id, string tenantId);

        Task<int> GetDefaultTenantIdAsync(CancellationToken cancellationToken);

        EntraModel GetSettingsById(int id);
        EntraFeaturesModel GetFeaturesModel(int tenantId, bool init = false);
        void SaveFeatures(EntraFeaturesModel model);
        void EnableFeature(string dbColumn, int tenantId);
        /// <summary>
        /// The new() constraint lets an implementation construct TFeatureModel itself. With no
        /// arguments, C# picks this overload over the next one, because a candidate that needs no
        /// default arguments filled in wins the tie.
        /// </summary>
        TFeatureModel CreateFeatureModel<TFeatureModel>() where TFeatureModel : EntraFeatureModel, new();
        TFeatureModel CreateFeatureModel<TFeatureModel>(bool isEnabled = false, string tenantId = "", int dbTenantId = 0) where TFeatureModel : EntraFeatureModel, new();
        TFeatureModel CreateFeatureModel<TFeatureModel>(EntraModel entraModel) where TFeatureModel : EntraFeatureModel, new();
        EntraFeatureModel CreateFeatureModel(int dbTenantId, string dbColumn);
        string GetApplicationPermissions(EntraFeatureModel model);
        string GetDelegatedPermissions(EntraFeatureModel model);
        void InitSettings(EntraFeatureModel model, bool missingRights, bool consentLink);
        bool MissingRights(EntraFeatureModel model);
        void GetConsentLink(EntraFeatureModel model);
    }
}
