/*
 * Reads and removes values under HKEY_LOCAL_MACHINE, by default through the 32-bit registry view,
 * with the agent's own key at AgentRegistryKeyPath. The constants name the registry values the
 * agent stores, and some differ from the constant names. For example, LastAutoUpdateDate refers to
 * the value "AutoUpdateLastDetectionDate".
 */
using Microsoft.Win32;

namespace Mimerex.AgentService.Utils;
internal class RegistryUtils
{
    public const string MimerexAgentDeviceId = "MimerexAgentDeviceId";
    public const string AuthenticationCode = "AuthenticationCode";
    public const string LastAutoUpdateDate = "AutoUpdateLastDetectionDate";
    public const string RestApiContactIntervalMinutes = "ScheduleUpdateIntervalMinutes";
    public const string RestAPIUrl = "APIUrl";

    public const string AgentRegistryKeyPath = @"SOFTWARE\ALC\MIMEREX Asset Management\Agent";
    public const string VirtualHostNamePath = @"SOFTWARE\Microsoft\Virtual Machine\Guest\Parameters";
    /// <summary>
    /// Returns null when the agent key is absent, the value is missing, or the value is not a
    /// string, such as a DWORD.
    /// </summary>
    public static string? GetAgentRegistryValue(string keyInRegistry)
    {
        var registryKey = GetRegistryKey(write: false);
        return registryKey?.GetValue(keyInRegistry) as string;
    }

    public static string? GetRegistryValue(string path, string keyInRegistry, RegistryView registry = RegistryView.Registry32, RegistryHive hive = RegistryHive.LocalMachine)
    {
        var baseKey = RegistryKey.OpenBaseKey(hive, registry);
        var key = baseKey.OpenSubKey(path, writable: false);
        var value = key?.GetValue(keyInRegistry) as string;

        return value;
    }

    /// <summary>
    /// True whenever the agent key exists, even if it holds no values.
    /// </summary>
    public static bool AreSomeValuesInRegistry()
    {
        return GetRegistryKey() != null;
    }

    private static RegistryKey? GetRegistryKey(bool write = false)
    {
        var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        return baseKey.OpenSubKey(AgentRegistryKeyPath, write);
    }

    /// <summary>
    /// Deletes the key at path and all its subkeys; returns false without deleting anything when
    /// the key does not exist.
    /// </summary>
    public static bool RemoveRegistryKey(string path)
    {
        var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        using (var key = baseKey.OpenSubKey(path, true))
        {
            if (key == null)
            {
                return false;
            }
            baseKey.DeleteSubKeyTree(path);
            return true;
        }
    }
}
