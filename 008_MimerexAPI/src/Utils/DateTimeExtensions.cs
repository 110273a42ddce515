/*
 * Extension methods for DateTime: SLA deadlines, UTC-to-local conversion by time zone id,
 * formatting with the UTC offset, and comparing nullable dates within a tolerance. The nullable
 * deadline overload forwards to the non-nullable one, which hands the opening-hours id, start date
 * and hours to the repository's GetDeadline.
 */
using Mimerex.API.SD.Repository.Interfaces;
using System;

namespace Mimerex.API.Utils
{
    internal static class DateTimeExtensions
    {
        public static DateTime? AddHoursInOpeningHours(this DateTime? originalDate, double? hoursToAdd, int? openingHoursId,
            ISlaDeadlineRepository dbFunctionsRepository)
        {
            // A null start date yields null without calling the repository.
            return originalDate == null ? null :
                originalDate.Value.AddHoursInOpeningHours(hoursToAdd, openingHoursId, dbFunctionsRepository);
        }

        public static DateTime? AddHoursInOpeningHours(this DateTime originalDate, double? hoursToAdd, int? openingHoursId,
            ISlaDeadlineRepository dbFunctionsRepository)
        {
            return dbFunctionsRepository.GetDeadline(openingHoursId, originalDate, hoursToAdd);
        }

        public static DateTime ConvertUtcDateToLocal(this DateTime date, string timeZone)
        {
            try
            {
                TimeZoneInfo OriginalTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
                return TimeZoneInfo.ConvertTimeFromUtc(date, OriginalTimeZone);
            }
            catch (TimeZoneNotFoundException)
            {
                // Only an unknown time zone id is caught here, and then the input date is returned
                // unconverted; other exceptions propagate.
                return date;
            }
        }

        public static string ToStringWithTimeZone(this DateTime date, string timeZone, IFormatProvider dateTimeFormat, bool showTimeZoneOffset = true)
        {
            // Unlike ConvertUtcDateToLocal, an unknown id throws TimeZoneNotFoundException here.
            TimeZoneInfo OriginalTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
            // The date is taken as local time in that zone, and the offset is read at that moment,
            // so daylight saving shifts are reflected.
            DateTimeOffset localDate = new DateTimeOffset(date, OriginalTimeZone.GetUtcOffset(date));
            if (!showTimeZoneOffset)
            {
                return date.ToString("G", dateTimeFormat);
            }
            // Appends the offset after the "G" text, for example " (UTC+02:00)" for a zone two
            // hours ahead at that date.
            return date.ToString("G", dateTimeFormat) + localDate.ToString(" (UTCzzz)", dateTimeFormat);
        }

        /// <summary>
        /// Extension method to compare two DateTime objects with a tolerance.
        /// </summary>
        /// <param name="original">The original DateTime object.</param>
        /// <param name="dateToCompare">The DateTime object to compare.</param>
        /// <param name="toleranceMinutes">The number of minutes that the dates can differ by.</param>
        /// <returns>True if the difference between the components is less than <paramref name="toleranceMinutes"/>.</returns>
        public static bool CompareWithTolerance(this DateTime? original, DateTime? dateToCompare, double toleranceMinutes)
        {
            // Two nulls count as equal, while exactly one null falls through to false.
            if (original == null && dateToCompare == null) {
                return true;
            }
            else if (original != null && dateToCompare != null) {

                // Calculate the difference in minutes and seconds
                TimeSpan difference = original.Value.Subtract(dateToCompare.Value);

                // The comparison is strict and works in both directions, so 10:00 against 10:05
                // with a tolerance of 5 gives false.
                if (Math.Abs(difference.TotalMinutes) < toleranceMinutes) {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
