/*
 * View-model row for one notification group. Set loads the group, label text and state from a
 * State record, and the three click handlers switch the state. SetNotificationState keeps three
 * exclusive bool properties in step with NotificationState, so a view can bind one toggle per
 * option. OptionsContext builds these rows and reads Group and NotificationState back when saving.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Core = Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class NotificationSettingsItemContext : SimpleContext, ISettableContext<NotificationSettingsItemContext.State>
    {
        /// <summary>
        /// Constructed as true, so a row shows Enabled before Set runs, while the NotificationState
        /// property still holds its enum default.
        /// </summary>
        public readonly Core.BoolProperty EnabledState = new Core.BoolProperty(true);
        public readonly Core.BoolProperty EnabledWithoutSoundState = new Core.BoolProperty();
        public readonly Core.BoolProperty DisabledState = new Core.BoolProperty();
        public readonly Core.StringProperty Notifications = new Core.StringProperty();

        public NotificationState NotificationState
        {
            get; private set;
        }

        public NotificationSettingsGroup Group
        {
            get; private set;
        }

        public void Set(State state)
        {
            Group = state.Group;
            Notifications.Set(state.Notifications);
            // The state is applied after Group and label, so the flags end up matching the loaded
            // value.
            SetNotificationState(state.NotifState);
        }

        public void OnEnabledClick()
        {
            SetNotificationState(NotificationState.Enabled);
        }

        public void OnEnabledWithoutSoundClick()
        {
            SetNotificationState(NotificationState.EnabledWithoutSound);
        }

        public void OnDisabledClick()
        {
            SetNotificationState(NotificationState.Disabled);
        }

        private void SetNotificationState(NotificationState state)
        {
            NotificationState = state;
            // Each handled case sets exactly one flag true. Any other value, such as NotUsed,
            // still updates NotificationState but leaves all three flags as they were.
            switch (state)
            {
                case NotificationState.Enabled:
                    EnabledState.Set(true);
                    EnabledWithoutSoundState.Set(false);
                    DisabledState.Set(false);
                    break;
                case NotificationState.EnabledWithoutSound:
                    EnabledState.Set(false);
                    EnabledWithoutSoundState.Set(true);
                    DisabledState.Set(false);
                    break;
                case NotificationState.Disabled:
                    EnabledState.Set(false);
                    EnabledWithoutSoundState.Set(false);
                    DisabledState.Set(true);
                    break;
            }
        }

        /// <summary>
        /// Input record for Set. OptionsContext fills Notifications with the text of the user
        /// notification's Type.
        /// </summary>
        public class State
        {
            public NotificationSettingsGroup Group;
            public string Notifications;
            public NotificationState NotifState;
        }
    }
}
