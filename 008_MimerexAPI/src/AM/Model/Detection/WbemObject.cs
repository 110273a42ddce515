/*
 * Wraps a tblWbemObject row so that WMI property text can be written into its columns by name and
 * then stored. SetValue finds the column by reflection and converts the text according to the
 * column's type, using WmiDateToDateTime for date columns. SaveGetId hands the filled object to
 * the repository and returns the stored id. The date parser tries a fixed list of formats in order
 * and returns null when none fits.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

using NLog;

namespace Mimerex.API.AM.Model.Detection
{
    class WbemObject : tblWbemObject
    {
        private readonly IDetectionRepository detectionRepository;
        private readonly ILogger logger;

        public WbemObject(IDetectionRepository detectionRepository, ILogger logger)
        {
            this.detectionRepository = detectionRepository;
            this.logger = logger;
        }

        /// <summary>
        /// Null is ignored, leaving the column unchanged. Other text is cut to 255 characters
        /// before conversion, and columns of types not listed below are left untouched.
        /// </summary>
        public void SetValue(string propertyName, string value)
        {
            if (value == null)
            {
                return;
            }
            if (value.Length > 255)
            {
                value = value.Substring(0, 255);
            }
            System.Reflection.PropertyInfo prop = GetType().GetProperty(propertyName);
            if (prop == null)
            {
                // An unknown column name throws, so callers must pass property names that exist on
                // this object.
                throw new NullReferenceException("tblWbemObject: Unknown column name: '" + propertyName + "'");
            }

            Type type = prop.PropertyType;
            if (type == typeof(string))
            {
                prop.SetValue(this, value);
            }
            else if (type == typeof(bool) || type == typeof(bool?))
            {
                // Only the exact text 1 gives true; any other text, including True, gives false.
                prop.SetValue(this, value == "1");
            }
            else if (type == typeof(double) || type == typeof(double?))
            {
                // WMI writes decimals with a point whatever the server's culture; non-numeric text
                // throws FormatException, which aborts storing the whole object.
                prop.SetValue(this, Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (type == typeof(int) || type == typeof(int?))
            {
                // Convert without a culture argument uses the current culture, and text that is
                // not a whole number in range throws.
                prop.SetValue(this, Convert.ToInt32(value));
            }
            else if (type == typeof(long) || type == typeof(long?))
            {
                prop.SetValue(this, Convert.ToInt64(value));
            }
            else if (type == typeof(DateTime) || type == typeof(DateTime?))
            {
                // An unrecognized format gives null and a warning, and the column is then set to
                // null.
                DateTime? date = WmiDateToDateTime(value);
                if (value != null && date == null)
                {
                    logger.Warn("Unknown date format '{value}'", value);
                }
                prop.SetValue(this, WmiDateToDateTime(value));
            }
        }

        public long SaveGetId()
        {
            return detectionRepository.StoreWbemObject(this);
        }

        /// <summary>
        /// Each regex below selects one format, and the first one that matches decides. If parsing
        /// fails for that format, null is returned without trying later patterns. Every parse
        /// assumes local time.
        /// </summary>
        public static DateTime? WmiDateToDateTime(string date)
        {
            if (date == null)
            {
                return null;
            }

            // "10. 02. 2013 9:24:12"
            var regDate = new System.Text.RegularExpressions.Regex("^[0-9]{1,2}[.][ ]{0,1}[0-9]{1,2}[.][ ]{0,1}[0-9]{4} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$");
            if (regDate.IsMatch(date))
            {
                // Removing spaces turns the sample above into 10.02.20139:24:12, which
                // d.M.yyyyH:m:s reads as day 10, month 2, 9:24:12.
                date = date.Replace(" ", "");
                if (DateTime.TryParseExact(date, "d.M.yyyyH:m:s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime result))
                {
                    return result;
                }
                return null;
            }

            // "2013-02-10 7:42:58:027"
            var regDateTime = new System.Text.RegularExpressions.Regex("^[0-9]{4}-[0-9]{1,2}-[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}:[0-9]{3}$");
            if (regDateTime.IsMatch(date))
            {
                if (DateTime.TryParseExact(date, "yyyy-M-d H:m:s:fff", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime result))
                {
                    return result;
                }
                return null;
            }

            //"20140202090137.000000+060"
            var regDateTimeMs = new System.Text.RegularExpressions.Regex("^[0-9]{14}[.][0-9]{6}[+-][0-9]{3}$");
            if (regDateTimeMs.IsMatch(date))
            {
                // The regex allows exactly 25 characters, so this always cuts off the sign and
                // three-digit offset; the time is read as local with no offset applied.
                if (date.Length > 21)
                {
                    date = date.Substring(0, 21);
                }
                if (DateTime.TryParseExact(date, "yyyyMMddHHmmss.ffffff", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime result))
                {
                    return result;
                }
                return null;
            }

            // "20121031141953"
            var regDateTimeMsLocal = new System.Text.RegularExpressions.Regex("^[12][0-9]{13}$");
            // Fourteen digits starting with 1 or 2, read as year, month, day, hour, minute and
            // second.
            if (regDateTimeMsLocal.IsMatch(date))
            {
                if (DateTime.TryParseExact(date, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime result))
                {
                    return result;
                }
                return null;
            }

            // 29.1.2008
            var regExpDateAmerican = new System.Text.RegularExpressions.Regex("^[0-9]{1,2}[.][ ]{0,1}[0-9]{1,2}[.][ ]{0,1}[0-9]{4}$");
            // Parsed day first, so 29.1.2008 gives day 29, month 1.
            if (regExpDateAmerican.IsMatch(date))
            {
                date = date.Replace(" ", "");
                if (DateTime.TryParseExact(date, "d.M.yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime result))
                {
                    return result;
                }
                return null;
            }

            // "6/30/2025"
            var regExpDateAmericanSlash = new System.Text.RegularExpressions.Regex(@"^[0-9]{1,2}\/[0-9]{1,2}\/[0-9]{4}$");
            // Slash forms are read month first, unlike the dotted forms above.
            if (regExpDateAmericanSlash.IsMatch(date))
            {
                if (DateTime.TryParseExact(date, "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime result))
                {
                    return result;
                }
                return null;
            }

            // "1/31/2024 1:51:00 AM"
            var regExpAmerican = new System.Text.RegularExpressions.Regex(@"^[0-9]{1,2}\/[0-9]{1,2}\/[0-9]{4} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2} (AM|PM)$");
            if (regExpAmerican.IsMatch(date))
            {
                if (DateTime.TryParseExact(date, "M/d/yyyy h:m:s tt", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime result))
                {
                    return result;
                }
                return null;
            }

            // "23.2.21 3:10:42"
            var regDateTimeUglish = new System.Text.RegularExpressions.Regex("^[0-9]{1,2}[.][0-9]{1,2}[.][0-9]{2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$");
            // Two-digit years follow the invariant culture's century rule, so 21 becomes 2021.
            if (regDateTimeUglish.IsMatch(date))
            {
                if (DateTime.TryParseExact(date, "d.M.yy H:m:s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime result))
                {
                    return result;
                }
                return null;
            }

            // Text that matches none of the patterns, including empty text, returns null.
            return null;
        }
    }
}
