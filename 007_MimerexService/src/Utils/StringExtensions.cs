/*
 * Cuts a string to at most maxLength characters, so "abcdef" with 3 gives "abc"; null or empty
 * input is returned unchanged.
 */
namespace Mimerex.Service.Utils;

internal static class StringExtensions
{
    public static string Truncate(this string input, int maxLength)
    {
        if (string.IsNullOrEmpty(input)) return input;

        if (input.Length > maxLength)
        {
            return input.Substring(0, maxLength);
        }

        return input;
    }
}
