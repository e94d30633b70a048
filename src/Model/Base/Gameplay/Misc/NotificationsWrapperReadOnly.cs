/*
 * Provides the read side of a user's notifications: a first-in, first-out queue of pending UI
 * notifications, and the user's per-type notification settings from the game data.
 * GetStateForGroup folds the states of the types that static data lists for a group into a single
 * state, and the enumerator builds one setting per group from these. Any setting missing from the
 * stored data counts as enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Misc
{
    public abstract class NotificationsWrapperReadOnly
    {
        protected Queue<Notification> Notifications;
        protected List<Notification> SideNotifications;
        protected DateTime LastNormalizationTime;
        protected UserGameData GameData;
        protected UserWrapper User;

        public UserEvent NotificationAdded = new UserEvent("NotificationsWrapper.NotificationAdded");

        protected NotificationsWrapperReadOnly(User user, UserWrapper wrapper)
        {
            Notifications = new Queue<Notification>();
            SideNotifications = new List<Notification>();
            GameData = user.GameData.MustBeUpdatable();
            User = wrapper;
        }
        
        /// <summary>
        /// Stored states are ints keyed by the type id cast to int. Missing data, a missing map or
        /// a missing entry all give Enabled.
        /// </summary>
        public NotificationState GetNotificationState(NotificationTypeId typeId)
        {
            var dict = GameData.UnityNotificationData != null ? GameData.UnityNotificationData.NotificationSettings : null;
            int stateId;
            if (dict != null)
            {
                if (dict.TryGetValue((int) typeId, out stateId))
                {
                    return (NotificationState) stateId;
                }
            }
            return NotificationState.Enabled;
        }

        /// <summary>
        /// Returns null on an empty queue instead of throwing, and Peek does the same.
        /// </summary>
        public Notification Dequeue()
        {
            if (Notifications.Count==0)
                return null;
            return Notifications.Dequeue();
        }

        public void Clear()
        {
            Notifications.Clear();
        }

        public Notification Peek()
        {
            if (Notifications.Count == 0)
                return null;
            return Notifications.Peek();
        }

        /// <summary>
        /// A Disabled type wins and stops the scan. Otherwise, any type without sound makes the
        /// group without sound, and if neither occurs the group is Enabled. For example, [Enabled,
        /// EnabledWithoutSound] gives EnabledWithoutSound, and [EnabledWithoutSound, Disabled]
        /// gives Disabled. States are read through the given context's Notifications, not from this
        /// instance's data.
        /// </summary>
        public NotificationState GetStateForGroup(UserReadContext user, NotificationSettingsGroup group)
        {
            var groupData = StaticData.Current.GetNotificationGroupData(group);
            // A group with no static data or no listed types reports Enabled.
            if (groupData == null || groupData.NotificationTypes == null)
                return NotificationState.Enabled;
            NotificationState groupState = NotificationState.Enabled;
            foreach (NotificationTypeId typeId in groupData.NotificationTypes)
            {
                NotificationState state = user.Notifications.GetNotificationState(typeId);
                if (state == NotificationState.EnabledWithoutSound)
                {
                    groupState = NotificationState.EnabledWithoutSound;
                    continue;
                }
                if (state == NotificationState.Disabled)
                {
                    groupState = NotificationState.Disabled;
                    break;
                }
            }
            return groupState;
        }

        /// <summary>
        /// The user's notification settings, one per settings group and keyed by its id: the group,
        /// the first notification type it covers and the group's state, read through the context
        /// open on this thread.
        /// </summary>
        public IEnumerator<KeyValuePair<int, NotificationSetting>> GetEnumerator()
        {
            // FirstOrDefault gives the enum's default value for a group that lists no types.
            return StaticData.Current.GetNotificationGroupsData().Select(g => new KeyValuePair<int, NotificationSetting>(g.GroupId, new NotificationSetting
            {
                Type = g.Group,
                NotificationType = g.NotificationTypes.FirstOrDefault(),
                State = GetStateForGroup(UserReadContext.Current, g.Group)
            })).GetEnumerator();
        }

        /// <summary>
        /// Returns true only when the internal settings hold an AllDisabled entry set to true.
        /// Missing data counts as not disabled.
        /// </summary>
        public bool IsInternalDisabled()
        {
            bool disabled;
            var userData = GameData.UnityNotificationData;
            if (userData != null && userData.InternalNotificationSettings != null)
            {
                if (userData.InternalNotificationSettings.TryGetValue((int)UiNotificationTypeId.AllDisabled, out disabled))
                {
                    if (disabled)
                        return true;
                }
            }
            return false;
        }
    }
}
