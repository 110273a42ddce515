namespace Mimerex.API.AM.Model;

/// <summary>
/// An object's name, path and localized type name.
/// </summary>
public class ObjectNameTypeModel
{
    public string Name { get; set; }
    public string Path { get; set; }
    public string ClassName { get; set; }
}
