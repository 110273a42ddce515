namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// A custom view of a ticket offered by a custom app: its name and the URL that shows it.
/// </summary>
public class CustomViewDesc
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
}
