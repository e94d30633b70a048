/*
 * Gates AdWords remarketing reports behind a one-time Init. Init optionally turns on automated
 * usage reporting for the build's AdWords id, then sets a flag. ReportPurchase and ReportEvent
 * check that flag before sending key/value parameters through AdWordsTracking.
 */
using Assets.Dependencies.Build;
using System.Collections.Generic;

namespace Assets.Dependencies.Advertising.AdWords {
    public static class AdWords {
        /// <summary>
        /// Stays false until Init finishes, so report calls made before then return without sending
        /// anything.
        /// </summary>
        private static bool _isInited = false;
        public static void Init(bool enableAutomatedUsageReporting)   {
            if (enableAutomatedUsageReporting)     
                AdWordsTracking.EnableAutomatedUsageReporter(BuildSettings.AdWordsId);

            ReportDownloadConversion();

            _isInited = true;
        }

        public static void ReportPurchase(string productId) {
            if (!_isInited)
                return;

            // The action_type value marks a purchase report, as opposed to the game_event report
            // built by ReportEvent.
            var reportingParams = new Dictionary<string, string> {
                { "action_type", "purchase" },
                { "product_id", productId }
            };

            AdWordsTracking.RemarketingReporting(BuildSettings.AdWordsId, reportingParams);
        }

        public static void ReportEvent(string eventName) {
            if (!_isInited)
                return;

            var reportingParams = new Dictionary<string, string> {
                { "action_type", "game_event" },
                { "event_name", eventName }
            };

            AdWordsTracking.RemarketingReporting(BuildSettings.AdWordsId, reportingParams);
        }

        private static void ReportDownloadConversion() {
        }
    }
}
