/*
 * Formats a double as a number string for a Windows locale id. It uses either a fixed count of
 * decimals or, when none is given, up to MaxPrecision decimals with trailing zeros dropped. The
 * value is formatted as a decimal first, and the double itself is formatted only when it does not
 * fit into decimal.
 */
using System;
using System.Globalization;
using Mimerex.API.Resources;

namespace Mimerex.API.Utils
{
    public static class DoubleExtensions
    {
        public const int MaxPrecision = 14;

        public static string ToLocalizedString(this double value, int localeId, int? precision = null)
        {
            string localizedValue;
            var numberFormatInfo = new CultureInfo(localeId).NumberFormat;

            // A null precision fails both comparisons and passes; otherwise only 0 to MaxPrecision
            // is accepted.
            if (precision > MaxPrecision)
                throw new ArgumentOutOfRangeException(nameof(precision),
                    string.Format(Localization.DecimalPlacesCountError, MaxPrecision));

            if (precision < 0)
                throw new ArgumentOutOfRangeException(nameof(precision), Localization.DecimalPlacesNegativeError);

            try
            {
                var decimalValue = Convert.ToDecimal(value);

                if (!precision.HasValue)
                {
                    numberFormatInfo.NumberDecimalDigits = MaxPrecision;
                    // Trailing zeros and then a dangling separator are trimmed. In an en-US
                    // locale, 2.5 gives "2.50000000000000" and then "2.5", and 2.0 ends as "2".
                    // The "N" format also inserts group separators, as in "1,234.5".
                    localizedValue = decimalValue.ToString("N" + MaxPrecision, numberFormatInfo).TrimEnd('0')
                        .TrimEnd(numberFormatInfo.NumberDecimalSeparator[0]);
                }
                else
                {
                    numberFormatInfo.NumberDecimalDigits = precision.Value;
                    localizedValue = decimalValue.ToString("N" + precision, numberFormatInfo);
                }
            }
            catch (OverflowException)
            {
                // Reached when Convert.ToDecimal overflows, for example for 1e30, which lies
                // beyond decimal's range; the same two branches then format the double.
                if (!precision.HasValue)
                {
                    numberFormatInfo.NumberDecimalDigits = MaxPrecision;
                    localizedValue = value.ToString("N" + MaxPrecision, numberFormatInfo).TrimEnd('0')
                        .TrimEnd(numberFormatInfo.NumberDecimalSeparator[0]);
                }
                else
                {
                    numberFormatInfo.NumberDecimalDigits = precision.Value;
                    localizedValue = value.ToString("N" + precision, numberFormatInfo);
                }
            }

            return localizedValue.ReplaceNonBreakingSpaces();
        }
    }
}
