/*
 * Date and time helpers. They convert between UTC and the signed-in person's zone through
 * PersonPrincipal, between DateTime and OLE Automation or SQL Server day numbers, and between hour
 * values and time-of-day strings. Built values are marked Unspecified so that later conversions
 * treat them as wall-clock time.
 */
using System;

namespace Mimerex.WebApp.Infrastructure
{
    public static class DateTimeExtensions
    {
        public static DateTime ToUserLocal(this DateTime dt)
        {
            return PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(dt);
        }

        public static DateTime ToSpecificTimeZone(this DateTime dt, string timeZone)
        {
            TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
            // ToUniversalTime treats Unspecified input as server-local time, so the result depends
            // on the server's zone unless dt is already UTC.
            dt = dt.ToUniversalTime();
            return TimeZoneInfo.ConvertTimeFromUtc(dt, timeZoneInfo);
        }

        public static DateTime ToUtc(this DateTime dt)
        {
            // Without a current principal, the server's local zone is used instead of the
            // person's.
            if (PersonPrincipal.Current == null)
                return dt.ToUniversalTime();
            return PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(dt);
        }

        public static double ToOATime(this DateTime dt)
        {
            // Gives the time of day as a fraction of 24 hours; 18:00 gives 0.75.
            return dt.ToOADate() - dt.Date.ToOADate();
        }

        public static double ToMSSQLDateTime(this DateTime dt)
        {
            // OA dates count from 30 December 1899 and SQL Server datetime from 1 January 1900, so
            // subtracting 2 maps 1 January 1900 to 0.
            return dt.ToOADate() - 2d;
        }

        public static string GetLocalSendingTimeString(this double hours)
        {
            var time = DateTime.Now.Date + TimeSpan.FromHours(hours);
            time = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
            return time.ToUserLocal().ToShortTimeString();
        }

        public static double GetUtcSendingTimeDouble(this string hours)
        {
            // Only the time part of the parsed string is kept. It is placed on today's date so
            // that ToUtc applies today's offset.
            var time = DateTime.Now.Date + DateTime.Parse(hours).TimeOfDay;
            time = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);

            return time.ToUtc().TimeOfDay.TotalHours;
        }

        public static DateTime GetDateFromUnknownString(string val)
        {
            // If every TryParse fails, result is left at DateTime.MinValue rather than now.
            DateTime result = DateTime.Now;

            try
            {
                result = DateTime.Parse(val);
                return DateTime.SpecifyKind(result, DateTimeKind.Unspecified);
            }
            catch
            {
                var localesId = new int[] { 1029, 1031, 1033, 1045, 1051 }; //cs-CZ, de-DE, en-US, pl-PL, sk-SK
                foreach (var localeId in localesId)
                {
                    var dateHasBeenParsed = DateTime.TryParse(val, System.Globalization.CultureInfo.GetCultureInfo(localeId), System.Globalization.DateTimeStyles.AssumeLocal, out result);
                    if (dateHasBeenParsed)
                        break;
                }

                return DateTime.SpecifyKind(result, DateTimeKind.Unspecified);
            }
        }

    }
}
