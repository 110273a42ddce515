namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// A custom command as offered to the user: id, name, icon and position in the menu.
/// </summary>
public class CommandDesc
{
    public int id;
    public string name;
    public string icon;
    public int position;

    public int Id { get => id; set => id = value; }
    public string Name { get => name; set => name = value; }
    public string Icon { get => icon; set => icon = value; }
    public int Position { get => position; set => position = value; }
}
