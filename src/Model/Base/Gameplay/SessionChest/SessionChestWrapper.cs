/*
 * Provides a writable layer over the read-only session-chest view and defines the persisted chest
 * record. Each setter first makes sure the user's record exists, then writes the value into it.
 * The reward and finish-time setters also enqueue a ChestChanged notification.
 * UserSessionChestData holds the serialized fields under one-letter JSON keys. Its Update copies
 * another record field by field, and CalcHash folds all six fields into one integer.
 */
using Json;
using System;

using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Users;


namespace Assets.Model.Base.Gameplay.SessionChest
{
    public class SessionChestWrapper : SessionChestWrapperReadOnly
    {
        public SessionChestWrapper(User user, NotificationsWrapper notifications)
            : base(user, notifications)
        {
        }

        /// <summary>
        /// Creates an empty record only when GameData has none, and enqueues ChestChanged for that
        /// creation. It returns true only in that case; the setters here call it for the side
        /// effect and ignore the result.
        /// </summary>
        private bool TryInitialize()
        {
            if (GameData.SessionChestData == null)
            {
                GameData.SessionChestData = new UserSessionChestData();
                ChestChanged.Enqueue();
                return true;
            }

            return false;
        }

        public new DateTime NextChestFinishTime
        {
            get { return base.NextChestFinishTime; }
            set
            {
                // Must run before the assignment below, otherwise the first write on a user with
                // no record would dereference a null SessionChestData.
                TryInitialize();
                ChestChanged.Enqueue();
                GameData.SessionChestData.NextChestFinishTime = value;
            }
        }

        public new UserPrize AvailableChestReward
        {
            get { return base.AvailableChestReward; }
            set
            {
                TryInitialize();
                ChestChanged.Enqueue();
                GameData.SessionChestData.AvailableChestReward = value;
            }
        }

        public new int CompletedChestCount
        {
            get { return base.CompletedChestCount; }
            set
            {
                TryInitialize();
                // Unlike the other two setters, this one enqueues ChestChanged only through
                // TryInitialize, that is, when the record is being created.
                GameData.SessionChestData.CompletedChestCount = value;
            }
        }
    }

    public class UserSessionChestData : IUpdatable<UserSessionChestData>
    {
        [Json.JsonAttribute("c")]
        public int CompletedChestCount;

        [Json.JsonAttribute("t")]
        public DateTime NextChestFinishTime;

        [Json.JsonAttribute("l")]
        public DateTime LastCompletedChestTime;

        [Json.JsonAttribute("d")]
        public int CompletedChestCountToday;

        [Json.JsonAttribute("o")]
        public bool CompletedInitialSequence;

        [Json.JsonAttribute("p")]
        public UserPrize AvailableChestReward;

        /// <summary>
        /// Copies all six persisted fields from other; the user argument is not read.
        /// </summary>
        public void Update(UserEditContext user, UserSessionChestData other)
        {
            CompletedChestCount = other.CompletedChestCount;
            LastCompletedChestTime = other.LastCompletedChestTime;
            CompletedChestCountToday = other.CompletedChestCountToday;
            CompletedInitialSequence = other.CompletedInitialSequence;
            AvailableChestReward = other.AvailableChestReward;
            NextChestFinishTime = other.NextChestFinishTime;
        }

        /// <summary>
        /// Multiply-by-397-then-xor mixing, one field per step. Example: CompletedChestCount 2
        /// gives 794, which is then xored with the finish-time hash, and so on. A null reward
        /// contributes 0. In the default unchecked context the multiplications wrap on overflow.
        /// </summary>
        public int CalcHash()
        {
            int res = CompletedChestCount;
            res = res*397 ^ NextChestFinishTime.GetHashCode();
            res = res*397 ^ LastCompletedChestTime.GetHashCode();
            res = res*397 ^ CompletedChestCountToday;
            res = res*397 ^ CompletedInitialSequence.GetHashCode();
            res = res*397 ^ (AvailableChestReward == null ? 0 : AvailableChestReward.GetHashCode());

            return res;
        }
    }
}
