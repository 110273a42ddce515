using Mimerex.API.Common;

namespace Mimerex.WebApp.Models.Admin.Entra
{

    /// <summary>
    /// Admin switch for using the organization structure in a linked tenant; offered only when both
    /// user-sync modules are licensed.
    /// </summary>
    public class UseOrganizationStructureFeatureModel : EntraFeatureModel
    {
        public UseOrganizationStructureFeatureModel()
        {
            DbColumn = "UseOrganizationStructure";
            Available = Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.CmpUserModule_ADtoADSH) && Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.CmpUserModule_SHtoSH);
            CheckBoxLabel = Resources.Localization.UseOrganizationStructure;
        }
        public UseOrganizationStructureFeatureModel(EntraModel model) : this()
        {
            DbTenantId = model.AzureAdTenantInfo.id;
            TenantId = model.AzureAdTenantInfo.AzureTenantId;
            // The tenant's ids as EntraService.CreateFeatureModel sets them, then its stored setting.
            IsEnabled = model.AzureAdTenantInfo.UseOrganizationStructure;
        }

        /// <summary>
        /// Builds from posted values without a tenant model, so DbTenantId stays 0.
        /// </summary>
        public UseOrganizationStructureFeatureModel(bool isEnabled, string tenantId) : this()
        {
            IsEnabled = isEnabled;
            TenantId = tenantId;
        }
    }
}
