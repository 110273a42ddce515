/*
 * View model for the Intune section of initial setup, holding the Entra sign-in flag, the Intune
 * feature model and instructions with a help link.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

using Resources;
using Models.Admin.Entra;
using Infrastructure;

public class MicrosoftIntune
{
    public bool IsLoggedByEntra { get; set; }
    public EntraFeatureModel Intune { get; set; }
    public string Instructions => string.Format(Localization.InitialSetup_MicrosoftIntune_Instructions, Help.GetUrl("modules/mimerex-endpoint-management-connectors/intune/"));

    /// <summary>
    /// The feature model starts with an empty description and label.
    /// </summary>
    public MicrosoftIntune()
    {
        Intune = new IntuneFeatureModel();
        Intune.Description = string.Empty;
        Intune.Label = string.Empty;
    }
}
