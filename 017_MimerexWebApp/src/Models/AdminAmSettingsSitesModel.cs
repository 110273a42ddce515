/*
 * Builds the asset management settings tiles that the current user may see, based on their roles
 * and on which modules are activated. The constructor works in two phases. First it decides which
 * tiles exist, holding each one in a local variable. Then it appends the non-null tiles in a fixed
 * order. This keeps the display order apart from the grouping of the permission checks.
 */
using System.Collections.Generic;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class AdminAmSettingsSitesModel : SettingsSitesModel
    {
        public AdminAmSettingsSitesModel()
        {
            // The list starts empty on every construction. A user who passes none of the checks
            // below gets an empty list, not a null one.
            SettingsSites = new List<SettingsSite>();

            // Each local stays null unless a condition below creates it, and null means the tile
            // is left out of the final list.
            SettingsSite general = null;
            SettingsSite swLib = null;
            SettingsSite detection = null;
            SettingsSite sccm = null;
            SettingsSite automaticMonitorCreation = null;
            SettingsSite software = null;
            SettingsSite assetAssignment = null;
            SettingsSite assetCheck = null;
            SettingsSite electronicHandoverForms = null;

            // Only admins and settings managers get the general and module tiles. Users who hold
            // only the asset roles skip this block but can still get the asset assignment and
            // asset check tiles further down.
            if (PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager())
            {
                // The arguments are the display name, the action, the controller and the
                // description. Every tile in this model routes to the SettingsAM controller.
                general = new SettingsSite(Localization.General, "GeneralSettings", "SettingsAM", Localization.GeneralSettingsForAM);

                if (ActivationHelper.IsSoftwareAssetManagementActivated)
                {
                    // This tile and the Software tile below share the same activation check, so
                    // they appear together or not at all.
                    swLib = new SettingsSite(Localization.SwLib, "SwProductsLibrary", "SettingsAM",
                        Localization.SettingsForSwLib);
                }

                if (ActivationHelper.IsDiscoveryAgentActivated)
                {
                    detection = new SettingsSite(Localization.Detection, "DetectionSettings", "SettingsAM",
                    Localization.SettingsForDetections);
                }

                // The SCCM tile needs the endpoint connectors module and also requires
                // SaaS_HideSettings to be false. If the settings are hidden, it is left out even
                // when the module is active.
                if(ActivationHelper.IsEndpointConnectorsActivated && !DbProperty.SaaS_HideSettings)
                {
                    sccm = new SettingsSite(Localization.MSSccmConnections, "SccmConnections", "SettingsAM",
                    Localization.MSSccmConnectionsSettingsDesc);
                }
                

                // This condition is the union of the detection and SCCM conditions, so the tile
                // shows whenever either of those two would. Example: discovery off, connectors on
                // and hide false gives SCCM and automatic monitor creation but no detection tile.
                if (ActivationHelper.IsDiscoveryAgentActivated || (ActivationHelper.IsEndpointConnectorsActivated && !DbProperty.SaaS_HideSettings))
                {
                    automaticMonitorCreation = new SettingsSite(Localization.AutomaticMonitorCreation, "AutomaticMonitorCreation", "SettingsAM",
                   Localization.AutomaticMonitorCreationDesc);
                }

               

                if (ActivationHelper.IsSoftwareAssetManagementActivated)
                {
                    software = new SettingsSite(Localization.Software, "Software", "SettingsAM",
                        Localization.SettingsForSoftware);
                }

                if (ActivationHelper.IsElectronicHandoverFormsActivated)
                {
                    electronicHandoverForms = new SettingsSite(Localization.ElectronicHandoverForms, "ElectronicHandoverForms", "SettingsAM",
                        Localization.SettingsForDocumentSigns);
                }
                
            }

            // The module check comes before the role check. If neither asset module is active, no
            // role can produce these two tiles.
            if (ActivationHelper.IsAMAutopilotActivated || ActivationHelper.IsInventoryAuditsActivated)
            {
                // Any one of these is enough: admin, one of the three global asset roles, or
                // settings manager.
                if (PersonPrincipal.CurrentPerson.IsAdmin()
                    || PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.AmAssetAssignment, true)
                    || PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.AmAssetCheck, true)
                    || PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.AmAdvancedAssetCheck, true)
                    || PersonPrincipal.CurrentPerson.IsSettingsManager()
                    )
                {
                    if (ActivationHelper.IsAMAutopilotActivated)
                    {
                        assetAssignment = new SettingsSite(Localization.AssetAssignment, "AssetAssignment", "SettingsAM",
                          Localization.SettingsForAssetAssignment);
                    }


                    if (ActivationHelper.IsAMAutopilotActivated || ActivationHelper.IsInventoryAuditsActivated)
                    {
                        assetCheck = new SettingsSite(Localization.AssetCheck, "AssetCheck", "SettingsAM",
                        Localization.SettingsForWebAssetCheck);
                    }
                }
            }


            // The tiles are added in this order regardless of when they were created. For example,
            // electronic handover forms is created in the first block but is listed last, after
            // asset assignment and asset check.
            if (general != null)
                SettingsSites.Add(general);

            if (swLib != null)
                SettingsSites.Add(swLib);

            if (detection != null)
                SettingsSites.Add(detection);

            if (sccm != null)
                SettingsSites.Add(sccm);

            if (automaticMonitorCreation != null)
                SettingsSites.Add(automaticMonitorCreation);

            if (software != null)
                SettingsSites.Add(software);

            if (assetAssignment != null)
                SettingsSites.Add(assetAssignment);

            if (assetCheck != null)
                SettingsSites.Add(assetCheck);

            if (electronicHandoverForms != null)
                SettingsSites.Add(electronicHandoverForms);
        }
    }
}
