namespace Mimerex.API.AM.Model;

/// <summary>
/// An object type (class) as it is edited: its name, icon, default template and the template its
/// objects' names are built from.
/// </summary>
public class GetObjectTypeModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int? IconId { get; set; }
    public int? DefaultTemplateId { get; set; }
    public string ObjectNameTemplate { get; set; }
}
