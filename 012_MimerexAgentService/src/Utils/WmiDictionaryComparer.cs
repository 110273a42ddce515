/*
 * Treats two property dictionaries as the same item when their "__path", "__namespace" and
 * "__class" entries match, ignoring other entries; a missing entry counts as null. Anything that
 * is not such a dictionary is never equal, even to itself, and hashes to 0. GetHashCode combines
 * the same three entries, so equal items hash alike.
 */
namespace Mimerex.AgentService.Utils;
public class WmiDictionaryComparer : IEqualityComparer<object>
{
    private static readonly string[] KeyProperties = ["__path", "__namespace", "__class"];

    public bool Equals(object? x, object? y)
    {
        if (x is not Dictionary<string, object?> dictX || y is not Dictionary<string, object?> dictY)
            return false;

        foreach (var prop in KeyProperties)
        {
            dictX.TryGetValue(prop, out var valX);
            dictY.TryGetValue(prop, out var valY);
            if (!object.Equals(valX, valY))
                return false;
        }
        return true;
    }

    public int GetHashCode(object obj)
    {
        if (obj is not Dictionary<string, object?> dict)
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
