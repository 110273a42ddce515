using Microsoft.Win32;
using Mimerex.AgentService.Utils;

namespace Mimerex.AgentService.Models.Scan;

/// <summary>
/// One registry key with its values, keyed by camelCase name and looked up case-insensitively.
/// </summary>
public class RegistryValue
{
    public RegistryValue(KeyType type, string path, string name = null, object value = null)
    {
        Type = type;
        Path = path;
        // An empty name gives an empty dictionary; otherwise the first item is stored even when
        // its value is null, since the constructor skips IsValidValue.
        Values = string.IsNullOrEmpty(name)
            ? new(StringComparer.OrdinalIgnoreCase)
            : new(StringComparer.OrdinalIgnoreCase)
            {
                { name.ToCamelCase(), value },
            };
    }

    public KeyType Type { get; }

    public string Path { get; set; }

    public Dictionary<string, object> Values { get; }

    /// <summary>
    /// Sets <paramref name="name"/> and <paramref name="value"/> item and transform name into camelCase.
    /// If <paramref name="value"/> is null or empty (for arrays, strings, DateTime), the item is not added.
    /// </summary>
    /// <param name="name">Value name (e.g. Version, DisplayVersion, InstallDate). It will be transformed to camelCase.</param>
    /// <param name="value">Object to store.</param>
    public void AddValue(string name, object value)
    {
        if (IsValidValue(value))
        {
            string key = name.ToCamelCase();
            // A name already present is overwritten, so the last value wins.
            if (!Values.TryAdd(key, value))
            {
                Values[key] = value;
            }
        }
    }

    /// <summary>
    /// Null, blank strings, empty arrays and DateTime.MinValue count as empty; every other value,
    /// including zero, is kept.
    /// </summary>
    private static bool IsValidValue(object value)
    {
        if (value == null)
        {
            return false;
        }

        return value switch
        {
            string s => !string.IsNullOrWhiteSpace(s),
            Array arr => arr.Length > 0,
            DateTime d => d != DateTime.MinValue,
            _ => true
        };
    }

    /// <summary>
    /// Bit flags; Uninstall can be combined with a hive, e.g. LocalMachine | Uninstall = 0x102.
    /// </summary>
    public enum KeyType
    {
        CurrentUser = 0x1,
        LocalMachine = 0x2,
        Uninstall = 0x100
    }
}
