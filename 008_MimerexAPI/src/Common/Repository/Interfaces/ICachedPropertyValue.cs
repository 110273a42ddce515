namespace Mimerex.API.Common.Repository.Interfaces
{
    /// <summary>
    /// A stored setting whose reads are cached; TryGetValue looks at the cache only.
    /// </summary>
    public interface ICachedPropertyValue<T> : IPropertyValue<T>
    {
        bool TryGetValue(out T value);
    }
}
