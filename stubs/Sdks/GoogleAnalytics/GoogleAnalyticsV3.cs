// Stands in for the Google Analytics v3 plug-in (GoogleAnalyticsV3, EventHitBuilder): screens and
// events are dropped, nothing is sent anywhere.
namespace Assets.Dependencies.Advertising.GoogleAnalyticsV3
{
    public class GoogleAnalyticsV3
    {
        private static readonly GoogleAnalyticsV3 Instance = new GoogleAnalyticsV3();

        public static GoogleAnalyticsV3 getInstance()
        {
            return Instance;
        }

        public void LogScreen(string screen)
        {
        }

        public void LogEvent(string category, string action, string label, long value)
        {
        }

        public void LogEvent(EventHitBuilder builder)
        {
        }
    }

    public class EventHitBuilder
    {
        public string EventCategory { get; private set; }
        public string EventAction { get; private set; }

        public EventHitBuilder SetEventCategory(string category)
        {
            EventCategory = category;
            return this;
        }

        public EventHitBuilder SetEventAction(string action)
        {
            EventAction = action;
            return this;
        }
    }
}
