/*
 * Teams add-in setup section, available with Teams add-in activation. Completion comes only from
 * the stored status, because Completed is not overridden.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.API.Common;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class MicrosoftTeamsModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.MicrosoftTeams;

    public bool IsLoggedByEntra { get; set; }

    public EntraFeatureModel Notifications { get; set; } = null!;

    /// <summary>
    /// The store URL is format argument 0 and the help link is argument 1.
    /// </summary>
    public string Instructions => string.Format(Localization.GoToMicrosoftTeamsAndAddMIMEREX, DbProperty.TeamsAddinStoreUrl, Help.GetUrl("modules/mimerex-teams-addin/"));

    public override bool Available => ActivationHelper.IsTeamsAddinActivated;
}
