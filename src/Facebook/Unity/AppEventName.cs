// Stands in for the Facebook SDK's AppEventName: the names of the standard app events the game
// logs. Nothing is sent anywhere, so the names only serve as keys.
namespace Facebook.Unity
{
    public static class AppEventName
    {
        public const string AchievedLevel = "fb_achieved_level";
        public const string CompletedRegistration = "fb_completed_registration";
        public const string CompletedTutorial = "fb_completed_tutorial";
        public const string InitiatedCheckout = "fb_initiated_checkout";
        public const string Purchased = "fb_purchased";
    }
}
