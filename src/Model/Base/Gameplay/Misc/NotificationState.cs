/*
 * Notification states numbered 0 to 3, with Enabled as the default value.
 */
namespace Assets.Model.Base.Gameplay.Misc

{
    public enum NotificationState

    {

        Enabled,

        EnabledWithoutSound,

        Disabled,

        NotUsed

    }

}
