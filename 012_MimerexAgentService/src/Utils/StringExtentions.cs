/*
 * Lowercases only the first character when it is uppercase, e.g. "DeviceId" becomes "deviceId";
 * null, empty or lowercase-first input comes back unchanged.
 */
namespace Mimerex.AgentService.Utils;
public static class StringExtentions
{
    public static string ToCamelCase(this string str)
    {
        if (string.IsNullOrEmpty(str) || !char.IsUpper(str[0]))
        {
            return str;
        }
        if (str.Length == 1)
        {
            return str.ToLowerInvariant();
        }
        return char.ToLowerInvariant(str[0]) + str.Substring(1);
    }
}
