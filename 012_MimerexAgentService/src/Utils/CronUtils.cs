/*
 * Builds five-field cron expressions (minute, hour, day of month, month, day of week) with a
 * random minute from 0 to 54, which spreads runs across the hour. One method takes a UTC hour and
 * converts the resulting time to local time; the other inserts the given hour text as is.
 */
using System;

namespace Mimerex.AgentService.Utils;

class CronUtils
{
    public const int MaxAddMinutes = 55;

    public static string GetExpressionFromUtcHourWithRandomMinute(double sendHour, string dayOfMonth = "*", string month = "*", string dayOfWeek = "*")
    {
        if (sendHour < 0 || sendHour > 24)
        {
            throw new ArgumentException("Invalid send hour. Must be within 0 and 24.");
        }

        // A fractional hour adds minutes: 2.5 plus a random 40 gives 3:10. An input of 24 wraps to
        // hour 0, because Hours drops whole days.
        var sendTime = TimeSpan.FromHours(sendHour).Add(TimeSpan.FromMinutes(Random.Shared.Next(0, MaxAddMinutes)));

        var hours = sendTime.Hours;
        var minutes = sendTime.Minutes;

        var now = DateTime.UtcNow.Date;
        now = now.AddHours(hours);
        now = now.AddMinutes(minutes);

        // (LOCAL TIME) expression for CronUpdater
        var localNow = now.ToLocalTime();
        return $"{localNow.Minute} {localNow.Hour} {dayOfMonth} {month} {dayOfWeek}";
    }

    public static string GetExpressionWithRandomMinute(string hour, string dayOfMonth = "*", string month = "*", string dayOfWeek = "*")
    {
        return $"{Random.Shared.Next(0, MaxAddMinutes)} {hour} {dayOfMonth} {month} {dayOfWeek}";
    }
}
