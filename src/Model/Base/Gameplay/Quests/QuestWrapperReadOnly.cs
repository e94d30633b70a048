/*
 * Answers read-only questions about a user's quests by pairing each per-user QuestState with its
 * Quest definition, which is looked up by quest id in the Quests dictionary. The constructor turns
 * the user's opened-state list into the OpenedStateById dictionary, and every later query reads
 * from that dictionary. Most list methods filter opened states by the joined quest's category,
 * completion state, deadline and platform visibility (IsQuestCompatibleWithPlatform), then order
 * them by the quest's Weight. Static id and category tables remove quests from recommendations,
 * mark the varia group and exempt some quests from failure. Quests, RemovedStates,
 * StatesWithDeadline and the daily counts start empty or zero here, and this class only reads
 * them.
 */
namespace Assets.Model.Base.Gameplay.Quests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Dependencies.Utility;
    using Assets.Model.Base.Common.Events;
    using Assets.Model.Base.Common.Settings;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Quests.Completions;
    using Assets.Model.Base.Gameplay.Quests.Data;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.ViewModel.Base.Forms.Questinfo;

    using UnityEngine;

    public abstract class QuestWrapperReadOnly
    {
        #region IgnoredCategories

        /// <summary>
        /// Prototype ids that GetRecommendedQuest never picks, even when their weight is the
        /// lowest.
        /// </summary>
        private static readonly int[] NotRecommendedPrototypes = new[]
        {
            FluentQuestId.CreateFacebookId,
            FluentQuestId.CreateBraredexId,
            FluentQuestId.FinishAllTutorial,
            FeatureQuestId.EnterMobileVersionPrototypeId,
            FeatureQuestId.EnterWebVersionPrototypeId,
            FeatureQuestId.ViralityAchievement,
        };

        /// <summary>
        /// Prototype ids that make up the varia group. IsVariaCategory tests against this table,
        /// GetVariaQuests returns these states, and GetTemporaryQuests leaves them out.
        /// </summary>
        private static readonly int[] VariaQuestsPrototypes = new[]
        {
            FluentQuestId.CreateFacebookId,
            FluentQuestId.CreateBraredexId,
            FluentQuestId.OpenTowersMapId,
            FeatureQuestId.EnterMobileVersionPrototypeId,
            FeatureQuestId.EnterWebVersionPrototypeId,
            FeatureQuestId.ViralityAchievement,
            BlackMarketQuestId.GemCraftQuestPrototypeId,
            BlackMarketQuestId.OpenChestQuestPrototypeId,
        };

        /// <summary>
        /// Categories that GetRecommendedQuest, GetCompletedQuests and GetTemporaryQuests leave
        /// out.
        /// </summary>
        private static readonly QuestCategoryId[] IgnoredCategories = new[]
        {
            QuestCategoryId.Daily,
            QuestCategoryId.FirstDeposit,
            QuestCategoryId.GlobalMission,
            QuestCategoryId.PvP,
            QuestCategoryId.Tournament,
            QuestCategoryId.GiftBoxes,
            QuestCategoryId.Treasure,
            QuestCategoryId.GiftDiscount,
            QuestCategoryId.GlobalEventGift,
        };

        #endregion

        /// <summary>
        /// Prototype ids for which IsFailed always returns false, even when their completions are
        /// unfinished.
        /// </summary>
        private static readonly int[] SocialClientQuests = new[]
        {
            FluentQuestId.FullScreen,
            FluentQuestId.FacebookLike,
            FeatureQuestId.EnterMobileVersionPrototypeId,
            FeatureQuestId.EnterWebVersionPrototypeId,
        };

        protected UserQuestData QuestData;
        /// <summary>
        /// Quest definitions keyed by quest id. The indexer returns null for an id that is not
        /// present. Methods that use this[...] without a null check assume every opened state's
        /// quest id is present.
        /// </summary>
        protected Dictionary<int, Quest> Quests = new Dictionary<int, Quest>();

        public UserEvent StatesChanged = new UserEvent("QuestWrapper.QuestStatesChanged");
        public UserEvent AggressiveStatesChanged = new UserEvent("QuestWrapper.AggressiveStatesChanged");
        public UserEvent DiscountStatesChanged = new UserEvent("QuestWrapper.DiscountStatesChanged");
        public UserEvent DailyQuestsChanged = new UserEvent("QuestWrapper.DailyQuestsChanged");
        public UserEvent<QuestState> QuestStateChanged = new UserEvent<QuestState>("QuestWrapper.QuestStateChanged");
        public UserEvent<Quest> QuestStarted = new UserEvent<Quest>("QuestWrapper.QuestStarted");

        /// <summary>
        /// Ids that GetKnownQuestsIds counts as known even when they have no opened state.
        /// </summary>
        protected List<int> RemovedStates;
        protected UserWrapper User;

        protected int DailyQuestCount;
        protected int DailyQuestAllianceCount;
        protected int DailyQuestVipCount;

        #region IReadOnlyQuestManager Members

        /// <summary>
        /// A live view over the dictionary's values, so any query that enumerates it later sees
        /// states added or removed after the call.
        /// </summary>
        public IEnumerable<QuestState> OpenedStates { get { return QuestData.OpenedStateById.Values; } }

        public List<QuestState> ClientStates { get; protected set; }

        public List<QuestState> StatesWithDeadline { get; protected set; }

        public QuestState RaidStoryState { get; protected set; }

        public QuestState BraredexIdState { get; protected set; }

        public QuestState EnterWebVersionState { get; protected set; }

        public QuestState FacebookIdState { get; protected set; }

        public QuestState BindAccountState { get; protected set; }

        public UserQuestDataDaily DailyQuestData { get { return QuestData.DailyData; } }

        public UserQuestDataDiscount DiscountData { get { return QuestData.DiscountData; } }

        /// <summary>
        /// Never returns null. Both a missing FluentData and a missing id list give an empty
        /// sequence.
        /// </summary>
        public IEnumerable<int> CompletedFluentQuests
        {
            get
            {
                if (QuestData.FluentData == null)
                {
                    return Enumerable.Empty<int>();
                }

                if (QuestData.FluentData.CompletedQuestIds == null)
                {
                    return Enumerable.Empty<int>();
                }

                return QuestData.FluentData.CompletedQuestIds;
            }
        }

        /// <summary>
        /// Returns false when any level of the data is missing. Otherwise the type id is turned
        /// into a quest id by subtracting the correction value: with a correction value of C, type
        /// id C+5 is looked up as quest id 5.
        /// </summary>
        public bool HasCompletedAchievement(int typeId)
        {
            if (QuestData == null || QuestData.FluentData == null)
            {
                return false;
            }

            var completedQuestIds = QuestData.FluentData.CompletedQuestIds;

            if (completedQuestIds == null)
            {
                return false;
            }

            var questId = typeId - StaticData.QuestsPrototypeIdCorrectionValue;

            return completedQuestIds.Contains(questId);
        }

        /// <summary>
        /// Uses a linear scan of the opened states by prototype, unlike HasOpenState, which does a
        /// dictionary lookup by quest id.
        /// </summary>
        public bool HasOpenStateByPrototype(int prototypeId)
        {
            var state = GetStateByPrototype(prototypeId);

            return state == null ? false : true;
        }

        public bool HasOpenState(int questId)
        {
            return QuestData.OpenedStateById.ContainsKey(questId);
        }

        /// <summary>
        /// Returns false, not an error, when wizard data or its completed list is missing.
        /// </summary>
        public bool IsWizardCompleted(WizardKindId kindId)
        {
            if (QuestData.WizardData == null || QuestData.WizardData.CompletedWizards == null)
            {
                return false;
            }

            return QuestData.WizardData.CompletedWizards.Contains(kindId);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The opened states are moved into a dictionary keyed by QuestId, and the list is then set
        /// to null, so later code must read OpenedStateById. ToDictionary throws if two states
        /// share a QuestId.
        /// </summary>
        protected QuestWrapperReadOnly(User user, UserWrapper wrapper)
        {
            ClientStates = new List<QuestState>();
            StatesWithDeadline = new List<QuestState>();
            RemovedStates = new List<int>();

            User = wrapper;

            QuestData = user.GameData.QuestData.MustBeUpdatable();
            QuestData.OpenedStateById = QuestData.OpenedStates.ToDictionary(s => s.QuestId);
            QuestData.OpenedStates = null;
        }

        #endregion

        #region Public

        /// <summary>
        /// Returns null instead of throwing for an unknown quest id, so callers that read fields
        /// from the result must check for null.
        /// </summary>
        public Quest this[int questId]
        {
            get
            {
                Quest result;
                return Quests.TryGetValue(questId, out result) ? result : null;
            }
        }

        /// <summary>
        /// When several opened states share a prototype, the first one the dictionary enumerates is
        /// returned. That order is not defined by the key.
        /// </summary>
        public QuestState GetStateByPrototype(int id)
        {
            return OpenedStates.FirstOrDefault(q => q.PrototypeId == id);
        }

        public QuestState GetStateById(int id)
        {
            QuestState state;

            return QuestData.OpenedStateById.TryGetValue(id, out state) ? state : null;
        }

        public Quest GetByPrototype(int prototypeId)
        {
            return Quests.Values.FirstOrDefault(q => q.PrototypeId == prototypeId);
        }

        /// <summary>
        /// Returns the first completion that matches the filter, through List.Find, or null when
        /// the list is null, empty or has no match.
        /// </summary>
        public QuestCompletion GetCompletion(QuestState state, Predicate<QuestCompletion> filter)
        {
            if (state.Completions == null || state.Completions.Count == 0)
            {
                return null;
            }

            var achievement = state.Completions.Find(filter);

            return achievement == null ? null : achievement;
        }

        /// <summary>
        /// Only ids that are both in Quests and either opened or listed in RemovedStates are
        /// returned. An opened state whose quest is not in Quests is left out.
        /// </summary>
        public List<int> GetKnownQuestsIds()
        {
            return Quests.Keys.Where(q => QuestData.OpenedStateById.ContainsKey(q) || RemovedStates.Contains(q)).ToList();
        }

        /// <summary>
        /// The player's choice is used only if the number of selected ids equals the number of
        /// slots and every static slot holds at least one selected bonus id. For example, with two
        /// slots holding ids 7 and 9, the list [7, 9] qualifies, but [7] or [7, 7] does not. The
        /// chosen bonuses are then built from the state's own slots. In any other case the state's
        /// bonuses are used, or the quest's when the state has none.
        /// </summary>
        public QuestBonuses GetBonuses(Quest quest, QuestState state, List<int> selectableBonusesIds = null)
        {
            var availableSelectableBonuses = quest.SelectableBonuses; // must be read from static
            var rewardsChoosed = selectableBonusesIds != null
                                 && availableSelectableBonuses != null
                                 && selectableBonusesIds.Count == quest.SelectableBonuses.Count
                                 && availableSelectableBonuses.All(slot => slot.Bonuses.Any(item => selectableBonusesIds.Contains(item.BonusesId)));

            return rewardsChoosed ? GetSelectedBonuses(state, selectableBonusesIds) : state.Bonuses ?? quest.Bonuses;
        }

        /// <summary>
        /// Unlike GetBonuses, this does not check the selection against the slots. Any non-null
        /// selection is used when the state has selectable slots.
        /// </summary>
        public QuestBonuses GetEarnedBonuses(Quest quest, QuestState state, List<int> selectableBonusesIds = null)
        {
            var availableSelectableBonuses = state.SelectableBonuses; // must be read from user data
            var calculateFromSelection = selectableBonusesIds != null && availableSelectableBonuses != null;
            return calculateFromSelection ? GetSelectedBonuses(state, selectableBonusesIds) : state.Bonuses ?? quest.Bonuses;
        }

        /// <summary>
        /// Each slot adds at most one bonus, the single item whose id is selected. Slots with no
        /// match are skipped. SingleOrDefault throws if one slot contains two selected ids. The
        /// picked bonuses are merged in slot order into a fresh QuestBonuses.
        /// </summary>
        private QuestBonuses GetSelectedBonuses(QuestState questState, List<int> selectableBonusesIds)
        {
            var result = new QuestBonuses();
            if (selectableBonusesIds == null || questState == null || questState.SelectableBonuses == null)
            {
                return result;
            }

            var selectedBonusesList = questState.SelectableBonuses
                .Select(
                    slot => slot.Bonuses.SingleOrDefault(item => selectableBonusesIds.Contains(item.BonusesId)))
                .Where(slot => slot != null)
                    .ToList();

            foreach (var bonuses in selectedBonusesList)
            {
                result = result.Merge(bonuses);
            }

            return result;
        }

        public List<QuestState> GetFirstDepositStates()
        {
            var result = new List<QuestState>();

            // When aggressive packs are hidden and a Treasure or GiftDiscount global event is
            // active, no first-deposit offers are returned at all.
            if (AppModel.Settings.Features.HideAggressivePacks)
            {
                if (User.GlobalEvents.Treasure != null || User.GlobalEvents.GiftDiscount != null)
                {
                    return result;
                }
            }

            foreach (var state in OpenedStates)
            {
                // Offers whose first-deposit deadline has passed, measured by
                // User.Normalization.Time, are skipped. States with no such deadline are kept.
                if (state.FirstDepositDeadline.HasValue && state.FirstDepositDeadline.Value < User.Normalization.Time)
                 {
                    continue;
                 }

                // The quest is read without a null check, so every opened state's quest id must be
                // in Quests.
                var quest = this[state.QuestId];
                if (quest.CategoryId == QuestCategoryId.FirstDeposit)
                {
                    result.Add(state);
                }
            }

            // Ascending by the weight of the first ByFirstDeposit completion, where a missing
            // completion counts as 0. List.Sort is not stable, so states with equal weights may
            // come out in any order.
            result.Sort((a, b) =>
                {
                    var aCompletion = GetCompletion(a, c => c.ByFirstDeposit != null);
                    var bCompletion = GetCompletion(b, c => c.ByFirstDeposit != null);

                    var aWeight = aCompletion != null ? aCompletion.ByFirstDeposit.Weight : 0;
                    var bWeight = bCompletion != null ? bCompletion.ByFirstDeposit.Weight : 0;

                    return aWeight.CompareTo(bWeight);
                });
           
            return result;
        }

        /// <summary>
        /// The lowest-weight offer is the default. A later offer whose first-deposit completion has
        /// ShowOnLogin set takes over, and the first such offer is returned at once. For example,
        /// with weights 1, 2 and 3 and ShowOnLogin set only on the weight 3 offer, that offer is
        /// returned. The first offer's own ShowOnLogin flag is never checked, since it is already
        /// the default.
        /// </summary>
        public QuestState GetFirstDepositState()
        {
            QuestState result = null;
            foreach (var state in GetFirstDepositStates())
            {
                if (result == null)
                {
                    result = state;
                }
                else
                {
                    var completion = GetCompletion(state, c => c.ByFirstDeposit != null);
                    if (completion != null && completion.ByFirstDeposit.ShowOnLogin)
                    {
                        return state;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first opened state that is not completed, belongs to a known quest visible
        /// on this platform, and has a raid-location completion that names neither a step nor a
        /// story.
        /// </summary>
        public QuestState GetRaidLocactionState()
        {
            return OpenedStates.FirstOrDefault(state =>
            {
                Quest quest;
                return IsActiveQuestWithCompletions()
                    && Quests.TryGetValue(state.QuestId, out quest)
                    && IsQuestCompatibleWithPlatform(quest)
                    && IsQuestWithPveCompletion();

                bool IsActiveQuestWithCompletions()
                    => state.StateId != QuestStateId.Completed && state.Completions != null;

                bool IsQuestWithPveCompletion()
                    => state.Completions.Any(IsQuestWithPveComletion);
            });

            bool IsQuestWithPveComletion(QuestCompletion completion)
                => completion.RaidLocation != null
                && !completion.RaidLocation.StepId.HasValue
                && !completion.RaidLocation.StoryId.HasValue;
        }

        public List<QuestState> GetGiftStates()
        {
            var result = new List<QuestState>();
            foreach (var state in OpenedStates)
            {
                var questId = state.QuestId;
                Quest quest;
                if (!Quests.TryGetValue(questId, out quest))
                {
                    continue;
                }

                // LeftTimeToDeadLine measures against server UTC time, not
                // User.Normalization.Time, which is the clock GetFirstDepositStates uses.
                TimeSpan? leftTimeToDeadLine = LeftTimeToDeadLine(state);

                // Only GlobalEventGift quests with a deadline still in the future are returned. A
                // deadline exactly equal to now gives zero seconds and is excluded.
                if (quest.CategoryId == QuestCategoryId.GlobalEventGift && leftTimeToDeadLine.HasValue)
                {
                    if (leftTimeToDeadLine.Value.TotalSeconds > 0)
                    {
                        result.Add(state);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when there is no deadline, and a negative span once the deadline has
        /// passed.
        /// </summary>
        public TimeSpan? LeftTimeToDeadLine(QuestState questState)
        {
            if (!questState.TimeDeadline.HasValue)
            {
                return null;
            }

            return questState.TimeDeadline.Value - AppModel.ServerTime.UtcNow;
        }

        /// <summary>
        /// IsCompleted and IsFailed both require the Completed state and then split on
        /// IsCompletionsCompleted. A state that is not Completed counts as neither.
        /// </summary>
        public bool IsCompleted(QuestState state)
        {
            if (state.StateId != QuestStateId.Completed)
            {
                return false;
            }

            return IsCompletionsCompleted(state);
        }

        public bool IsFailed(QuestState state)
        {
            if (state.StateId != QuestStateId.Completed)
            {
                return false;
            }

            if (SocialClientQuests.Contains(state.PrototypeId))
            {
                return false;
            }

            return !IsCompletionsCompleted(state);
        }

        private bool IsCompletionsCompleted(QuestState state)
        {
            // This indexer result is read without a null check, so the state's quest must be in
            // Quests.
            var quest = this[state.QuestId];
            var hasAnyByBuildingCompletion = state.Completions != null ? state.Completions.Exists(c => c.ByBuilding != null) : false;

            // PvP quests always count as completed, whatever their completions say.
            if (quest.CategoryId == QuestCategoryId.PvP)
            {
                return true;
            }

            if (hasAnyByBuildingCompletion && quest.CategoryId == QuestCategoryId.Features)
            {
                foreach (var completion in state.Completions)
                {
                    if (completion.StateId == QuestCompletionStateId.Completed)
                    {
                        return true;
                    }
                }
            }
            else
            {
                // In this branch a null completion list counts as completed. Any completion that
                // is not completed makes the state fail, unless it is a daily completion, which is
                // ignored.
                foreach (var completion in state.Completions ?? Enumerable.Empty<QuestCompletion>())
                {
                    if (completion.StateId != QuestCompletionStateId.Completed
                        && completion.Daily == null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public void ScheduleQuestNotification()
        {
            if (QuestData.DailyData != null)
            {
                var lastUpdateTime = QuestData.DailyData.LastRefreshTime;
                // True when the last daily refresh fell on the current server UTC date. A refresh
                // is scheduled only then, and only while today's refresh count is below the daily
                // limit. The refresh time is the last refresh plus RefreshDelayHours.
                var firstUpdate = AppModel.ServerTime.UtcNow.Date == lastUpdateTime.Date;
                double refreshDelayHours = StaticData.Current.DailyQuestData.RefreshDelayHours;
                int refreshesNumber = StaticData.Current.DailyQuestData.RefreshesNumberPerDay;

                if (firstUpdate && QuestData.DailyData.RefreshesNumber < refreshesNumber)
                {
                    AppModel.LocalNotifications.ScheduleDailyQuestsRefresh(lastUpdateTime + TimeSpan.FromHours(refreshDelayHours));
                }
            }

            foreach (var state in this.StatesWithDeadline)
            {
                // The quest must be present in Quests, because CategoryId is read without a null
                // check.
                var quest = this[state.QuestId];
                // Each first-deposit state with a deadline gets an expiry notification at that
                // deadline.
                if (quest.CategoryId == QuestCategoryId.FirstDeposit && state.TimeDeadline != null)
                {
                    AppModel.LocalNotifications.ScheduleAggressivePackExpired(state.TimeDeadline.Value);
                }
            }
        }

        public DateTime GetNextDailyQuestsTime()
        {
            var currentTime = User.Normalization.Time;
            // The local DailyQuestData holds the static refresh settings and shadows the property
            // of the same name, which is why the user's data is reached through
            // this.DailyQuestData.
            var DailyQuestData = StaticData.Current.DailyQuestData;
            // Example: with a last refresh at 10:00 and a 4-hour delay, the next refresh is at
            // 14:00. At 12:00, with refreshes still left, 14:00 is returned. At 15:00, or when the
            // daily limit is used up, the start of the next day by User.Normalization.Time is
            // returned.
            var refreshTime = this.DailyQuestData.LastRefreshTime.AddHours(DailyQuestData.RefreshDelayHours);
            var newTimePoint = this.DailyQuestData.RefreshesNumber >= DailyQuestData.RefreshesNumberPerDay
                               || currentTime > refreshTime;
            return newTimePoint ? currentTime.Date.AddDays(1) : refreshTime;
        }

        public bool IsDailyState(QuestState state)
        {
            var quest = this[state.QuestId];
            if (quest == null)
            {
                return false;
            }

            return quest.CategoryId == QuestCategoryId.Daily;
        }

        public bool IsDailyVipState(QuestState state)
        {
            var quest = this[state.QuestId];
            if (quest == null) return false;
            return quest.CategoryId == QuestCategoryId.Daily && quest.DailyQuestKind.HasValue && quest.DailyQuestKind.Value == DailyQuestKind.Vip;
        }

        public bool IsDailyAllianceState(QuestState state)
        {
            var quest = this[state.QuestId];
            if (quest == null) return false;
            return quest.CategoryId == QuestCategoryId.Daily && quest.DailyQuestKind.HasValue
                                                             && quest.DailyQuestKind.Value == DailyQuestKind.Alliance;
        }

        /// <summary>
        /// Quests with no HideOnClient flags are shown everywhere. Otherwise the current device
        /// maps to iOS or, for any other OS, Android, and a set flag for that platform hides the
        /// quest. For example, HideOnClient = IOS hides the quest on iOS and shows it on Android.
        /// </summary>
        protected bool IsQuestCompatibleWithPlatform(Quest quest)
        {
            if (!quest.HideOnClient.HasValue)
            {
                return true;
            }

            var currentPlatform = AppModel.Settings.Device.DeviceType != DeviceOSId.iOs
                                      ? QuestPlatformId.Android
                                      : QuestPlatformId.IOS;

            if ((quest.HideOnClient & currentPlatform) > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any kind not listed falls back to the plain daily count.
        /// </summary>
        public int GetDailyQuestCountByKind(DailyQuestKind kind)
        {
            switch (kind)
            {
                case DailyQuestKind.Daily:
                    return DailyQuestCount;
                case DailyQuestKind.Alliance:
                    return DailyQuestAllianceCount;
                case DailyQuestKind.Vip:
                    return DailyQuestVipCount;
                default:
                    return DailyQuestCount;
            }
        }

        public QuestState GetRecommendedQuest()
        {
            // If every opened state is completed, the result is null. Otherwise this first
            // non-completed state is the fallback, and it is returned even if the loop below finds
            // no eligible state.
            var state =
                QuestData.OpenedStateById.Values.FirstOrDefault(quest => quest.StateId != QuestStateId.Completed);

            if (state == null)
            {
                return null;
            }

            var lowestWeight = int.MaxValue;
            foreach (var questState in QuestData.OpenedStateById.Values)
            {
                var quest = this[questState.QuestId];
                if (quest == null) continue;

                // Because only a strictly higher weight is skipped, a later eligible state with
                // the same weight replaces the current pick. The last one with the lowest weight
                // wins. States with a deadline, completed states, ignored categories, excluded
                // prototypes and platform-hidden quests are never picked.
                if (quest.Weight > lowestWeight
                    || questState.StateId == QuestStateId.Completed
                    || questState.TimeDeadline != null
                    || IgnoredCategories.Contains(quest.CategoryId)
                    || NotRecommendedPrototypes.Contains(questState.PrototypeId)
                    || !IsQuestCompatibleWithPlatform(quest))
                {
                    continue;
                }

                var completion = questState.Completions != null && questState.Completions.Count > 0
                    ? questState.Completions.Find(c => c.ByBuilding != null)
                    : null;

                // A quest whose building completion targets the industrial radar at level 3 or
                // above is never recommended.
                if (completion != null && completion.ByBuilding != null && completion.ByBuilding.SotId == BuildingTypeId.BuildingIdIndustrialRadar && completion.ByBuilding.Level >= 3)
                {
                    continue;
                }

                state = questState;
                lowestWeight = quest.Weight;
            }

            return state;
        }

        public IEnumerable<QuestState> GetCompletedQuests()
        {
            return OpenedStates.Where(state =>
                {
                    Quest quest;
                    return state.StateId == QuestStateId.Completed
                           && Quests.TryGetValue(state.QuestId, out quest)
                           && !IgnoredCategories.Contains(quest.CategoryId);
                });
        }

        /// <summary>
        /// Only states with a deadline are returned. Completed ones are kept only when
        /// considerCompleted is true, and varia prototypes, ignored categories and platform-hidden
        /// quests are dropped.
        /// </summary>
        public IEnumerable<QuestState> GetTemporaryQuests(bool considerCompleted)
        {
            return OpenedStates.Where(
                state =>
                    {
                        if (state.TimeDeadline == null
                            || !considerCompleted && state.StateId == QuestStateId.Completed
                            || IsVariaCategory(state))
                            return false;
                        Quest quest;
                        return Quests.TryGetValue(state.QuestId, out quest)
                               && (!IgnoredCategories.Contains(quest.CategoryId) && IsQuestCompatibleWithPlatform(quest));
                    });
        }

        public IEnumerable<QuestState> GetTutorialQuests()
        {
            return GetQuests(QuestCategoryId.Tutorial);
        }

        public IEnumerable<QuestState> GetConstructionQuests()
        {
            return GetQuests(QuestCategoryId.Construction);
        }

        public IEnumerable<QuestState> GetResearchQuests()
        {
            return GetQuests(QuestCategoryId.Research);
        }

        /// <summary>
        /// Each story state must have a non-null completion list, because Any is called on it
        /// directly. Only states with at least one raid-location completion are returned.
        /// </summary>
        public IEnumerable<QuestState> GetOpenedStoryQuests()
        {
            var raidQuestsInfo = GetQuests(QuestCategoryId.RaidStory);

            bool filterHasPveCompletions(QuestState state) => state.Completions.Any(completion => completion.RaidLocation != null);

            return raidQuestsInfo.Where(filterHasPveCompletions);
        }

        /// <summary>
        /// Returns the first state, in the list's weight order, whose stats completion has the
        /// given type, or null.
        /// </summary>
        private QuestState GetMilitaryQuestByStats(List<QuestState> militaryQuests, StatsTypeId startsTypeId)
        {
            return militaryQuests.Find(q => CheckAchievementType(q, startsTypeId));
        }

        public List<QuestState> GetSortedMilitaryQuests()
        {
            // Only the first completion of each quest is looked at below, so the states must have
            // at least one completion; null and empty lists are filtered out here.
            var militaryQuests = GetQuests(QuestCategoryId.Military).Where(q => q.Completions != null && q.Completions.Count > 0).ToList();

            // Story raid states come first in the result, and only when story raids are enabled.
            var storyRaidQuests = AppModel.Settings.Features.StoryRaidsEnabled ? GetOpenedStoryQuests() : null;

            var raidQuest = GetQuests(QuestCategoryId.Raid).FirstOrDefault();

            // The lowest-weight military quest whose first completion trains troops.
            var unitMainQuest =
                militaryQuests
                .Where(q => q.Completions[0].ByTroops != null)
                .OrderBy(q => this[q.QuestId].Weight)
                .FirstOrDefault();

            // Besides the main troops quest, up to two more troops quests are added when a main
            // quest exists, or one when it does not. Each must have a weight above 2 and a troop
            // type different from the main quest's type.
            var maxCompletedQuestCount = unitMainQuest != null ? 2 : 1;
            var completedQuests = militaryQuests.Where(
                q =>
                    {
                        return q.Completions[0].ByTroops != null
                            && this[q.QuestId].Weight > 2
                            && (unitMainQuest == null || q.Completions[0].ByTroops.TroopsTypeId != unitMainQuest.Completions[0].ByTroops.TroopsTypeId);
                    }).Take(maxCompletedQuestCount);
            var result = new List<QuestState>();

            if (storyRaidQuests != null)
            {
                result.AddRange(storyRaidQuests);
            }

            Add(result, raidQuest);
            Add(result, unitMainQuest);

            result.AddRange(completedQuests);

            // Then the first quest for each stats type, in this fixed order. Types with no quest
            // add nothing.
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.SuccessfulAttack));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.SuccessfulIntelligence));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.ReinforcementsSent));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.ArtilleryTroopsTraining));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.ArmouredTroopsTraining));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.AerospaceTroopsTraining));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.InfantryTroopsTraining));
            Add(result, GetMilitaryQuestByStats(militaryQuests, StatsTypeId.DefensiveBuildings));
            return result;
        }

        /// <summary>
        /// For each listed stats type, in a fixed order, the lowest-weight achievement is added.
        /// The two daily types are added only when the user has daily data. Achievements of any
        /// other type, and those with no stats type, are then appended.
        /// </summary>
        public List<QuestState> GetSortedAchievementQuests()
        {
            var achievementsQuests = GetQuests(QuestCategoryId.Achievement).ToList();
            var result = new List<QuestState>();

            Add(result, GetMinLevelAchievement(achievementsQuests, StatsTypeId.RatingTop10));
            Add(result, this.DailyQuestData != null ? GetMinLevelAchievement(achievementsQuests, StatsTypeId.DailyQuestCompleted) : null);
            Add(result, this.DailyQuestData != null ? GetMinLevelAchievement(achievementsQuests, StatsTypeId.AllianceDailyQuestCompleted) : null);

            Add(result, GetMinLevelAchievement(achievementsQuests, StatsTypeId.CaravansSent));
            Add(result, GetMinLevelAchievement(achievementsQuests, StatsTypeId.ResourcesMining));
            Add(result, GetMinLevelAchievement(achievementsQuests, StatsTypeId.MoneyMining));
            Add(result, GetMinLevelAchievement(achievementsQuests, StatsTypeId.TitaniteMining));
            Add(result, GetMinLevelAchievement(achievementsQuests, StatsTypeId.UraniumMining));

            // A quest is skipped if the result already holds an achievement of the same stats
            // type. Quests without a stats type never match anything here, so they are always
            // appended.
            result.AddRange(achievementsQuests.Where(q => !result.Exists((rq) =>
            {
                var resultAchievementType = GetAchievementType(rq);
                var questAchievementType = GetAchievementType(q);
                if (resultAchievementType == null || questAchievementType == null) return false;
                return resultAchievementType == questAchievementType;
            })));

            return result;
        }

        private static void Add(List<QuestState> list, QuestState state)
        {
            if (state != null)
            {
                list.Add(state);
            }
        }

        /// <summary>
        /// Picks the state whose quest has the lowest Weight. On a tie the earlier state is kept,
        /// because only a strictly lower weight replaces it.
        /// </summary>
        private QuestState GetMinLevelAchievement(IEnumerable<QuestState> states, StatsTypeId typeId)
        {
            var questTypes = states.Where(q => CheckAchievementType(q, typeId));

            QuestState resultQuest = null;

            foreach (var state in questTypes)
            {
                if (resultQuest == null)
                {
                    resultQuest = state;
                }
                else
                {
                    var resultQuestToLevel = this[resultQuest.QuestId];
                    var stateQuestToLevel = this[state.QuestId];
                    if (stateQuestToLevel.Weight < resultQuestToLevel.Weight)
                    {
                        resultQuest = state;
                    }
                }
            }

            return resultQuest;
        }

        /// <summary>
        /// Uses the first completion that has stats. Returns null when there are no completions or
        /// none of them have stats.
        /// </summary>
        public StatsTypeId? GetAchievementType(QuestState state)
        {
            if (state.Completions == null || state.Completions.Count <= 0) return null;
            var achievement = state.Completions.Find(c => c.ByStats != null);
            if (achievement == null) return null;

            return achievement.ByStats.StatsTypeId;
        }

        private bool CheckAchievementType(QuestState state, StatsTypeId typeId)
        {
            var achievementType = GetAchievementType(state);
            // A null type never matches, so states without stats are never returned for any type.
            return achievementType == typeId && achievementType != null;
        }

        public IEnumerable<QuestState> GetDailyQuests()
        {
            // A completed state passes this filter in any category. Non-completed states pass only
            // when they belong to a known, platform-visible daily quest.
            return OpenedStates.Where(state =>
                                                    {
                                                        if (state.StateId == QuestStateId.Completed)
                                                        {
                                                            return true;
                                                        }

                                                        Quest quest;
                                                        return Quests.TryGetValue(state.QuestId, out quest)
                                                               && quest.CategoryId == QuestCategoryId.Daily
                                                               && (IsQuestCompatibleWithPlatform(quest));
                                                    }).OrderBy(state =>
                                                    {
                                                        if (state.StateId == QuestStateId.InProgress)
                                                        {
                                                            return 0;
                                                        }

                                                        // Sort order: in-progress states first, then
                                                        // completed ones, then states whose StateId is
                                                        // numerically 0, then all others. OrderBy is stable,
                                                        // so the dictionary order is kept within each group.
                                                        return state.StateId == QuestStateId.Completed
                                                                   ? 1
                                                                   : ((int)state.StateId) == 0 ? 2 : 3;
                                                    });
        }

        public bool DailyQuestsInProgres()
        {
            // The scan stops with false at the first opened state whose quest is not in Quests.
            // Otherwise it returns true as soon as any daily state has a start time.
            foreach (var state in OpenedStates)
            {
                Quest quest;
                if (!Quests.TryGetValue(state.QuestId, out quest))
                {
                    return false;
                }

                if (quest.CategoryId != QuestCategoryId.Daily)
                {
                    continue;
                }

                if (state.TimeStarted != null)
                {
                    return true;
                }
            }

            return false;
        }

        public bool CheckCompletedDailyQuestsAmount()
        {
            // Counts completed daily states and compares the count with the static limit. Reaching
            // the limit exactly already returns true.
            var completedDailyCount = OpenedStates.Where(item =>
                {
                    Quest quest;
                    return item.StateId == QuestStateId.Completed && Quests.TryGetValue(item.QuestId, out quest)
                           && quest.CategoryId == QuestCategoryId.Daily;
                }).Count();

            return completedDailyCount >= StaticData.MaxCompletedDailyQuests;
        }

        /// <param name="category">the category to filter by</param>
        public IEnumerable<QuestState> GetQuests(QuestCategoryId category)
        {
            // Deferred LINQ: the filter and ordering run each time the result is enumerated,
            // against the current opened states. Completed states and states with a deadline are
            // left out.
            var sortedQuests = OpenedStates
                .Where(
                    state =>
                        {
                            Quest quest;
                            return Quests.TryGetValue(state.QuestId, out quest) && quest.CategoryId == category
                                   && state.StateId != QuestStateId.Completed
                                   && state.TimeDeadline == null // for time limited quests another popup should be used
                                   && IsQuestCompatibleWithPlatform(quest);
                        })
                .OrderBy(qs => this[qs.QuestId].Weight);

            return sortedQuests;
        }

        public IEnumerable<QuestState> GetVariaQuests()
        {
            return OpenedStates.Where(
                state =>
                    {
                        Quest quest;
                        if (!Quests.TryGetValue(state.QuestId, out quest))
                            return false;

                        // States that QuestsHelper reports as skipped are excluded before any
                        // other check.
                        if (QuestsHelper.IsQuestStateSkipped(state))
                        {
                            return false;
                        }

                        return state.StateId != QuestStateId.Completed
                               && IsVariaCategory(state)
                               && IsQuestCompatibleWithPlatform(quest);
                    });
        }

        public static bool IsVariaCategory(QuestState state)
        {
            return VariaQuestsPrototypes != null && VariaQuestsPrototypes.Contains(state.PrototypeId);
        }

        /// <summary>
        /// Counts completed fluent quests that static data marks as tutorial, leaving out ids 161,
        /// 160 and 101.
        /// </summary>
        public int GetCompletedTutorialQuestsAmount()
        {
            return this.CompletedFluentQuests
                .Count(questId =>
                    StaticData.Current.CheckIfQuestIsTutorial(questId)
                    && questId != 161
                    && questId != 160
                    && questId != 101);
        }

        #endregion
    }
}
