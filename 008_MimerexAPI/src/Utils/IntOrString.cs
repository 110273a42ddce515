/*
 * Holds an integer or a string value; each factory method fills at most one of them.
 */
namespace Mimerex.API.Utils
{
    public class IntOrString
    {
        public int? IntValue { get; }

        public string StringValue { get; }

        private IntOrString(int? intValue, string stringValue)
        {
            IntValue = intValue;
            StringValue = stringValue;
        }

        public static IntOrString FromInt(int value)
        {
            return new IntOrString(value, null);
        }

        public static IntOrString FromString(string value)
        {
            return new IntOrString(null, value);
        }

        public override string ToString()
        {
            // The string wins over the number. FromString(null) fills neither and prints as an
            // empty string.
            if (StringValue != null)
                return StringValue;
            if (IntValue.HasValue)
                return IntValue.Value.ToString();
            return string.Empty;
        }
    }
}
