/*
 * Converts time of day texts such as "10:05" or "10:05:30" to time spans, result times in seconds
 * to and from texts such as "1:05:30" or "45:12", and gives the time patterns shown to the user.
 */
using System;
using System.Globalization;

namespace EResults.UtilityClasses
{
    public static class TimeHelper
    {
        private static readonly string[] TimeFormats = { @"h\:mm\:ss", @"h\:mm", @"h\.mm\.ss", @"h\.mm" };

        /// <summary>
        /// Null, empty or unparsable text gives null.
        /// </summary>
        public static TimeSpan? ToTimeOrNull(this string time)
        {
            if (string.IsNullOrWhiteSpace(time))
            {
                return null;
            }
            return TimeSpan.TryParseExact(time.Trim(), TimeFormats, CultureInfo.InvariantCulture, out var result) ? result : (TimeSpan?)null;
        }
    
        /// <summary>
        /// Seconds as h:mm:ss; without zero hours an hour-less time is mm:ss. The separator
        /// replaces the colons, and a negative time gets a minus sign.
        /// </summary>
        public static string TimeToString(int seconds, bool showZeroHours = true, string separator = ":")
        {
            var time = TimeSpan.FromSeconds(Math.Abs(seconds));
            var hours = (int)time.TotalHours;
            var text = hours > 0 || showZeroHours
                ? $"{hours}{separator}{time.Minutes:00}{separator}{time.Seconds:00}"
                : $"{time.Minutes:00}{separator}{time.Seconds:00}";
            return seconds < 0 ? "-" + text : text;
        }

        /// <summary>
        /// A time of day as h:mm:ss; no time gives an empty text.
        /// </summary>
        public static string TimeToString(TimeSpan? time)
        {
            return time.HasValue ? TimeToString((int)time.Value.TotalSeconds) : string.Empty;
        }

        /// <summary>
        /// The gap to the leader, such as +1:05 or +1:02:03.
        /// </summary>
        public static string TimeToDifferenceString(int seconds)
        {
            var time = TimeSpan.FromSeconds(Math.Abs(seconds));
            return time.TotalHours >= 1 ? "+" + TimeToString(seconds) : $"+{time.Minutes}:{time.Seconds:00}";
        }

        /// <summary>
        /// Reads a result time given as h:mm:ss or mm:ss, with colons or dots, into seconds; other
        /// text gives null.
        /// </summary>
        public static int? ToResultTime(string time)
        {
            var parts = time?.Trim().Split(':', '.');
            if (parts == null || parts.Length < 2 || parts.Length > 3)
            {
                return null;
            }
            var seconds = 0;
            for (var i = 0; i < parts.Length; i++)
            {
                if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out var value)
                    || (i > 0 && (value > 59 || parts[i].Length != 2)))
                {
                    return null;
                }
                seconds = seconds * 60 + value;
            }
            return seconds;
        }

        public static bool IsValidResultTime(string time)
        {
            return ToResultTime(time).HasValue;
        }

        public static bool IsValidTime(string time)
        {
            return time.ToTimeOrNull().HasValue;
        }

        public static string VerifyAsValidTimeOrReturnEmpty(string time)
        {
            return IsValidTime(time) ? time.Trim() : string.Empty;
        }

        /// <summary>
        /// The time pattern of the named culture, or of the current culture when no name is given.
        /// </summary>
        public static string GetCurrentTimePattern(string cultureName)
        {
            return GetCulture(cultureName).DateTimeFormat.LongTimePattern;
        }

        public static string GetDateTimePattern(string cultureName)
        {
            var format = GetCulture(cultureName).DateTimeFormat;
            return format.ShortDatePattern + " " + format.LongTimePattern;
        }

        /// <summary>
        /// The date with the given time of day.
        /// </summary>
        public static DateTime GetDateTime(this DateTime date, TimeSpan time)
        {
            return date.Date.Add(time);
        }

        private static CultureInfo GetCulture(string cultureName)
        {
            return string.IsNullOrEmpty(cultureName) ? CultureInfo.CurrentCulture : new CultureInfo(cultureName);
        }
    }
}
