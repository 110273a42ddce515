using System;
using System.Globalization;

namespace Mimerex.API.Utils
{
    public static class ObjectExtensions
    {
        public static double GetDoubleValue(this object value, int localeId)
        {
            double result = 0;
            bool nextTry = true;
            try
            {
                if (value is string s)
                {
                    try
                    {
                        result = s.ToDoubleValue(localeId);
                        nextTry = false;
                    }
                    catch
                    {

                    }
                }
                if (nextTry)
                {
                    try
                    {
                        // Non-strings land here directly, so an int 3 gives 3.0 and null gives 0.
                        result = Convert.ToDouble(value);
                    }
                    catch
                    {
                        // The Number style accepts "." as the decimal point and "," as the group
                        // separator, so "1,234.5" gives 1234.5.
                        result = double.Parse(value.ToString(), NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            catch
            {
                throw new FormatException($"Value '{value}' is not a valid number.");
            }
            return result;
        }
    }
}
