/*
 * Gives read access to the player's session chest data, falling back to defaults when the game
 * data has no chest entry. It also holds the event that listeners use for chest changes.
 * Subclasses share GameData and Notifications.
 */
using System;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;


namespace Assets.Model.Base.Gameplay.SessionChest
{
    public abstract class SessionChestWrapperReadOnly
    {
        protected UserGameData GameData;
        protected NotificationsWrapper Notifications;

        public UserEvent ChestChanged = new UserEvent("SessionChestWrapper.ChestChanged");

        protected SessionChestWrapperReadOnly(User user, NotificationsWrapper notifications)
        {
            GameData = user.GameData.MustBeUpdatable();
            Notifications = notifications;
        }

        public bool HasData { get { return GameData.SessionChestData != null; } }

        /// <summary>
        /// With no data, the times read as DateTime.MinValue, the reward as null and the count as
        /// 0. A MinValue finish time is never later than the current time, so the too-early checks
        /// in the chest commands pass.
        /// </summary>
        public DateTime NextChestFinishTime { get { return HasData ? GameData.SessionChestData.NextChestFinishTime : default(DateTime); } }
        public DateTime LastCompletedChestTime { get { return HasData ? GameData.SessionChestData.LastCompletedChestTime : default (DateTime); } }
        public UserPrize AvailableChestReward { get { return HasData ? GameData.SessionChestData.AvailableChestReward : null; } }
        public int CompletedChestCount { get { return HasData ? GameData.SessionChestData.CompletedChestCount : 0; } }
    }
}
