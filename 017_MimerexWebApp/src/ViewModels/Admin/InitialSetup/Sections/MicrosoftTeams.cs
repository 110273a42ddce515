/*
 * View model for the Teams section of initial setup. Its instructions combine the stored Teams
 * add-in store URL with a help link, and the notifications feature model starts with localized
 * consent text and a localized label.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

using Resources;
using Models.Admin.Entra;
using API.Common;
using Infrastructure;

public class MicrosoftTeams
{
    public bool IsLoggedByEntra { get; set; }
    public EntraFeatureModel Notifications { get; set; }
    public string Instructions => string.Format(Localization.GoToMicrosoftTeamsAndAddMIMEREX, DbProperty.TeamsAddinStoreUrl, Help.GetUrl("modules/mimerex-teams-addin/"));

    public MicrosoftTeams()
    {
        Notifications = new TeamsNotificationsFeatureModel();
        Notifications.Description = Localization.ProvideConsentToReceiveNotifications;
        Notifications.Label = Localization.NotificationsInMicrosoftTeams;
    }
}
