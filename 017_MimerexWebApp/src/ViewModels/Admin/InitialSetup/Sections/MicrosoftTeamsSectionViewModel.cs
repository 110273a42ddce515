/*
 * Setup section for Teams notifications: the constructor wraps the model's Notifications feature,
 * copies its missing-rights flag and instructions, and builds one link to the Entra settings page.
 * Completion is defined here rather than in the base.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class MicrosoftTeamsSectionViewModel : InitialSetupSectionViewModel
{
    public MicrosoftTeamsSectionViewModel(MicrosoftTeamsModel model, string statusJson) : base(
        model,
        statusJson)
    {
        // Copied once as a bool; Completed() reads it, so later changes to the model don't affect
        // completion.
        MissingRightsNotifications = model.Notifications.MissingRights.Value;
        NotificationsInstructions = model.Instructions;
        Notifications = new EntraFeatureViewModel(model.Notifications);
        IsLoggedByEntra = model.IsLoggedByEntra;
        AdditionalSettingsLinks = BuildAdditionalSettingsLinks();
    }

    public override InitialSetupSection Id => InitialSetupSection.MicrosoftTeams;
    public override string Title => Localization.MicrosoftTeams;
    public override string Documentation => Help.GetUrl("ui/administration/initial-setup/ms-teams");
    public override string Description => Localization.InitialSetup_MicrosoftTeams_Description;
    public override uint EstimatedTime => 5;
    public bool MissingRightsNotifications { get; init; }
    public string NotificationsInstructions { get; init; }
    public EntraFeatureViewModel Notifications { get; init; }
    public bool IsLoggedByEntra { get; init; }
    public override IReadOnlyList<InitialSetupLinksViewModel> AdditionalSettingsLinks { get; }

    private static IReadOnlyList<InitialSetupLinksViewModel> BuildAdditionalSettingsLinks()
    {
        // As in the other Entra-based sections, the four strings bind to the LinkName/Path
        // constructor.
        var links = new List<InitialSetupLinksViewModel>
        {
            new (
                "Index",
                "Entra",
                Localization.MicrosoftEntraId,
                Localization.Administration + " - " + Localization.Settings + " - ")
        };

        return links;
    }

    public override bool Completed()
    {
        var result = Status == InitialSetupStatus.Completed;
        result |= MissingRightsNotifications;

        return result;
    }
}
