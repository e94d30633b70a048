/*
 * Notification settings groups numbered implicitly 0 to 6, with Sector first and the default.
 */
namespace Assets.Model.Base.Gameplay.Misc

{

    public enum NotificationSettingsGroup

    {

        Sector = 0,

        Alliance,

        MessagesAndCaravans,

        Reinforcement,

        Attacts,

        Towers,

        Virality

    }

}
