namespace Mimerex.Service.Utils;

/// <summary>
/// Collection helpers two services use (they imported them from Azure DevOps client libraries,
/// which are not used here).
/// </summary>
internal static class EnumerableExtensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items) => items == null || !items.Any();

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
            action(item);
    }
}
