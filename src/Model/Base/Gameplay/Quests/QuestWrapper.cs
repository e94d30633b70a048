/*
 * Keeps the user's opened quest states in step with the client and sends quest commands to the
 * server. The constructor first drops states that cannot apply without Facebook. CacheStates then
 * rebuilds derived lists, daily counts and tracked single states from the opened states, and
 * Refresh reads those fields. Refresh requests daily quest refreshes, expires deadline quests and
 * tries to complete account-linking quests. AddReward and RemoveReward apply and reverse a quest's
 * bonuses, with a RewardUndoState carrying what must be undone. TryCompleteQuestCompletions lets a
 * caller's predicate pick one in-progress completion to report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Artifacts;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.GameServer;
using UnityEngine;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class QuestWrapper : QuestWrapperReadOnly
    {
        /// <summary>
        /// Number of completed daily states that CacheStates counts for the user's current VIP and
        /// alliance status. RefreshDailyQuests stops requesting refreshes once this reaches
        /// MaximumClosedQuests.
        /// </summary>
        private int _closedQuestsCount;

        public QuestWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
        {
            // Filtering runs before anything is cached, so removed states never reach the
            // CacheStates collections.
            Filter();
        }

        /// <summary>
        /// Every cached field is reset before the loop. Without the reset, states that are no
        /// longer opened would linger in the lists, or remain as tracked states.
        /// </summary>
        public void CacheStates()
        {
            ClientStates.Clear();
            StatesWithDeadline.Clear();

            // The global event cache is cleared here because it is refilled one state at a time at
            // the end of the loop.
            User.GlobalEvents.ClearCache();

            BraredexIdState = null;
            FacebookIdState = null;
            EnterWebVersionState = null;
            BindAccountState = null;

            RaidStoryState = null;

            DailyQuestAllianceCount = 0;
            DailyQuestVipCount = 0;
            DailyQuestCount = 0;

            foreach (QuestState state in OpenedStates)
            {
                Quest quest = this[state.QuestId];

                // The categories are checked in order: alliance, then VIP, then plain daily. A
                // state is counted only in the first one it matches.
                if (IsDailyAllianceState(state)) DailyQuestAllianceCount++; else
                if (IsDailyVipState(state)) DailyQuestVipCount++; else
                if (IsDailyState(state)) DailyQuestCount++;

                if (state.Completions != null)
                {
                    // A state goes into ClientStates if at least one of its completions carries
                    // ByClient data.
                    if (state.Completions.FirstOrDefault(c => c.ByClient != null) != null)
                        ClientStates.Add(state);
                }

                if (state.TimeDeadline != null) StatesWithDeadline.Add(state);

                if (state.PrototypeId == FluentQuestId.CreateBraredexId) BraredexIdState = state;
                // если доступна фейсбучная версия игры, проставляем проверки
                if (state.PrototypeId == FluentQuestId.CreateFacebookId && AppModel.Social.Facebook.CanUse) FacebookIdState = state;

                if (state.PrototypeId == FeatureQuestId.EnterWebVersionPrototypeId) EnterWebVersionState = state;
                if (state.PrototypeId == FeatureQuestId.BindAccount) BindAccountState = state;

                // The last opened raid story state whose completions name a raid location with
                // both a step and a story wins. Later matches overwrite earlier ones.
                if (quest.CategoryId == QuestCategoryId.RaidStory && state.Completions != null)
                {
                    if (state.Completions.Exists(c => c.RaidLocation != null && c.RaidLocation.StepId != null && c.RaidLocation.StoryId != null))
                        RaidStoryState = state;
                }

                User.GlobalEvents.Cache(quest, state);
            }

            // Sorting happens once, after all opened states have been added to the global event
            // cache.
            User.GlobalEvents.SortTournamentQuests();

            // VIP dailies count only with active VIP data, and alliance dailies count only inside
            // an alliance. For example, a non-VIP user outside an alliance has 2 completed plain
            // dailies and 1 completed alliance daily. That user gets a count of 2.
            if (User.Vip.HasData && User.Vip.ActiveState != null)
            {
                if (User.Alliance.UserInAlliance)
                {
                    _closedQuestsCount = OpenedStates.Count(s => IsDailyState(s) && s.StateId == QuestStateId.Completed);
                }
                else
                {
                    _closedQuestsCount = OpenedStates.Count(s => IsDailyState(s) && !IsDailyAllianceState(s) && s.StateId == QuestStateId.Completed);
                }
            }
            else
            {
                if (User.Alliance.UserInAlliance)
                {
                    _closedQuestsCount = OpenedStates.Count(s => IsDailyState(s) && !IsDailyVipState(s) && s.StateId == QuestStateId.Completed);
                }
                else
                {
                    _closedQuestsCount = OpenedStates.Count(s => IsDailyState(s) && !IsDailyVipState(s) && !IsDailyAllianceState(s) && s.StateId == QuestStateId.Completed);
                }
            }

        }

        /// <summary>
        /// Drops every opened state that FilterQuest marks and records its id in RemovedStates.
        /// RemovedStates is cleared on each call, so it holds only the latest removals.
        /// </summary>
        public void Filter()
        {
            if (QuestData.OpenedStateById == null)
                return;

            RemovedStates.Clear();

            // The keys are copied into a list so that entries can be removed from OpenedStateById
            // while looping.
            List<int> questIds = QuestData.OpenedStateById.Keys.ToList();

            foreach (int questId in questIds)
            {
                QuestState questState = QuestData.OpenedStateById[questId];

                if (!FilterQuest(questState))
                    continue;

                QuestData.OpenedStateById.Remove(questState.QuestId);
                RemovedStates.Add(questId);
            }
        }

        /// <summary>
        /// Returns true to mark the state for removal. That happens only when Facebook cannot be
        /// used and the prototype is one of the four listed.
        /// </summary>
        private bool FilterQuest(QuestState state)
        {
            // удаляем квест о том, что юзер играет на фейсбучном домене, если нас сейчас не запустили со страницы фейсбука
            if (!AppModel.Social.Facebook.CanUse)
            {
                if (state.PrototypeId == FluentQuestId.CreateFacebookId ||
                    state.PrototypeId == FeatureQuestId.ViralityAchievement ||
                    state.PrototypeId == FeatureQuestId.BindAccount ||
                    state.PrototypeId == FeatureQuestId.FbInviteFriendPrototypeId)
                {
                    return true;
                }
            }
            return false;
        }

        public void AddCompletedWizard(WizardKindId wizard)
        {
            // Wizard data is created on first use, and a wizard already in the list is not added
            // twice.
            var wizardData = QuestData.WizardData ?? (QuestData.WizardData = new UserQuestDataWizard());
            if (!wizardData.CompletedWizards.Contains(wizard))
                wizardData.CompletedWizards.Add(wizard);
        }

        public void RemoveCompletedWizard(WizardKindId wizard)
        {
            // Removal also creates empty wizard data when none exists yet.
            var wizardData = QuestData.WizardData ?? (QuestData.WizardData = new UserQuestDataWizard());
            wizardData.CompletedWizards.Remove((int)wizard);
        }

        /// <summary>
        /// Adds or overwrites quests by id. A null list changes nothing.
        /// </summary>
        public void Update(IList<Quest> quests)
        {
            if (quests == null)
                return;

            foreach (Quest item in quests)
                Quests[item.Id] = item;
        }

        /// <summary>
        /// Each step can send a server command. Each step also relies on fields set by the last
        /// CacheStates call.
        /// </summary>
        public void Refresh()
        {
            RefreshDailyQuests();
            RefreshQuestsWithDeadline();
            TryCompleteBraredexIdQuest();
            TryCompleteFacebookIdQuest();
            TryCompleteBindAccountQuest();
        }

        private void RefreshDailyQuests()
        {
            if (QuestData.FluentData == null || QuestData.FluentData.CompletedQuestIds == null)
                return;

            List<int> ids = QuestData.FluentData.CompletedQuestIds;

            if (!ids.Contains(319))
                return;

            // With no daily data yet, a refresh is requested at once, skipping the delay and count
            // limits below.
            if (QuestData.DailyData == null)
            {
                RefreshDaily();
                return;
            }

            DateTime currTime = AppModel.ServerTime.UtcNow;

            // For example, say the last refresh was at 10:00 today and the delay is 4 hours. At
            // 13:00, questTime is 14:00, which is not past, so the method returns; from 14:00 on
            // it proceeds. On a later day isToday is false, so both the delay check and the
            // per-day count check are skipped.
            bool isToday = currTime.Date == QuestData.DailyData.LastRefreshTime.Date;
            double hoursDelay = StaticData.Current.DailyQuestData.RefreshDelayHours;
            DateTime questTime = QuestData.DailyData.LastRefreshTime.AddHours(hoursDelay);

            // если сегодня обновляли и время рефреша близко, то просто выходим
            if (isToday && questTime >= currTime)
                return;

            int refreshesNumber = StaticData.Current.DailyQuestData.RefreshesNumberPerDay;

            // если сегодня обновляли и число обновлений исчерпано, то выходим
            if (isToday && QuestData.DailyData.RefreshesNumber >= refreshesNumber)
                return;

            //если возможный максимум закрытых квестов, выходим
            if (_closedQuestsCount >= StaticData.Current.DailyQuestData.MaximumClosedQuests)
                return;

            // отправляем сервер на обновление
            if (isToday && QuestData.DailyData.RefreshesNumber + 1 < refreshesNumber)
                AppModel.LocalNotifications.ScheduleDailyQuestsRefresh(currTime + TimeSpan.FromHours(hoursDelay));

            // The notification above is scheduled only if a refresh remains after this one. With 3
            // allowed per day and 1 used, 1 + 1 < 3 schedules it one delay from now. With 2 used
            // it does not.
            RefreshDaily();
        }

        /// <summary>
        /// Sends the server refresh and enqueues DailyQuestsChanged only when the command succeeds.
        /// </summary>
        private void RefreshDaily()
        {
            new RefreshDailyQuestsCmd()
                .IfOk(cmd =>
                {
                    DailyQuestsChanged.Enqueue();
                })
                .Execute();
        }

        /// <summary>
        /// Compares deadlines against the user's normalization time. At most one expired,
        /// uncompleted state is sent per call, because the loop breaks after the first one.
        /// </summary>
        private void RefreshQuestsWithDeadline()
        {
            // если нет квестов с дедлайном, выходим
            if (StatesWithDeadline.Count == 0)
                return;

            foreach (QuestState state in StatesWithDeadline)
            {
                if (state.TimeDeadline != null && state.TimeDeadline < User.Normalization.Time && state.StateId != QuestStateId.Completed)
                {
                    new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditContext.Current, state), QuestCompletionByClientCode.None, 0L).Execute();
                    break;
                }
            }
        }

        /// <summary>
        /// Needs an approved social user and a tracked state that is not yet completed.
        /// BraredexIdState comes from CacheStates.
        /// </summary>
        private void TryCompleteBraredexIdQuest()
        {
            if (AppModel.Settings.SocialUser == null || AppModel.Settings.SocialUser.Data == null || AppModel.Settings.SocialUser.Data.IsApproved == false)
                return;

            if (BraredexIdState == null || BraredexIdState.StateId == QuestStateId.Completed)
                return;

            new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditContext.Current, BraredexIdState), QuestCompletionByClientCode.CreateGlobalId, 0L).Execute();
        }

        /// <summary>
        /// FacebookIdState stays null when Facebook was unusable at caching time, so this step then
        /// does nothing.
        /// </summary>
        private void TryCompleteFacebookIdQuest()
        {
            if (AppModel.Settings.SocialUser == null || AppModel.Settings.SocialUser.Data == null)
                return;

            if (string.IsNullOrEmpty(AppModel.Settings.SocialUser.Data.FacebookId))
                return;

            if (FacebookIdState == null || FacebookIdState.StateId == QuestStateId.Completed)
                return;

            new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditContext.Current, FacebookIdState), QuestCompletionByClientCode.CreateFacebookId, 0L).Execute();
        }

        /// <summary>
        /// A Facebook id alone is enough. Without one, the social user needs a nonzero global id
        /// and approval.
        /// </summary>
        private void TryCompleteBindAccountQuest()
        {
            if (AppModel.Settings.SocialUser == null || AppModel.Settings.SocialUser.Data == null)
                return;

            if (string.IsNullOrEmpty(AppModel.Settings.SocialUser.Data.FacebookId))
            {
                if (AppModel.Settings.SocialUser.Data.BraredexGlobalId == 0 || AppModel.Settings.SocialUser.Data.IsApproved == false)
                    return;
            }

            if (BindAccountState == null || BindAccountState.StateId == QuestStateId.Completed)
                return;

            new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditContext.Current, BindAccountState), QuestCompletionByClientCode.BindAccountExternalId, 0L).Execute();

        }

        /// <summary>
        /// Both methods only change the dictionary and signal StatesChanged. The cached lists keep
        /// their old contents until CacheStates runs again.
        /// </summary>
        public void AddState(QuestState state)
        {
            QuestData.OpenedStateById.Add(state.QuestId, state);
            StatesChanged.Enqueue();
        }

        public void RemoveState(QuestState state)
        {
            QuestData.OpenedStateById.Remove(state.QuestId);
            StatesChanged.Enqueue();
        }

        /// <summary>
        /// Applies the bonuses that GetBonuses resolves for this quest, state and selected bonus
        /// ids. The returned undo state records the level-up result and each black market item
        /// instance that was added, so RemoveReward can reverse them.
        /// </summary>
        public RewardUndoState AddReward(Quest quest, QuestState state, List<int> selectableBonusesIds)
        {
            var rewardState = new RewardUndoState();
            QuestBonuses bonuses = GetBonuses(quest, state, selectableBonusesIds);

            if (bonuses != null)
            {
                if (bonuses.Resources != null)
                    User.Resources.Add(bonuses.Resources);
                if (bonuses.Troops != null)
                {
                    // Troops go into the bunker unit when the bonus asks for it or the auto-move
                    // effect is active. The bunker unit is created if none exists.
                    bool canMerge = bonuses.MoveTroopsBonusToBunker || User.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserAutoMoveTroopsBunker);
                    if (!canMerge)
                        User.Troops.AddTroops(bonuses.Troops);
                    else
                    {
                        Unit bunkerUnit = User.Units.FindOrCreateInBunkerUnit();
                        bunkerUnit.MergeTroopsPayload(bonuses.Troops);
                    }
                }
                // The level-up state is kept for RemoveReward, which passes it back when taking
                // the experience away.
                if (bonuses.Experience > 0)
                    rewardState.LevelUpRewardState = User.Experience.AddPoints(bonuses.Experience, !IsDailyState(state));
                if (bonuses.SkillPoints > 0)
                    User.Skills.Points += bonuses.SkillPoints;
                if (bonuses.DrawingParts != null && bonuses.DrawingParts.Count > 0)
                {
                    foreach (DrawingPart part in bonuses.DrawingParts)
                        User.Drawings.AddDrawingPart(part);
                }
                if (bonuses.BlackMarketItems != null && bonuses.BlackMarketItems.Count > 0)
                {
                    // Each entry's key goes to AddItem and its value is the number of copies. For
                    // example, an entry with value 2 adds two items, and both instances are
                    // recorded.
                    foreach (KeyValuePair<int, int> item in bonuses.BlackMarketItems)
                        for (int i = 0; i < item.Value; i++)
                        {
                            UserBlackMarketItem addedItem = User.BlackMarket.AddItem(item.Key, true);
                            rewardState.AddedItems.Add(addedItem);
                        }

                }
            }
            return rewardState;
        }

        /// <summary>
        /// Recomputes the bonuses through GetBonuses, so it must get the same quest, state and
        /// bonus ids as AddReward, plus the rewardState that AddReward returned.
        /// </summary>
        public void RemoveReward(RewardUndoState rewardState, Quest quest, QuestState state, List<int> selectableBonusesIds)
        {
            QuestBonuses bonuses = GetBonuses(quest, state, selectableBonusesIds);

            if (bonuses != null)
            {
                if (bonuses.Resources != null)
                    User.Resources.Substract(bonuses.Resources);
                if (bonuses.Troops != null)
                {
                    // Same condition as AddReward: the bonus flag or the auto-move effect; the
                    // bunker unit is removed once it is empty.
                    if (!bonuses.MoveTroopsBonusToBunker && !User.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserAutoMoveTroopsBunker))
                        User.Troops.RemoveTroops(bonuses.Troops);
                    else
                    {
                        Unit bunkerUnit = User.Units.FindInBunkerUnit();
                        bunkerUnit.TroopsPayload.Troops.RemoveTroops(bonuses.Troops);
                        if (bunkerUnit.TroopsPayload.Troops.IsEmpty)
                            User.Units.Remove(bunkerUnit);
                    }
                }
                if (bonuses.Experience > 0)
                    User.Experience.RemovePoints(rewardState.LevelUpRewardState, bonuses.Experience);
                if (bonuses.SkillPoints > 0)
                    User.Skills.Points -= bonuses.SkillPoints;
                if (bonuses.DrawingParts != null && bonuses.DrawingParts.Count > 0)
                {
                    foreach (DrawingPart part in bonuses.DrawingParts)
                        User.Drawings.RemoveDrawingPart(part);
                }
                if (bonuses.BlackMarketItems != null && bonuses.BlackMarketItems.Count > 0)
                {
                    // Items are removed through the instances recorded in rewardState, not by
                    // recounting BlackMarketItems.
                    foreach (UserBlackMarketItem item in rewardState.AddedItems)
                        User.BlackMarket.RemoveItem(item);

                }
            }
        }

        /// <summary>
        /// Scans in-progress states that have completions and no past deadline (checked against
        /// server UTC time), then their in-progress completions. The first completion the predicate
        /// accepts sends one command, and the method stops. It does nothing when background game
        /// commands are not allowed.
        /// </summary>
        public void TryCompleteQuestCompletions(Func<QuestCompletion, bool> tryComplete)
        {
            if (QuestData == null || QuestData.OpenedStateById == null)
                return;

            if (AppModel.BackgroundGameCmdAllowed == false)
                return;

            foreach (QuestState state in QuestData.OpenedStateById.Values.Where(q => q.Completions != null && q.StateId == QuestStateId.InProgress && (q.TimeDeadline == null || (q.TimeDeadline != null && AppModel.ServerTime.UtcNow < q.TimeDeadline))))
            {
                foreach (QuestCompletion completion in state.Completions.Where(c => c.StateId == QuestCompletionStateId.InProgress))
                {
                    if (tryComplete(completion))
                    {
                        // The completion's client code and parameter are sent when it has ByClient
                        // data. Otherwise None and 0 are sent.
                        TryCompleteQuestCmd command = completion.ByClient != null ? new TryCompleteQuestCmd(completion.ByClient.Code, completion.ByClient.Param) : new TryCompleteQuestCmd(QuestCompletionByClientCode.None, 0L);
                        command.Execute();
                        return;
                    }
                }
            }
        }
    }
}
