namespace Mimerex.API.ExternService.WebService.Model;

/// <summary>
/// A solver group (role) as the web service lists it: id, name and description.
/// </summary>
public class GroupInfo
{
    public GroupInfo()
    {
    }

    public GroupInfo(int id, string name, string description)
    {
        Id = id;
        Name = name;
        Description = description;
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}
