namespace Mimerex.AgentService.Utils;
/// <summary>
/// Treats two associator relations (path1, path2) as the same when both paths match. Any
/// non-dictionary is never equal, even to itself.
/// </summary>
public class AssociatorDictionaryComparer : IEqualityComparer<object>
{
    private static readonly string[] KeyProperties = ["path1", "path2"];

    public bool Equals(object? x, object? y)
    {
        if (x is not Dictionary<string, string> dictX || y is not Dictionary<string, string> dictY)
            return false;

        foreach (var prop in KeyProperties)
        {
            dictX.TryGetValue(prop, out var valX);
            dictY.TryGetValue(prop, out var valY);
            if (!string.Equals(valX, valY))
                return false;
        }
        return true;
    }

    public int GetHashCode(object obj)
    {
        if (obj is not Dictionary<string, string> dict)
            return 0;

        int hash = 17;
        foreach (var prop in KeyProperties)
        {
            dict.TryGetValue(prop, out var val);
            hash = (hash * 31) + (val?.GetHashCode() ?? 0);
        }
        return hash;
    }
}
