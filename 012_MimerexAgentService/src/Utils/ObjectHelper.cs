/*
 * Normalizes raw values into simpler objects. One-element arrays are unwrapped and uint becomes
 * int. On request, longer 16-bit, byte or char arrays are decoded into strings, and anything else
 * is returned unchanged.
 */
namespace Mimerex.AgentService.Utils;
internal static class ObjectHelper
{
    public static object? GetValue(object? objValue, bool decodeByteArray = false)
    {
        // A one-element array yields its element; a null element becomes an empty string.
        if (objValue is Array arrayValue && arrayValue.Length == 1)
        {
            var value = arrayValue.GetValue(0);
            if (value == null)
            {
                return string.Empty;
            }
            if (value is uint u)
            {
                // In an unchecked context, values above int.MaxValue wrap, e.g. 4294967295 becomes
                // -1.
                return (int)u;
            }
            return value;
        }

        if (decodeByteArray && objValue is Array array && array.Length > 1)
        {
            var elementType = array.GetType().GetElementType();

            // 16-bit elements become UTF-16 code units; every NUL is dropped, not only trailing
            // ones.
            if (elementType == typeof(ushort) || elementType == typeof(short))
            {
                var chars = array.Cast<object>()
                    .Select(v => (char)Convert.ToUInt16(v))
                    .Where(c => c != '\0')
                    .ToArray();

                if (chars.Length > 0)
                {
                    return new string(chars);
                }
            }
            else if (elementType == typeof(byte) || elementType == typeof(sbyte))
            {
                var bytes = array.Cast<object>().Select(b => Convert.ToByte(b)).ToArray();
                // Bytes are read as ASCII up to the first zero, e.g. {65, 66, 0, 67} gives "AB".
                int nullTermIndex = Array.IndexOf(bytes, (byte)0);
                int length = nullTermIndex >= 0 ? nullTermIndex : bytes.Length;
                if (length > 0)
                {
                    return System.Text.Encoding.ASCII.GetString(bytes, 0, length);
                }
            }
            else if (elementType == typeof(char))
            {
                var chars = array.Cast<char>().Where(c => c != '\0').ToArray();
                if (chars.Length > 0)
                {
                    return new string(chars);
                }
            }
        }

        // Also reached when decoding produced no characters, in which case the original array
        // comes back unchanged.
        if (objValue is uint uIntValue)
        {
            return (int)uIntValue;
        }

        return objValue;
    }
}
