namespace Mimerex.API.AM.Model;

/// <summary>
/// The arguments of a function call the language model answers with: a list under "items".
/// </summary>
public class CollectionResponse<T>
{
    public List<T> Items { get; set; }
}
