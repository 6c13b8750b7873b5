using System;
using System.Collections.Generic;

namespace AyaNova.Util
{
    internal static class DateUtil
    {
        /// <summary>
        /// Stands for "no date": a date at or after it never arrives (a key that never expires).
        /// </summary>
        internal static DateTime EmptyDateValue => DateTime.MaxValue;

        /// <summary>
        /// True once more than the duration has passed since the UTC time given.
        /// </summary>
        internal static bool IsAfterDuration(DateTime startUtc, TimeSpan duration)
        {
            return DateTime.UtcNow - startUtc > duration;
        }

        /// <summary>
        /// A date shown in the server's own time zone and format.
        /// </summary>
        internal static string ServerDateTimeString(DateTime dt)
        {
            return dt.ToLocalTime().ToString();
        }

        /// <summary>
        /// "2 days 3 hours 5 minutes", leaving out parts that are zero; the unit words can be
        /// given translated.
        /// </summary>
        internal static string FormatTimeSpan(TimeSpan ts, string days = "days", string hours = "hours", string minutes = "minutes", string seconds = "seconds")
        {
            var parts = new List<string>();
            ts = ts.Duration();
            if (ts.Days > 0) parts.Add($"{ts.Days} {days}");
            if (ts.Hours > 0) parts.Add($"{ts.Hours} {hours}");
            if (ts.Minutes > 0) parts.Add($"{ts.Minutes} {minutes}");
            if (ts.Seconds > 0 || parts.Count == 0) parts.Add($"{ts.Seconds} {seconds}");
            return string.Join(" ", parts);
        }
    }
}
