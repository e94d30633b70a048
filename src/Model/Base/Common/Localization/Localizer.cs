/*
 * A static entry point to one localizer implementation, which Init sets and may replace.
 * SafeLocalize and IsEnglish work even before Init. The date and time helpers read
 * Instance.CurrentCulture, so they need Init to have run first. Each helper treats its input as
 * UTC, adds the local zone's offset, and formats with the culture's patterns. For Chinese, the
 * time pattern is forced to 24-hour format.
 */
using System;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Common.Localization
{
    public static class Localizer
    {
        private static ILocalizator _localizator;

        public static ILocalizator Instance
        {
            get { return _localizator; }
        }

        public static void Init(ILocalizator implementation)
        {
            _localizator = implementation;
        }
        
        public static string SafeLocalize(string key)
        {
            // Without an implementation, the key itself is returned, e.g. "menu.play" stays
            // "menu.play".
            return _localizator != null ? _localizator.Localize(key) : key;
        }

        public static bool IsEnglish
        {
            get { return _localizator != null && _localizator.Locale == "en"; }
        }

        public static string GetLocalDateTimeString(DateTime time, bool addSeconds = false, string separator = " ",
            string tFormat = null, string dFormat = null )
        {
            var dtf = Instance.CurrentCulture.DateTimeFormat;
            // The offset is added by hand, so a UTC 12:00 input in a +03:00 zone becomes 15:00; an
            // input that is already local would be shifted twice.
            TimeSpan localOffset = TimeZone.CurrentTimeZone.GetUtcOffset(time);
            DateTime localTime = time + localOffset;

            var timePattern = GetTimePattern(dtf, addSeconds);
            var timeStr = localTime.ToString(timePattern);
            var dateStr = localTime.ToString(dtf.ShortDatePattern);
            if (!string.IsNullOrEmpty(tFormat))
            {
                // tFormat is a composite format that wraps the formatted time, e.g. "({0})" gives
                // "(15:00)"; dFormat does the same for the date.
                timeStr = string.Format(tFormat, timeStr);
            }
            if (!string.IsNullOrEmpty(dFormat))
            {
                dateStr = string.Format(dFormat, dateStr);
            }

            return dateStr + separator + timeStr;
        }

        public static string GetLocalTimeString(DateTime time, bool addSeconds = false, string separator = " ",
            string format = null)
        {
            var dtf = Instance.CurrentCulture.DateTimeFormat;
            TimeSpan localOffset = TimeZone.CurrentTimeZone.GetUtcOffset(time);
            DateTime localTime = time + localOffset;

            var timePattern = GetTimePattern(dtf, addSeconds);
            // Here format replaces the time pattern outright, unlike tFormat above, which wraps
            // the already formatted time.
            var timeStr = localTime.ToString(format ?? timePattern);

            return timeStr;
        }

        public static string GetLocalDateString(DateTime time, string format = null)
        {
            var dtf = Instance.CurrentCulture.DateTimeFormat;
            TimeSpan localOffset = TimeZone.CurrentTimeZone.GetUtcOffset(time);
            DateTime localTime = time + localOffset;
            var dateStr = localTime.ToString(dtf.ShortDatePattern);
            if (!string.IsNullOrEmpty(format))
            {
                dateStr = string.Format(format, dateStr);
            }
            return dateStr;
        }

        /// <summary>
        /// The format argument's culture gives the patterns, but the language check uses AppModel's
        /// current culture instead.
        /// </summary>
        private static string GetTimePattern(System.Globalization.DateTimeFormatInfo format, bool addSeconds)
        {
            // For Chinese, a fixed 24-hour pattern is used whatever the culture's own time pattern
            // is.
            if (LanguageHelper.GetLanguage(AppModel.GetCurrentCulture().Name) == Language.Chinese)
                return addSeconds ? "HH:mm:ss" : "HH:mm";

            return addSeconds ? format.LongTimePattern : format.ShortTimePattern;
        }
    }
}
