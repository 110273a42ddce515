/*
 * View model for the user provisioning setup step. Its text picks the Entra or Windows localized
 * wording, each with its own help link, according to the Entra sign-in flag. It also holds a
 * token-generation model and portrait and presence feature models whose descriptions are filled
 * with localized consent text.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

using Resources;
using Models.Admin.Entra;
using Settings;
using Infrastructure;

public class UserProvisioning
{
    public bool IsLoggedByEntra { get; set; }
    public GenerateTokenViewModel GenerateToken { get; set; }
    public string Text
    {
        get
        {
            if (IsLoggedByEntra)
                return string.Format(Localization.InitialSetup_UserProvisioning_Text_Entra, Help.GetUrl("ui/administration/initial-setup/user-provisioning"));
            return string.Format(Localization.InitialSetup_UserProvisioning_Text_Windows, Help.GetUrl("admin-guide/users/authentication/"));
        }
    }
    public EntraFeatureModel Portraits { get; set; }
    public EntraFeatureModel UserPresence { get; set; }

    /// <summary>
    /// GenerateToken is not created here and stays null until it is assigned.
    /// </summary>
    public UserProvisioning()
    {
        Portraits = new UserPortraitsFeatureModel();
        Portraits.Description = Localization.ProvideConsentToImportUsersPortraits;

        UserPresence = new UserPresenceFeatureModel();
        UserPresence.Description = Localization.ProvideConsentToDisplayPresenceStatus;
    }
}
