/*
 * Converts custom item values between stored values and API strings. DateTime values become ISO
 * 8601 text in the user's time zone and other values use ToString. FromString turns parseable date
 * text back into a UTC DateTime and returns other text as it is.
 */
using Mimerex.Rest.Api.Models.SD;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.Rest.Api.Infrastructure.Helpers
{
    public static class CustomItemHelper
    {
        public static string ToString(object value, TimeZoneInfo currentPersonTimezone)
        {
            if (value == null)
            {
                return null;
            }

            if (value.GetType() == typeof(DateTime))
            {
                // The Kind is overwritten, so every DateTime is taken as UTC; 10:00 in a UTC+2
                // zone gives "...T12:00:00.0000000+02:00".
                var utc = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                var utcDto = new DateTimeOffset(utc, TimeSpan.Zero);
                return TimeZoneInfo.ConvertTime(utcDto, currentPersonTimezone).ToString("o");
            }

            return value.ToString();
        }

        public static object FromString(string value)
        {
            if (value == null)
            {
                return null;
            }

            var dt = new DateTimeOffset();
            DateTimeOffset.TryParse(value, out dt);

            // A failed TryParse leaves the default value, which equals MinValue, so text that is
            // not a date comes back unchanged.
            if (dt == DateTimeOffset.MinValue)
            {
                return value;
            }

            return dt.UtcDateTime;
        }

        /// <summary>
        /// ToDictionary throws on duplicate keys.
        /// </summary>
        public static IDictionary<string, object> ToCustomItems(this IEnumerable<KeyValuePair<string, object>> customItems, TimeZoneInfo userTimeZone) =>
            customItems.ToDictionary(i => i.Key, i => (object)new CustomItem{Value = ToString(i.Value, userTimeZone)});
    }
}
