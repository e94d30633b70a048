/*
 * User notification kinds; the only member, RefreshLocation, is 1, so zero has no name.
 */
namespace Assets.Model.Base.Gameplay.AutoRefresh.ServerNotifications
{
    public enum UserNotifiationType
    {
        RefreshLocation = 1
    }
}
