namespace Assets.Model.Base.Gameplay.Misc
{
    /// <summary>
    /// One of the user's notification settings: its group, a notification type the group covers
    /// and the group's state.
    /// </summary>
    public class NotificationSetting
    {
        public NotificationSettingsGroup Type;
        public int NotificationType;
        public NotificationState State;
    }
}
