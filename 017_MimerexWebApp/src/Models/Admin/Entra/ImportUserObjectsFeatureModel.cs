/*
 * Holds the on/off state of Entra user-object import and organization-structure use for one
 * tenant's admin page, and writes it back through the repository. The parameterless constructor
 * builds both checkboxes, offered only when the Mservice module is activated; the data constructor
 * then fills their state from the tenant info.
 */
using System;
using Mimerex.API.Common;
using Mimerex.WebApp.Repository.Common.Interfaces;

namespace Mimerex.WebApp.Models.Admin.Entra
{
    public class ImportUserObjectsFeatureModel : EntraFeatureModel
    {
        public DateTime? LastGenerated { get; set; }

        public FeatureCheckBox ImportIntoAM { get; set; }
        public FeatureCheckBox UseOrganizationStructure { get; set; }

        public ImportUserObjectsFeatureModel()
        {
            Available = true;
            Label = Resources.Localization.ImportUserObjectsFromMicrosoftEntraId;
            Description = Resources.Localization.ImportUserObjectsFromMicrosoftEntraIdDescription;

            ImportIntoAM = new()
            {
                Available = Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.MimerexMservice),
                CheckBoxLabel = Resources.Localization.CreateAndUpdateUserObjects,
                DbColumn = "ImportUserObjects"
            };

            HideDefaultEnableCheckbox = true;

            UseOrganizationStructure = new()
            {
                Available = Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.MimerexMservice),
                CheckBoxLabel = Resources.Localization.UseOrganizationStructure,
                DbColumn = "UseOrganizationStructure"
            };
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so ImportIntoAM and
        /// UseOrganizationStructure exist before their IsEnabled is set.
        /// </summary>
        public ImportUserObjectsFeatureModel(EntraModel model, Mimerex.API.Common.Model.Database.AzureAdTenant adTenantModel, int tenantId) : this()
        {
            // A null tenant model leaves LastGenerated null.
            LastGenerated = adTenantModel?.ScimSecretTokenHashLastGenerated ?? null;

            DbTenantId = model.AzureAdTenantInfo.id;
            TenantId = model.AzureAdTenantInfo.AzureTenantId;

            ImportIntoAM.IsEnabled = model.AzureAdTenantInfo.ImportUserObjects;
            UseOrganizationStructure.IsEnabled = model.AzureAdTenantInfo.UseOrganizationStructure;
        }

        public void Save(IEntraRepository repository, int id)
        {
            // A null MissingRights counts as false; when it is true both columns are stored as
            // disabled whatever the checkboxes say.
            var missingRights = MissingRights == true;
            // Each checkbox writes to the column named by its DbColumn.
            repository.SetFeature(id, ImportIntoAM.DbColumn, ImportIntoAM.IsEnabled && !missingRights);
            repository.SetFeature(id, UseOrganizationStructure.DbColumn, UseOrganizationStructure.IsEnabled && !missingRights);
        }
    }
}
