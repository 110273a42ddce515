namespace Mimerex.WebApp.Models.Commands;

/// <summary>
/// Icon data given either as an image URL or as a named Fabric icon, plus CSS class and colour.
/// </summary>
public class CommandIcon
{
    public string IconUrl { get; set; }
    public string FabricIconName { get; set; }
    public string IconClass { get; set; }
    public string IconColor { get; set; }

    /// <summary>
    /// Command bars travel as JSON and are read back (the detail-commands actions); the reader
    /// builds icons through this constructor.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public CommandIcon(string iconUrl, string fabricIconName = null, string iconClass = "", string iconColor = "")
    {
        IconUrl = iconUrl;
        FabricIconName = fabricIconName;
        IconClass = iconClass;
        IconColor = iconColor;
    }

    /// <summary>
    /// A named Fabric icon without an image URL.
    /// </summary>
    public CommandIcon(string fabricIconName) : this(null, fabricIconName)
    {
    }
}
