/*
 * Converts time of day texts such as "10:05" or "10:05:30" to time spans.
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
    }
}
