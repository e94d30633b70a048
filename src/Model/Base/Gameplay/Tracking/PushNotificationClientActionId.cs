/*
 * Holds client action codes for push notification tracking, numbered 0 to 6, and NotEffective is
 * the zero default.
 */
namespace Assets.Model.Base.Gameplay.Tracking
{
    public enum PushNotificationClientActionId
    {
        NotEffective = 0,
        LaunchAfterNotificationClick = 1,
        OpenAfterNotificationClick = 2,
        InGame = 3,
        LaunchAfterIconClick = 4,
        OpenAfterIconClick = 5,
        OpenAfterTrayClick = 6,
    }
}
