/*
 * Holds a user's quest progress under short JSON keys and merges a newer copy into itself. Update
 * takes LastQuestId and the six sub-data objects from the incoming copy. It then rebuilds a
 * QuestId-keyed map of the incoming states and passes it to UpdatableUtils.UpdateAll with two
 * callbacks, which queue aggressive, discount and quest-started notifications. Afterwards the
 * user's quests are filtered, their states recached and StatesChanged queued, in that order.
 * CalcHash folds the same fields into one int.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Quests.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    #region UserQuestData

    public class UserQuestData : IUpdatable<UserQuestData>
    {
        /// <summary>
        /// Inclusive prototype range counted as first-deposit quests; 60000 equals
        /// FirstDepositeQuestId.MinPrototypeId, and the aggressive ids 61500–61516 fall inside it.
        /// </summary>
        private const int MinFirstDepositPrototypeId = 60000;
        private const int MaxFirstDepositPrototypeId = 69999;

        [JsonAttribute("n")]
        public int LastQuestId;

        [JsonAttribute("q")]
        public List<QuestState> OpenedStates;

        [JsonAttribute("g")]
        public UserQuestDataGift GiftData;
        
        [JsonAttribute("e")]
        public UserQuestDataDiscount DiscountData;

        [JsonAttribute("l")]
        public UserQuestDataFluent FluentData;

        [JsonAttribute("a")]
        public UserQuestDataDaily DailyData;

        [JsonAttribute("s")]
        public UserQuestDataFirstDeposit FirstDepositData;

        [JsonAttribute("k")]
        public UserQuestDataWizard WizardData;

        /// <summary>
        /// Not serialized; in this class it is written only through the ref handed to
        /// UpdatableUtils.UpdateAll, and CalcHash counts it as 0 while null.
        /// </summary>
        [JsonSkip]
        public Dictionary<int, QuestState> OpenedStateById;

        #region Update

        public void Update(UserEditContext user, UserQuestData other)
        {
            // These are reference assignments, so after Update both instances share the same
            // sub-data objects and an edit through one shows in the other.
            LastQuestId = other.LastQuestId;

            DiscountData = other.DiscountData;
            FluentData = other.FluentData;
            DailyData = other.DailyData;
            FirstDepositData = other.FirstDepositData;
            WizardData = other.WizardData;
            GiftData = other.GiftData;

            // update states
            var otherStateById = other.OpenedStates.ToDictionary(q => q.QuestId);
            // The ToDictionary call above throws if other.OpenedStates is null or holds two states
            // with the same QuestId.
            UpdatableUtils.UpdateAll(
                user,
                ref OpenedStateById,
                otherStateById,
                (u, state) =>
                {
                    // Example: prototype 61505 queues AggressiveStatesChanged and, when the state
                    // has a deadline, schedules an expiry notification for that moment; prototype
                    // 70000 does neither.
                    if (state.PrototypeId >= MinFirstDepositPrototypeId && state.PrototypeId <= MaxFirstDepositPrototypeId)
                    {
                        u.Quests.AggressiveStatesChanged.Enqueue();

                        if (state.TimeDeadline != null)
                        {
                            AppModel.LocalNotifications.ScheduleAggressivePackExpired(state.TimeDeadline.Value);
                        }
                    }

                    // A QuestId with no known quest yields null, which skips both the discount and
                    // the started notification.
                    var quest = u.Quests[state.QuestId];
                    if (quest != null && quest.CategoryId == QuestCategoryId.GiftDiscount)
                    {
                        u.Quests.DiscountStatesChanged.Enqueue();
                    }

                    // A state the server adds is a quest started.
                    if (quest != null)
                        u.Quests.QuestStarted.Enqueue(quest);
                },
                (u, state) =>
                {
                    if (state.PrototypeId >= MinFirstDepositPrototypeId && state.PrototypeId <= MaxFirstDepositPrototypeId)
                    {
                        u.Quests.AggressiveStatesChanged.Enqueue();
                    }

                    var quest = u.Quests[state.QuestId];
                    if (quest != null && quest.CategoryId == QuestCategoryId.GiftDiscount)
                    {
                        u.Quests.DiscountStatesChanged.Enqueue();
                    }
                });

            // Runs once after every callback, so one merge queues a single StatesChanged however
            // many states changed.
            user.Quests.Filter();
            user.Quests.CacheStates();
            user.Quests.StatesChanged.Enqueue();
        }

        #endregion

        #region CalcHash

        /// <summary>
        /// Each step multiplies by 397 and XORs in the next part, with null parts counting as 0.
        /// For example, with LastQuestId 1 and every part null, the hash goes 397, then 157609, and
        /// so on, wrapping on overflow in the default unchecked context.
        /// </summary>
        public int CalcHash()
        {
            var hash = LastQuestId;

            hash = hash * 397 ^ (DiscountData == null ? 0 : DiscountData.GetHashCode());
            hash = hash * 397 ^ (FluentData == null ? 0 : FluentData.GetHashCode());
            hash = hash * 397 ^ (DailyData == null ? 0 : DailyData.GetHashCode());
            hash = hash * 397 ^ (FirstDepositData == null ? 0 : FirstDepositData.GetHashCode());
            hash = hash * 397 ^ (WizardData == null ? 0 : WizardData.GetHashCode());
            hash = hash * 397 ^ (GiftData == null ? 0 : GiftData.GetHashCode());

            hash = hash * 397 ^ (OpenedStateById == null ? 0 : UpdatableUtils.CalcHash(OpenedStateById, (o) => o.Value.CalcHash()));

            return hash;
        }

        #endregion
    }

    #endregion
}
