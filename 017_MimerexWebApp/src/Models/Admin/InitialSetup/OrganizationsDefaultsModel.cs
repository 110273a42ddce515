/*
 * Form model for organization defaults: a default language and time zone picked from caller-filled
 * select lists, a theme, and whether users may change it. It is available with Sd or Am
 * activation, and completion rests on the stored status alone.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Shared.Enums;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class OrganizationsDefaultsModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.OrganizationsDefaults;

    public int DefaultLanguageId { get; set; }

    public IEnumerable<SelectListItem> AllEnabledLocales { get; set; } = null!;

    public string? DefaultTimeZoneUid { get; set; }

    public IEnumerable<SelectListItem> AllTimeZones { get; set; } = null!;

    public Models.Settings.ThemeColor Theme { get; set; } = new(true);

    public int SelectedTheme { get; set; }

    public bool AllowUsersToChangeTheme { get; set; }

    public override bool Available => ActivationHelper.IsSdActivated || ActivationHelper.IsAmActivated;

}
