using System;

namespace MiriLia.NsUtility
{
    /// <summary>Unix time (seconds) of the cloud values and the dates of a session's time zone.</summary>
    public static class UnixTime
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC of a date read in the given time zone (a UTC or local date
        /// keeps its own zone; no zone: UTC).
        /// </summary>
        public static long DateTimeToUnixTimeStamp(this DateTime date, string timeZone = null)
        {
            DateTime utc = date.Kind == DateTimeKind.Local ? date.ToUniversalTime()
                : date.Kind == DateTimeKind.Utc || string.IsNullOrEmpty(timeZone) ? date
                : TimeZoneInfo.ConvertTimeToUtc(date, TimeZoneInfo.FindSystemTimeZoneById(timeZone));
            return (utc.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
        }

        /// <summary>The date in the given time zone (UTC when none) of a Unix time in seconds.</summary>
        public static DateTime UnixTimeStampToDateTime(this long timestamp, string timeZone = null)
        {
            DateTime utc = DateTime.UnixEpoch.AddSeconds(timestamp);
            return string.IsNullOrEmpty(timeZone) ? utc : TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.FindSystemTimeZoneById(timeZone));
        }
    }
}
