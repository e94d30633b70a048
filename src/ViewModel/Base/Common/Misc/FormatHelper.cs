using System;
using System.Globalization;
using System.Text;
using Assets.Model.Base.Common.Localization;
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class FormatHelper
    {
        /// <summary>
        /// Convert DateTime to formating string
        /// </summary>
        /// <param name="time">Date time to convert</param>
        /// <param name="mode">Mode shows how many full weeks, days, hours, etc should we show</param>
        /// <param name="colonFormat">
        /// Format in X:YY ( colonFormat = true -> 1:02:0 for 1 hour 2 min 0 second)
        /// will not show days and weeks
        /// </param>
        /// <param name="isLongLocalizationStr">
        /// Means that should return string will be full: "command_timeString_weeks_long"
        /// and not abbreviated, ex.: "command_timeString_weeks"
        /// </param>
        /// <param name="ignoreWeeks">Do not count weeks</param>
        /// <param name="showEmptyValues">Show values even if it's zero</param>
        public static string GetDateTimeString(this TimeSpan time, DateFormatModes mode = DateFormatModes.ThreeValues,
            bool colonFormat = false, bool isLongLocalizationStr = false, bool ignoreWeeks = false,
            bool showEmptyValues = false)
        {
            return GetTime((int) mode, time, colonFormat, isLongLocalizationStr, ignoreWeeks, showEmptyValues);
        }

        private static string GetTime(int maxCount, TimeSpan time,
            bool colonFormat = false, bool isLongLocalizationStr = false, bool ignoreWeeks = false,
            bool showEmptyValues = false)
        {
            // Weeks are taken out of the days unless ignoreWeeks is set. For example, 10 days
            // gives 1 week and 3 days.
            var weeks = ignoreWeeks ? 0 : time.Days / 7;
            var days = time.Days - weeks * 7;

            // count is one more than the number of parts appended so far, so a maxCount of N
            // allows N-1 parts.
            var count = 1;
            string withDays = !isLongLocalizationStr
                                  ? "{0}{1} "
                                  : "{0} {1} ";

            // Colon format is not accepting days/weeks
            colonFormat &= weeks == 0 && days == 0;

            var formatting = !colonFormat
                                 ? withDays
                                 : "{0:00}{1} ";

            // If some value equals to zero we need to try to show it
            // to cover situations like: 1:02:0 (hours:minutes:seconds)
            int min = !showEmptyValues && !colonFormat ? 6 : 1;

            string w = Localizer.SafeLocalize(!isLongLocalizationStr
                                                  ? "command_timeString_weeks"
                                                  : "command_timeString_weeks_long");
            string d = Localizer.SafeLocalize(!isLongLocalizationStr
                                                  ? "command_timeString_days"
                                                  : "command_timeString_days_long");
            string h = !colonFormat
                           ? Localizer.SafeLocalize(!isLongLocalizationStr
                                                        ? "command_timeString_hours"
                                                        : "command_timeString_hours_long")
                           : " :";
            string m = !colonFormat
                           ? Localizer.SafeLocalize(!isLongLocalizationStr
                                                        ? "command_timeString_minutes"
                                                        : "command_timeString_minutes_long")
                           : " :";
            string s = Localizer.SafeLocalize(!isLongLocalizationStr
                                                  ? "command_timeString_seconds"
                                                  : "command_timeString_seconds_long");

            // Colon mode shows at most three parts, such as hours, minutes and seconds.
            if (colonFormat)
                maxCount = 4;

            var ret = new StringBuilder();

            if (weeks != 0)
            {
                ret.Append(string.Format(formatting, weeks, w));
                count++;
            }

            if (days != 0 || (count > min))
            {
                if (count != maxCount)
                {
                    ret.Append(string.Format(formatting, days, d));
                    count++;
                }
            }

            if (time.Hours != 0 || (count > min))
            {
                if (count != maxCount)
                {
                    ret.Append(string.Format(formatting, time.Hours, h));
                    count++;
                }
            }

            if (time.Minutes != 0 || (count > min))
            {
                if (count != maxCount)
                {
                    ret.Append(string.Format(formatting, time.Minutes, m));
                    count++;
                }
            }

            // When nothing has been appended, seconds are shown alone, always in the non-colon
            // style.
            if (count == 1)
                return string.Format(withDays, time.Seconds, s);

            // Seconds use ">=" where the other parts use ">", so with min 1 zero seconds still
            // show.
            if (time.Seconds != 0 || (count >= min))
                if (count < maxCount)
                    ret.Append(string.Format(formatting, time.Seconds, colonFormat ? String.Empty : s));

            // Trimming leading zeros and trailing spaces
            return ret.ToString().TrimStart('0').TrimEnd();
        }

        /// <summary>
        /// Values at or above rangeValue are shown in thousands with one optional decimal. For
        /// example, 1500 becomes "1.5" plus the thousand suffix. This uses the current culture,
        /// while smaller values use the invariant culture.
        /// </summary>
        public static string FormatNumber(double count, int rangeValue)
        {
            return count >= rangeValue ? 
                String.Format("{0:#.#}{1}",count/1000, Localizer.Instance.Localize("command-shortening-thousand")) : 
                count.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A hero item's bonus value with at most one decimal, followed by "%" when isPercent is
        /// set: 12.5 gives "12.5%".
        /// </summary>
        public static string ToStringForHero(this double value, bool isPercent)
        {
            return value.ToString("0.#", CultureInfo.InvariantCulture) + (isPercent ? "%" : string.Empty);
        }

        /// <summary>
        /// A value in percent with its sign: 3 gives "+3%", -1.5 gives "-1.5%".
        /// </summary>
        public static string ToStringPercentFormat(this double value)
        {
            return value.ToString("+0.#;-0.#;0", CultureInfo.InvariantCulture) + "%";
        }
    }
}
