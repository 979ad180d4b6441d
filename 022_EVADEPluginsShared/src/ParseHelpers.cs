/*
 * Lenient parsing of time spans and numeric data points that falls back through several formats
 * before giving up. ParseTime tries the current culture, then en-US, then rewrites an hour count
 * above 23 as a day prefix and retries itself on the result. ParseDataPoint uses the separators
 * from a CultureSelectionModel when one is given, and otherwise the current culture followed by
 * en-US. GetSupportedCultures exposes the full culture list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EVADE.Plugins.Shared
{
    public static class ParseHelpers
    {
        public static bool ParseTime(string time, out TimeSpan span)
        {
            if (!TimeSpan.TryParse(time, out span))
            {
                if (!TimeSpan.TryParse(time, new CultureInfo("en-US"), out span))
                {
                    try
                    {
                        // Semicolons and commas become dots across the whole string before it is
                        // split on colons.
                        time = time.Replace(";", ".");
                        time = time.Replace(",", ".");
                        var splitTime = time.Split(':');
                        var hours = int.Parse(splitTime[0]);
                        int days = 0;
                        // For "25:30", hours 25 becomes days 1 and hours 1, giving "1.1:30", which
                        // parses as one day, one hour and thirty minutes.
                        if (hours > 23)
                        {
                            days = hours / 24;
                            hours = hours % 24;
                        }
                        var reformattedTime = days.ToString() + "." + hours.ToString();
                        for (int i = 1; i < splitTime.Length; i++)
                        {
                            reformattedTime = reformattedTime + ":" + splitTime[i];
                        }

                        // The rebuilt text always starts with "days.", so if it fails again,
                        // int.Parse throws on the dot in the recursive call and the result is
                        // false rather than further recursion.
                        return ParseTime(reformattedTime, out span);
                    }
                    catch (Exception)
                    {
                        // Null input or a non-numeric hour part also ends here; span keeps the
                        // zero value from the failed TryParse.
                        return false;
                    }
                }
                else
                    return true;
            }
            else
                return true;
        }

        public static bool ParseDataPoint(string data, out double d, CultureSelectionModel culture = null)
        {
            if (culture != null)
            {
                // The model's separators replace the invariant ones, so with decimal "," and group
                // ".", "1.234,5" parses as 1234.5.
                var ci = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                ci.NumberFormat.NumberDecimalSeparator = culture.DecimalSeperator;
                ci.NumberFormat.NumberGroupSeparator = culture.GroupSeperator;
                // NumberStyles.Any also tries the currency separators, so they follow the user's too.
                ci.NumberFormat.CurrencyDecimalSeparator = culture.DecimalSeperator;
                ci.NumberFormat.CurrencyGroupSeparator = culture.GroupSeperator;
                if (!double.TryParse(data, NumberStyles.Any, ci, out d))
                    return false;
                else
                    return true;
            }
            // The current culture with its default style is tried first, then en-US with
            // NumberStyles.Any, so text written in en-US notation still parses when the current
            // culture rejects it.
            if (!double.TryParse(data, out d) &&
                !double.TryParse(data, NumberStyles.Any, new CultureInfo("en-US"), out d))
                return false;
            else
                return true;
        }


        /// <summary>
        /// Unsorted, unlike the list CultureSelection shows.
        /// </summary>
        public static IEnumerable<CultureInfo> GetSupportedCultures()
        {
            return CultureInfo.GetCultures(CultureTypes.AllCultures);
        }
    }
}
