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

    /// <summary>
    /// A ticket command of a custom app, as listed for one ticket, in the shape of an entity
    /// command: its number becomes the id.
    /// </summary>
    public static EntityCommandShowResult CommandDescToShowResult(CommandDesc command)
    {
        return new EntityCommandShowResult
        {
            Id = command.Id.ToString(),
            Entity = Mimerex.API.Common.Model.CustomApps.Entity.Ticket,
            Show = true,
            Name = command.Name,
            Icon = command.Icon,
            Position = command.Position
        };
    }
}
