namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class InitialSetupLinksViewModel
{
    public string Action { get; set; }
    public string Controller { get; set; }
    public string LinkName { get; set; }
    public string Path { get; set; }
    public string Suffix { get; set; }
    public InitialSetupLinksViewModel(string action, string controller, string linkName,string path = null,string path_suffix = null)
    {
        Action = action;
        Controller = controller;
        LinkName = linkName;
        Path = path;
        Suffix = path_suffix;

    }
}
