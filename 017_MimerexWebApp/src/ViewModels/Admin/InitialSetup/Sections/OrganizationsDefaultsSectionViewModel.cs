/*
 * Setup section for organization-wide defaults: the constructor copies the default language, time
 * zone and theme choices plus their option lists from the model, and builds two links to the
 * Settings controller. The option lists are ASP.NET Core SelectListItem sequences for dropdowns,
 * and completion depends only on the stored status.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class OrganizationsDefaultsSectionViewModel : InitialSetupSectionViewModel
{
    public OrganizationsDefaultsSectionViewModel(OrganizationsDefaultsModel model, string statusJson) : base(
        model,
        statusJson)
    {
        DefaultLanguageId = model.DefaultLanguageId;
        // The option lists are assigned by reference; they are not enumerated or copied here.
        AllEnabledLocales = model.AllEnabledLocales;
        DefaultTimeZoneUid = model.DefaultTimeZoneUid;
        AllTimeZones = model.AllTimeZones;
        SelectedTheme = model.SelectedTheme;
        Theme = model.Theme;
        AllowUsersToChangeTheme = model.AllowUsersToChangeTheme;
        AdditionalSettingsLinks = BuildAdditionalSettingsLinks();
    }

    public override InitialSetupSection Id => InitialSetupSection.OrganizationsDefaults;
    public override string Title => Localization.OrganizationsDefaults;
    public override string Documentation => Help.GetUrl("ui/administration/initial-setup/org-defaults");
    public override string Description => Localization.InitialSetup_OrganizationsDefaults_Description;
    /// <summary>
    /// An estimate of 1 adds little to the layout's time-weighted percent, e.g. out of a total of
    /// 46 it adds 100/46, about 2.2 points.
    /// </summary>
    public override uint EstimatedTime => 1;
    public int DefaultLanguageId { get; init; }
    public IEnumerable<SelectListItem> AllEnabledLocales { get; init; }
    public string DefaultTimeZoneUid { get; init; }
    public IEnumerable<SelectListItem> AllTimeZones { get; init; }
    public int SelectedTheme { get; init; }
    public ThemeColor Theme { get; init; }
    public bool AllowUsersToChangeTheme { get; init; }
    /// <summary>
    /// The model's Completed flag is ignored: only a stored Completed status makes this true.
    /// </summary>
    public override bool Completed() => Status == InitialSetupStatus.Completed;
    public override IReadOnlyList<InitialSetupLinksViewModel> AdditionalSettingsLinks { get; }

    private static IReadOnlyList<InitialSetupLinksViewModel> BuildAdditionalSettingsLinks()
    {
        // Two links, in order: language and time zone settings, then the web app settings, both
        // with the same breadcrumb prefix placed in Path.
        var links = new List<InitialSetupLinksViewModel>
        {
            new (
                "LanguagesAndTimeZone",
                "Settings",
                Localization.LanguageAndTime,
                Localization.Administration + " - " + Localization.Settings + " - "),

            new (
                "WebApp",
                "Settings",
                Localization.WebApp,
                Localization.Administration + " - " + Localization.Settings + " - ")
        };

        return links;
    }
}
