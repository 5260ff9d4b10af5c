/*
 * Parsing helpers for card reader records, and helpers for punch codes, names, places and the
 * Base64 text that stored metadata carries.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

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
    
        /// <summary>
        /// A code made only of zeros, such as "0" or "00", is the card's start entry, not a control.
        /// </summary>
        public static bool IsZeroCode(this string code)
        {
            var trimmed = code?.Trim();
            return !string.IsNullOrEmpty(trimmed) && trimmed.All(c => c == '0');
        }

        /// <summary>
        /// Names are stored family name first: "Virtanen Matti Juhani" has the family name
        /// "Virtanen" and the given names "Matti Juhani".
        /// </summary>
        public static string GetFamilyName(this string name)
        {
            var trimmed = name?.Trim() ?? string.Empty;
            var space = trimmed.IndexOf(' ');
            return space < 0 ? trimmed : trimmed.Substring(0, space);
        }

        public static string GetGivenName(this string name)
        {
            var trimmed = name?.Trim() ?? string.Empty;
            var space = trimmed.IndexOf(' ');
            return space < 0 ? string.Empty : trimmed.Substring(space + 1).Trim();
        }

        /// <summary>
        /// "Virtanen Matti" becomes "Matti Virtanen"; a single name stays as it is.
        /// </summary>
        public static string FirstNameFirst(string name)
        {
            var given = name.GetGivenName();
            return given.Length == 0 ? name.GetFamilyName() : given + " " + name.GetFamilyName();
        }

        /// <summary>
        /// A place as "1."; no place (0 or less) gives an empty text.
        /// </summary>
        public static string FormatPosition(int position)
        {
            return position > 0 ? position + "." : string.Empty;
        }

        /// <summary>
        /// Seconds as a time text, cut to whole multiples of the timing accuracy given in
        /// milliseconds (1000 keeps whole seconds).
        /// </summary>
        public static string GetTime(int seconds, int timingAccuracy, bool showZeroHours)
        {
            var step = Math.Max(1, timingAccuracy / 1000);
            return TimeHelper.TimeToString(seconds - seconds % step, showZeroHours);
        }

        /// <summary>
        /// Reads a competition date such as "24.12.2026" or "2026-12-24".
        /// </summary>
        public static bool DateTimeTryParse(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text?.Trim(), new[] { "d.M.yyyy", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
        }

        public static string ToBase64(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static string FromBase64(this string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
