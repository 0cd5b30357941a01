/*
 * Converts JavaScript millisecond timestamps to UTC DateTime values, and sets a DateTime's Kind
 * without shifting its ticks. It also writes the gap between two times as readable English.
 */
namespace Allanor.WaveManager.Shared.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime FromJsDate(this double jsdte)
        {
            // Counts milliseconds from the Unix epoch in UTC, so 86400000 gives 1970-01-02 00:00
            // UTC; ToUniversalTime leaves a Utc value unchanged.
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddMilliseconds(jsdte);
            return dt.ToUniversalTime();
        }
        public static DateTime? FromJsDate(this double? jsdte)
        {
            if (jsdte == null)
                return null;
            return jsdte.Value.FromJsDate();
        }

        public static DateTime? GetKindSpecifiedDateTime(this DateTime? dateTime, DateTimeKind dateTimekind)
        {
            if (dateTime.HasValue)
                return DateTime.SpecifyKind((DateTime)dateTime, dateTimekind);
            else
                return null;
        }

        public static DateTime GetKindSpecifiedDateTime(this DateTime dateTime, DateTimeKind dateTimekind)
        {
            return DateTime.SpecifyKind(dateTime, dateTimekind);
        }

        public static string GetFormattedDateTimeDifference(this DateTime dateTime, DateTime otherDateTime)
        {
            // Only the day, hour, minute and second components are used, and zeros are dropped. A
            // gap of 1 day, 0 hours, 3 minutes and 1 second gives "1 day and 3 minutes and 1
            // second"; a gap under one second, or a negative one, gives "0 minutes".
            var time = dateTime - otherDateTime;

            var parts = new List<string>();
            if (time.Days > 0)
                parts.Add($"{time.Days} {(time.Days == 1 ? "day" : "days")}");
            if (time.Hours > 0)
                parts.Add($"{time.Hours} {(time.Hours == 1 ? "hour" : "hours")}");
            if (time.Minutes > 0)
                parts.Add($"{time.Minutes} {(time.Minutes == 1 ? "minute" : "minutes")}");
            if (time.Seconds > 0)
                parts.Add($"{time.Seconds} {(time.Seconds == 1 ? "second" : "seconds")}");

            return parts.Count > 0 ? string.Join(" and ", parts) : "0 minutes";
        }
    }
}
