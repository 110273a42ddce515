/*
 * Setup section for Microsoft 365 license data: the constructor wraps the model's
 * MicrosoftLicenses feature in an EntraFeatureViewModel, copies its missing-rights and enable
 * flags, and builds one link to the Entra settings page. It keeps the base completion rule, a
 * stored Completed status or the model's Completed flag.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class MicrosoftLicensesViewModel : InitialSetupSectionViewModel
{
    public MicrosoftLicensesViewModel(MicrosoftLicensesModel model, string statusJson) : base(
        model,
        statusJson)
    {
        MicrosoftLicenses = new EntraFeatureViewModel(model.MicrosoftLicenses);
        // Same value as MicrosoftLicenses.MissingRights, kept as a top-level property too.
        MissingRights = model.MicrosoftLicenses.MissingRights.Value;
        IsLoggedByEntra = model.IsLoggedByEntra;
        IsMicrosoftLicensesEnabled = model.IsMicrosoftLicensesEnabled;
        AdditionalSettingsLinks = BuildAdditionalSettingsLinks();
    }

    public override InitialSetupSection Id => InitialSetupSection.MicrosoftLicenses;
    public override string Title => Localization.Microsoft365Licenses;
    public override uint EstimatedTime => 5;
    public override string Documentation => Help.GetUrl("ui/administration/initial-setup/m365-license-optimization");
    public override string Description => Localization.InitialSetup_MicrosoftLicenses_Description;
    public EntraFeatureViewModel MicrosoftLicenses { get; init; }
    public bool MissingRights { get; init; }
    public bool IsLoggedByEntra { get; init; }
    public bool IsMicrosoftLicensesEnabled { get; init; }
    /// <summary>
    /// Overrides the base property, so readers get the list built in the constructor instead of the
    /// base's empty array.
    /// </summary>
    public override IReadOnlyList<InitialSetupLinksViewModel> AdditionalSettingsLinks { get; }

    private static IReadOnlyList<InitialSetupLinksViewModel> BuildAdditionalSettingsLinks()
    {
        // Built fresh for each instance; the fourth string goes to Path through the
        // optional-parameter constructor.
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
