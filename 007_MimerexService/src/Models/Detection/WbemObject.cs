/*
 * A tblWbemObject row is filled column by column from strings and then stored through the
 * repository, which returns its id. SetValue uses reflection to find the public property with the
 * given column name and converts the string to that property's type. WmiDateToDateTime turns a
 * WMI-style timestamp into a DateTime and is also used for DateTime columns.
 */
using System;
using System.Globalization;
using System.Reflection;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Repository;

namespace Mimerex.Service.Models.Detection
{
    internal class WbemObject : tblWbemObject
    {
        private readonly IDetectionRepository detectionRepository;

        public WbemObject(IDetectionRepository detectionRepository)
        {
            this.detectionRepository = detectionRepository;
        }

        /// <summary>
        /// The 255-character cut happens before conversion, so it applies to every property type,
        /// not only strings. Booleans are true only for exactly "1". Doubles are parsed with the
        /// invariant culture, while ints and longs use the current culture. A property whose type
        /// is not handled below is left unchanged without an error.
        /// </summary>
        public void SetValue(string propertyName, string? value)
        {
            // NULL values are ignored, the property keeps its current value
            if (value == null)
                return;

            // Truncates too long strings so that the operation can complete without an error
            if (value.Length > 255)
                value = value[..255];

            // The name match is case-sensitive and includes inherited public properties. An
            // unknown name throws rather than being skipped.
            var propertyInfo = GetType().GetProperty(propertyName);
            if (propertyInfo == null)
                throw new NullReferenceException("tblWbemObject: Unknown column name: '" + propertyName + "'");

            var type = propertyInfo.PropertyType;

            if (type == typeof(string))
                propertyInfo.SetValue(this, value);
            else if (type == typeof(bool) || type == typeof(bool?))
                propertyInfo.SetValue(this, value == "1");
            else if (type == typeof(double) || type == typeof(double?))
                propertyInfo.SetValue(this, Convert.ToDouble(value, CultureInfo.InvariantCulture));
            else if (type == typeof(int) || type == typeof(int?))
                propertyInfo.SetValue(this, Convert.ToInt32(value));
            else if (type == typeof(long) || type == typeof(long?))
                propertyInfo.SetValue(this, Convert.ToInt64(value));
            else if (type == typeof(DateTime) || type == typeof(DateTime?))
                propertyInfo.SetValue(this, WmiDateToDateTime(value));
        }

        public long SaveGetId()
        {
            // Stores the current property values through the repository and returns the id it
            // reports for the new row.
            return detectionRepository.StoreWbemObject(this);
        }

        /// <summary>
        /// Returns null for null input. Otherwise it removes spaces, dashes and colons and keeps
        /// the first 14 characters, which must be digits in year-month-day-hour-minute-second
        /// order. A WMI value with a fraction and offset, such as 14 digits followed by
        /// ".000000+060", is cut just before the dot, so the fraction and offset are dropped. Fewer
        /// than 14 digits make ParseExact throw FormatException.
        /// </summary>
        public static DateTime? WmiDateToDateTime(string? date)
        {
            if (date == null)
                return null;

            date = date.Replace(" ", "")
                .Replace("-", "")
                .Replace(":", "");

            if (date.Length > 14)
                date = date[..14];

            return DateTime.ParseExact(date, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
