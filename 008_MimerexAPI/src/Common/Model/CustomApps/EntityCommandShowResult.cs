namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// Whether an entity command of a custom app is shown for a record, and how.
/// </summary>
public class EntityCommandShowResult
{
    public string Id { get; set; }
    public Entity? Entity { get; set; }
    public bool Show { get; set; }
    public string Name { get; set; }
    public string Icon { get; set; }
    public int Position { get; set; }
}
