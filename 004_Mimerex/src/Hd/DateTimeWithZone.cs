/*
 * Holds a UTC instant with a time zone and formats it as that zone's local time, optionally with
 * its UTC offset.
 */
using System;

namespace Mimerex.Hd;

public class DateTimeWithZone
{
    private readonly DateTime _utcDateTime;
    private readonly TimeZoneInfo _timeZone;
    private readonly DateTimeOffset _offset;

    public DateTimeWithZone(DateTime utcDateTime, TimeZoneInfo timeZone)
    {
        // Relabels the kind without shifting the value, so any input is read as UTC.
        _utcDateTime = DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc);
        _timeZone = timeZone;
        // Must follow both assignments, since LocalTime reads them; the offset is fixed at
        // construction.
        _offset = new DateTimeOffset(LocalTime, TimeZone.GetUtcOffset(LocalTime));
    }

    public TimeZoneInfo TimeZone
    {
        get { return _timeZone; }
    }

    public DateTime LocalTime
    {
        get { return TimeZoneInfo.ConvertTimeFromUtc(_utcDateTime, _timeZone); }
    }

    public string ToString(bool showTimeZoneOffset, IFormatProvider dateTimeFormat)
    {
        return showTimeZoneOffset
            ? LocalTime.ToString("G", dateTimeFormat) + _offset.ToString(" (UTCzzz)", dateTimeFormat)
            : LocalTime.ToString("G", dateTimeFormat);
    }
}
