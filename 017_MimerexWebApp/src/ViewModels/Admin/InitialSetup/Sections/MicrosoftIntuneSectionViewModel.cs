/*
 * Setup section for the Intune feature: the constructor copies its model's Entra feature,
 * instructions and IsLoggedByEntra flag, wraps the feature in an EntraFeatureViewModel and builds
 * one settings link. Completion comes from the base, so either a stored Completed status or the
 * model's own Completed flag counts.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class MicrosoftIntuneSectionViewModel : InitialSetupSectionViewModel
{
    public MicrosoftIntuneSectionViewModel(MicrosoftIntuneModel model, string statusJson) : base(
        model,
        statusJson)
    {
        // Holds the same value as Intune.MissingRights, taken straight from the feature model.
        MissingRightsIntune = model.Intune.MissingRights.Value;
        IsIntuneEnabled = model.IsIntuneFeatureEnbled;
        Intune = new EntraFeatureViewModel(model.Intune);
        IntuneInstructions = model.Instructions;
        IsLoggedByEntra = model.IsLoggedByEntra;
        // Setting the overriding property here replaces the base's empty link array for this
        // section.
        AdditionalSettingsLinks = BuildAdditionalSettingsLinks();
    }

    public override InitialSetupSection Id => InitialSetupSection.MicrosoftIntune;
    public override string Title => Localization.MicrosoftIntune;
    public override string Documentation => Help.GetUrl("ui/administration/initial-setup/ms-intune");
    public override string Description => Localization.InitialSetup_MicrosoftIntune_Description;
    public override uint EstimatedTime => 5;
    public bool MissingRightsIntune { get; init; }
    public bool IsIntuneEnabled { get; init; }
    public EntraFeatureViewModel Intune { get; init; }
    public string IntuneInstructions { get; init; }
    public bool IsLoggedByEntra { get; init; }
    public override IReadOnlyList<InitialSetupLinksViewModel> AdditionalSettingsLinks { get; }

    private static IReadOnlyList<InitialSetupLinksViewModel> BuildAdditionalSettingsLinks()
    {
        // The four-string call sets LinkName to the Entra name and Path to the breadcrumb prefix.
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
    

}
