/*
 * Claims the reward of a finished session chest. PreEdit grants the waiting prize at once and
 * counts the chest. Edit then stores the next finish time and next prize from the server, and Undo
 * reverses the grant. Notify schedules a local notification for the next finish time and reports
 * the claimed prize, both after the reply and after a full refresh.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Network.GameServer;
using Json;


namespace Assets.Model.Base.Gameplay.SessionChest
{
    public class ClaimSessionChestRewardCmd : UserEditCmd<ClaimSessionChestRewardCmd.Output>
    {
        // undo state
        UserPrize _chestReward;
        /// <summary>
        /// State returned by GivePrize: UndoGivePrize needs it, and its LevelUp flag is Undo's
        /// result.
        /// </summary>
        RewardUndoState _chestRewardState;

        public ClaimSessionChestRewardCmd()
        {
            Init("ClaimReward");
        }

        protected override void Validate(UserReadContext user)
        {
            // Both an elapsed timer and a calculated reward are required; CalculateRewardCmd fills
            // in the reward first.
            if (user.SessionChest.NextChestFinishTime > user.Normalization.Time)
                throw new ClientLogicException("Too early to claim reward");
            if (user.SessionChest.AvailableChestReward == null)
                throw new ClientLogicException("Reward not calculated");
        }

        protected override void PreEdit(UserEditContext user)
        {
            // The prize is saved before granting so Undo can put it back and Notify can report it.
            _chestReward = user.SessionChest.AvailableChestReward;
            _chestRewardState = user.Shop.GivePrize(_chestReward);
            user.SessionChest.CompletedChestCount++;
        }

        protected override void Edit(UserEditContext user, Output output)
        {
            user.SessionChest.NextChestFinishTime = output.NextChestFinishTime;
            user.SessionChest.AvailableChestReward = output.Prize;
            Notify(user);
        }

        /// <summary>
        /// After a full refresh the chest fields already come from the server, so only the
        /// notifications are redone.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Output output)
        {
            Notify(user);
        }

        protected override bool Undo(UserEditContext user)
        {
            // Puts back the prize, reverses the grant with the saved state, and lowers the count
            // raised in PreEdit.
            user.SessionChest.AvailableChestReward = _chestReward;
            user.Shop.UndoGivePrize(_chestRewardState, _chestReward);
            user.SessionChest.CompletedChestCount--;
            return _chestRewardState.LevelUp;
        }

        private void Notify(UserEditContext user)
        {
            // Uses the finish time currently on the user, so it must run after Edit has stored the
            // new one.
            AppModel.LocalNotifications.ScheduleChest(user.SessionChest.NextChestFinishTime);
            user.Notifications.SessionChestReceived(_chestReward);
        }

        public class Output
        {
            [Json("n")]
            public DateTime NextChestFinishTime;
            [Json("p")]
            public UserPrize Prize;
        }
    }
}
