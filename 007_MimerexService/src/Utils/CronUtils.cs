namespace Mimerex.Service.Utils
{
    internal class CronUtils
    {
        public const int MaxAddMinutes = 55;

        /// <summary>
        /// The cron field value that matches every day, month or weekday.
        /// </summary>
        public const string CRON_EVERY = "*";

        /// <summary>
        /// Builds a five-field cron expression in local time from a UTC hour plus a random 0–54
        /// minute offset. For example, hour 2 with offset 30 gives 02:30 UTC, which is "30 3 * * *"
        /// at UTC+1. TimeSpan.Hours drops whole days, so 24 acts as 0.
        /// </summary>
        public static string GetExpressionFromUtcHourWithRandomMinute(double sendHour, string dayOfMonth = CRON_EVERY, string month = CRON_EVERY, string dayOfWeek = CRON_EVERY)
        {
            if (sendHour < 0 || sendHour > 24)
            {
                throw new ArgumentException("Invalid send hour. Must be within 0 and 24.");
            }

            TimeSpan sendTime = TimeSpan.FromHours(sendHour).Add(TimeSpan.FromMinutes(Random.Shared.Next(0, MaxAddMinutes)));

            int sendHours = sendTime.Hours;
            int sendMinutes = sendTime.Minutes;

            DateTime nextSend = DateTime.UtcNow.Date;
            nextSend = nextSend.AddHours(sendHours);
            nextSend = nextSend.AddMinutes(sendMinutes);

            DateTime localNextSend = nextSend.ToLocalTime();

            return $"{localNextSend.Minute} {localNextSend.Hour} {dayOfMonth} {month} {dayOfWeek}";
        }

        public static string GetExpressionWithRandomMinute(string hour, string dayOfMonth = CRON_EVERY, string month = CRON_EVERY, string dayOfWeek = CRON_EVERY)
        {
            // Random.Next excludes its upper bound, so the minute is 0–54.
            return $"{Random.Shared.Next(0, MaxAddMinutes)} {hour} {dayOfMonth} {month} {dayOfWeek}";
        }

        /// <summary>
        /// Like GetExpressionWithRandomMinute, with the hour also picked at random from
        /// fromHour up to (not including) toHour, so tenants spread their runs over the range.
        /// </summary>
        public static string GetExpressionWithRandomMinuteHourRange(int fromHour, int toHour, string dayOfMonth = CRON_EVERY, string month = CRON_EVERY, string dayOfWeek = CRON_EVERY)
        {
            return GetExpressionWithRandomMinute(Random.Shared.Next(fromHour, toHour).ToString(), dayOfMonth, month, dayOfWeek);
        }
    }
}
