/*
 * Describes a link to another settings page for a setup section, by MVC action and controller plus
 * display text.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class InitialSetupLinksViewModel
{
    public string Action { get; set; }
    public string Controller { get; set; }
    public string LinkName { get; set; }
    public string Path { get; set; }
    public string Suffix { get; set; }
    public string Text { get; set; }
    /// <summary>A prefix ending in " - " shown before the text (the page's place in the menu), or null.</summary>
    public string BreadcrumbAppendix { get; set; }
    public int? NumberOfTenants { get; set; }
    /// <summary>
    /// Needs all five arguments, since none has a default.
    /// </summary>
    public InitialSetupLinksViewModel(string action, string controller, string text, string breadcrumbAppendix, int? numberOfTenants)
    {
        Action = action;
        Controller = controller;
        Text = text;
        BreadcrumbAppendix = breadcrumbAppendix;
        NumberOfTenants = numberOfTenants;
    }
    /// <summary>
    /// A call with four or five strings binds here, as the sections' calls do, so their localized
    /// name lands in LinkName, the prefix in Path and any fifth string in Suffix.
    /// </summary>
    public InitialSetupLinksViewModel(string action, string controller, string linkName,string path = null,string path_suffix = null)
    {
        Action = action;
        Controller = controller;
        LinkName = linkName;
        Path = path;
        Suffix = path_suffix;

    }
}
