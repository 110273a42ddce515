/*
 * Formats doubles as text, either through a locale taken from the current person or as plain
 * decimal notation.
 */
using System.Globalization;

namespace Mimerex.WebApp.Infrastructure
{
    public static class DoubleExtensions
    {
        public static string ToLocalizedString(this double value, int? precision = null, int? localeId = null)
        {
            return Mimerex.API.Utils.DoubleExtensions.ToLocalizedString(value, localeId ?? PersonPrincipal.CurrentPerson.LocaleId(), precision);
        }

        public static string ToDecimalString(this double value, bool invariant = false)
        {
            // Allows up to 14 decimal places with no trailing zeros or exponent, so 2.50 gives
            // "2.5" and 3.0 gives "3".
            string format = "0.##############";
            return !invariant ? value.ToString(format) : value.ToString(format, CultureInfo.InvariantCulture);
        }

    }
}
