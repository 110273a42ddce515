/*
 * Defines the Entra user-import feature and its two sub-options. Unlike the consent-based
 * features, it sets no application type or permissions, marks itself available in the constructor
 * and hides the base enable checkbox. Each sub-option is a FeatureCheckBox with its own label and
 * database column.
 */
using System;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Admin.Entra
{
    public class ImportUsersFeatureModel : EntraFeatureModel
    {
        public DateTime? LastGenerated { get; set; }
        public FeatureCheckBox ImportIntoAM { get; set; }
        public FeatureCheckBox UseOrganizationStructure { get; set; }

        public ImportUsersFeatureModel()
        {
            Available = true;
            Label = Localization.ImportUsersFromMicrosoftEntraId;
            Description = Localization.ImportUserObjectsFromMicrosoftEntraIdDescription;
            ImportIntoAM = new FeatureCheckBox()
            {
                CheckBoxLabel = Localization.CreateAndUpdateUserObjects,
                DbColumn = "ImportUserObjects"
            };
            // Hiding the default checkbox leaves the two FeatureCheckBox items as the visible
            // toggles, each bound to its own DbColumn.
            HideDefaultEnableCheckbox = true;
            UseOrganizationStructure = new FeatureCheckBox()
            {
                CheckBoxLabel = Localization.UseOrganizationStructure,
                DbColumn = "UseOrganizationStructure"
            };
        }
    }

    /// <summary>
    /// A smaller toggle with the same IsEnabled, DbColumn, Available and CheckBoxLabel shape as
    /// EntraFeatureModel, but without permissions or tenant data.
    /// </summary>
    public class FeatureCheckBox
    {
        public bool IsEnabled { get; set; }
        public string DbColumn { get; set; }
        public bool Available { get; set; }
        public string CheckBoxLabel { get; set; }
    }
}
