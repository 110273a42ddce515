/*
 * Turns .NET date patterns into jQuery UI datepicker format by rewriting month and year tokens
 * with regular expressions.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Infrastructure;

public static class DateTimeFormatInfoExtensions
{
    public static string JqueryShortDatePattern(this DateTimeFormatInfo dtfi)
    {
        var format = dtfi.ShortDatePattern;
        return ConvertToJquery(format);
    }

    public static string JqueryLongMonthDatePattern(this DateTimeFormatInfo dtfi)
    {
        var format = "MMMM - yyyy";
        return ConvertToJquery(format);
    }

    static string ConvertToJquery(string format)
    {
        // Order matters: shorter tokens are rewritten first, so the MM and M produced by later
        // steps are not converted again. "M/d/yyyy" becomes "m/d/yy", and "MMMM - yyyy" becomes
        // "MM - yy".
        format = Regex.Replace(format, "([^M]|^)M([^M]|$)", "$1m$2");
        format = Regex.Replace(format, "([^M]|^)MM([^M]|$)", "$1mm$2");
        format = Regex.Replace(format, "([^M]|^)MMM([^M]|$)", "$1M$2");
        format = Regex.Replace(format, "([^M]|^)MMMM([^M]|$)", "$1MM$2");
        format = Regex.Replace(format, "([^y]|^)yy([^y]|$)", "$1y$2");
        format = Regex.Replace(format, "([^y]|^)yyyy([^y]|$)", "$1yy$2");

        return format;
    }
}
