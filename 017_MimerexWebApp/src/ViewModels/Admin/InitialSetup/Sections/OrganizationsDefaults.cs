/*
 * Form model for organization defaults in initial setup: the chosen language id, time zone id and
 * theme, the select lists offering them, and a theme-change permission.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

using Models.Settings;
using Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;

public class OrganizationsDefaults
{
    public int DefaultLanguageId { get; set; }
    public IEnumerable<SelectListItem> AllEnabledLocales { get; set; }

    public string DefaultTimeZoneUid { get; set; }
    public IEnumerable<SelectListItem> AllTimeZones { get; set; }

    public int SelectedTheme { get; set; }
    /// <summary>
    /// Theme is created with ThemeColor(true), so a fresh instance has a non-null theme.
    /// </summary>
    public ThemeColor Theme { get; set; } = new ThemeColor(true);
    public bool AllowUsersToChangeTheme { get; set; }
}
