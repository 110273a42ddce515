namespace Mimerex.API.AM.Model.Detection;

/// <summary>
/// What the web app's scan-loading page keeps with each scan it lists: the uploaded file's name
/// and whether the user ticked it for loading.
/// </summary>
public partial class ScanInfo
{
    public string FileName { get; set; }
    public bool Load { get; set; }
}
