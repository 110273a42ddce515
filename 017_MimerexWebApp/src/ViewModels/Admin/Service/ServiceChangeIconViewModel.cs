/*
 * Icon picker data: the selected library icon id, kept as a string, and the icons with their raw
 * byte content.
 */
namespace Mimerex.WebApp.ViewModels.Admin.Service;

public class ServiceChangeIconViewModel
{
    public string SelectedLibraryIconId { get; set; }
    public IEnumerable<ServiceIconViewModel> LibraryIcons { get; set; }
}

public class ServiceIconViewModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public bool SystemIcon { get; set; }
    public byte[] Content { get; set; }
}
