/*
 * Reflection helpers that shift the DateTimeOffset and DateTimeOffset? properties of an object
 * between UTC and the current person's time zone from PersonPrincipal. They change the object in
 * place and return it for chaining. The overloads that take a property list let callers look the
 * properties up once per type and reuse them across a result. ForAll applies one such conversion
 * to each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Mimerex.RestApi.Infrastructure.Helpers
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Looks the properties up again from the object's runtime type on each call.
        /// </summary>
        public static T ConvertUtcDateTimeToLocal<T>(this T inputObject)
            => inputObject.ConvertUtcDateTimeToLocal(GetDateTimeOffsetProperties(inputObject));

        /// <summary>
        /// The same with the properties looked up once for many objects of one type.
        /// </summary>
        public static T ConvertUtcDateTimeToLocal<T>(this T inputObject, IEnumerable<PropertyInfo> dtProperties)
        {

            // convert matching DateTimeOffset properties to user timezone
            foreach (var p in dtProperties)
            {
                // A non-nullable property never reads as null, so only a null DateTimeOffset? is
                // skipped.
                var propVal = p.GetValue(inputObject, null);

                if (propVal != null)
                {
                    // The clock time is taken and its offset dropped, so the value is read as UTC
                    // whatever offset it had: 10:00+00:00 in a UTC+2 zone becomes 12:00+02:00.
                    var utc = ((DateTimeOffset)propVal).DateTime;
                    var utcDto = new DateTimeOffset(utc, TimeSpan.Zero);
                    var personDto = TimeZoneInfo.ConvertTime(utcDto, PersonPrincipal.CurrentPersonTimezone);

                    p.SetValue(inputObject, personDto, null);
                }
            }

            return inputObject;
        }

        public static T ConvertLocalTimeToUtc<T>(this T inputObject)
        {
            var dtProperties = GetDateTimeOffsetProperties(inputObject);

            foreach (var p in dtProperties)
            {
                var propVal = p.GetValue(inputObject, null);

                if (propVal != null)
                {
                    var personDto = ((DateTimeOffset)propVal).DateTime;
                    // The clock time is taken as the person's local time and given that zone's
                    // offset at that moment, then shifted to UTC: 12:00 in a UTC+2 zone becomes
                    // 10:00+00:00.
                    var utcDto = new DateTimeOffset(personDto, PersonPrincipal.CurrentPersonTimezone.GetUtcOffset(personDto));
                    var utc = utcDto.ToUniversalTime();

                    p.SetValue(inputObject, utc, null);
                }
            }

            return inputObject;
        }

        public static T KeepUtcTimes<T>(this T inputObject)
            => inputObject.KeepUtcTimes(GetDateTimeOffsetProperties(inputObject));

        public static T KeepUtcTimes<T>(this T inputObject, IEnumerable<PropertyInfo> dtProperties)
        {

            // keep UTC timezone
            foreach (var p in dtProperties)
            {
                var propVal = p.GetValue(inputObject, null);

                if (propVal != null)
                {
                    // Nothing is shifted; only the offset is replaced, so 12:00+02:00 becomes
                    // 12:00+00:00.
                    var personDto = ((DateTimeOffset)propVal).DateTime;
                    var utcDto = new DateTimeOffset(personDto, TimeSpan.Zero);

                    p.SetValue(inputObject, utcDto);
                }
            }

            return inputObject;
        }

        /// <summary>
        /// Uses GetType, not typeof(T), so properties declared on a derived runtime type are
        /// included.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetDateTimeOffsetProperties<T>(T inputObject) =>
            inputObject.GetType().GetDateTimeOffsetProperties();

        /// <summary>
        /// The DateTimeOffset and DateTimeOffset? properties of T, looked up once for a whole result.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetDateTimeOffsetProperties<T>() =>
            typeof(T).GetDateTimeOffsetProperties();

        /// <summary>
        /// ToList builds the list once, so reusing it for many objects does not repeat the
        /// reflection.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetDateTimeOffsetProperties(this Type type) =>
            type
                .GetProperties()
                .Where(p => p.PropertyType == typeof(DateTimeOffset) || p.PropertyType == typeof(DateTimeOffset?))
                .ToList();

        /// <summary>
        /// Runs the action on every item, in order (the repositories' time conversion of a result).
        /// </summary>
        public static void ForAll<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
