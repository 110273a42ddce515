namespace Mimerex.WebApp.Models.Helpers;

/// <summary>
/// Route values of a link to a detail whose action takes the record's key as "id".
/// </summary>
public class ModelKeyPack<T>
{
    public T id { get; }

    public ModelKeyPack(T id)
    {
        this.id = id;
    }
}
