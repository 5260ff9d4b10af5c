/*
 * Parsing helpers for card reader records.
 */
using System;
using System.Globalization;

namespace EResults.UtilityClasses
{
    public static class Utilities
    {
        /// <summary>
        /// Reads a record's read time field, quoted or not: a full date and time is taken as it
        /// stands, a time of day alone is taken on today's date.
        /// </summary>
        public static DateTime ParseCardReadTime(string field)
        {
            var text = field.Replace("\"", "").Trim();
            var time = text.ToTimeOrNull();
            if (time != null)
            {
                return DateTime.Today.Add(time.Value);
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
