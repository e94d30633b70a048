/*
 * Builds the view model for one row of the quest list from a quest state reference plus its
 * grouping data, and exposes the result as observable properties for the view. Set stores the
 * parameters and forces a resubscribe. Refresh then reads the quest and its state through a
 * UserReadContext and fills the title, picture, group header, deadline text, rewards and layout
 * type. QuestItemHelper supplies the group, icon and size decisions. The row can also open the
 * quest info or raid form, or hand its quest to a shared close-quest context to claim the reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using JetBrains.Annotations;
using Assets.ViewModel.Base.Forms.SideMissions;
using QuestInfoContext = Assets.ViewModel.Base.Forms.Questinfo.QuestInfoContext;

namespace Assets.ViewModel.Base.Forms.Quests
{
    /// <summary>
    /// One quest row whose whole state lives in _data; the public properties are recomputed from it
    /// on each refresh and are never the source of truth.
    /// </summary>
    public class QuestItemContext : RefreshableContext, ISettableContext<QuestItemContext.Params>
    {
        #region Nested Types

        /// <summary>
        /// Input for one row: the quest state reference, its group and place in the group, whether
        /// it is recommended, and the shared context that collects quests being claimed.
        /// </summary>
        public struct Params
        {
            public UserRef<QuestState> State;
            public bool IsFirstInGroup;
            public bool IsRecommended;
            public CloseQuestContext CloseQuestContext;
            public QuestItemHelper.QuestGroup Group;
        }

        #endregion

        #region Properties & Indexers

        public QuestItemHelper.QuestGroup CurrentGroup { get { return _data.Group; } }

        /// <summary>
        /// Writes straight to the bound property without marking the context dirty, so the view
        /// sees the change at once with no refresh.
        /// </summary>
        public bool LastInGroup
        {
            get { return IsLastIngroup.Value; }
            set { IsLastIngroup.Set(value); }
        }

        /// <summary>
        /// Reads and writes the stored flag rather than the IsFirstInGroup property; a change only
        /// reaches the view through the dirty refresh, and setting the same value does nothing.
        /// </summary>
        public bool FirstInGroup
        {
            get { return _data.IsFirstInGroup; }
            set
            {
                if (_data.IsFirstInGroup != value)
                {
                    _data.IsFirstInGroup = value;
                    MarkAsDirty();
                }
            }
        }

        #endregion

        #region Fields & Constants

        private Params _data;
        /// <summary>
        /// Cached by Refresh so OnOpenQuestInfo can choose its target form without reading the user
        /// again.
        /// </summary>
        private QuestCategoryId _categoryId;

        public readonly IntProperty QuestInfoUiTypeId = new IntProperty();
        public readonly IntProperty QuestUiTypeId = new IntProperty();
        public readonly IntProperty QuestStructureUiTypeId = new IntProperty();
        public readonly IntProperty QuestTypeId = new IntProperty();
        public readonly IntProperty QuestPrototypeId = new IntProperty();
        public readonly IntProperty GroupTypeId = new IntProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty GroupTypeTitle = new StringProperty();
        public readonly StringProperty DeadlineTimeText = new StringProperty();
        public readonly StringProperty DeadlineTimeValue = new StringProperty();
        public readonly StringProperty ClaimRewardText = new StringProperty();
        public readonly BoolProperty ProgressVisibility = new BoolProperty();
        public readonly BoolProperty IsFirstInGroup = new BoolProperty();
        public readonly BoolProperty IsLastIngroup = new BoolProperty();
        public readonly BoolProperty IsTemporary = new BoolProperty();
        public readonly BoolProperty IsCompleted = new BoolProperty();
        public readonly BoolProperty ShowProgress = new BoolProperty();
        public readonly BoolProperty IsFinalTutorialQuest = new BoolProperty();
        public readonly BoolProperty IsAchievement = new BoolProperty();
        public readonly BoolProperty IsFailedTemporary = new BoolProperty();
        public readonly QuestProgressContext QuestProgress = new QuestProgressContext();
        public readonly IntProperty PictureId = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();
        public readonly IntProperty GroupId = new IntProperty();
        public readonly Collection<TrophyItemMiniContext> QuestReward = new Collection<TrophyItemMiniContext>();
        public readonly BoolProperty ShowRewards = new BoolProperty();

        #endregion

        #region Constructors & Destructors

        public QuestItemContext()
        {
        }

        #endregion

        #region ISettableContext<Params> Members

        /// <summary>
        /// The subscriptions in Subscribe read _data.State, so a new state must be followed by a
        /// resubscribe; otherwise the row would keep listening to the old quest.
        /// </summary>
        public void Set(Params data)
        {
            _data = data;
            QuestProgress.Set(_data.State);
            MarkAsDirtyAndResubscribe();
        }

        #endregion

        /// <summary>
        /// Last-in-group is applied immediately, while first-in-group reaches its property only on
        /// the refresh triggered by MarkAsDirty.
        /// </summary>
        public void UpdatePositionInGroup(bool first, bool last)
        {
            _data.IsFirstInGroup = first;
            IsLastIngroup.Set(last);
            MarkAsDirty();
        }

        /// <summary>
        /// While the context is enabled, any change in progress visibility recomputes both layout
        /// types, because row size depends on whether progress is shown.
        /// </summary>
        protected override void OnEnabled()
        {
            QuestProgress.OnProgressVisibilityRefreshed += UpdateUiType;
        }

        protected override void OnDisabled()
        {
            QuestProgress.OnProgressVisibilityRefreshed -= UpdateUiType;
        }

        /// <summary>
        /// Listens for state changes of this row's quest only, and also for normalization, which
        /// leads to RefreshOnNormalized updating just the deadline text.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();
            Subscriber.Enable(user.Quests.QuestStateChanged, _data.State.Get(user));
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            UpdateQuest(user);
        }

        /// <summary>
        /// Order matters: _categoryId and the quest info flags are set first, IsFailedTemporary
        /// must be current before ShowRewards reads it, and ShowRewards must be set before
        /// UpdateUiType picks a size with or without rewards.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            QuestState questState = _data.State.Get(user);
            Quest quest = user.Quests[questState.QuestId];
            _categoryId = quest.CategoryId;

            SetQuestInfo(user, questState, quest);
            IsFirstInGroup.Set(_data.IsFirstInGroup);

            // Only the first row of a group shows a header, so the group title and id are written
            // only then; other rows keep whatever values these properties held before.
            if (_data.IsFirstInGroup)
            {
                GroupTypeTitle.Set(QuestItemHelper.GetQuestGroupTitle(_data.Group));
                GroupTypeId.Set((int) _data.Group);
            }

            IsFinalTutorialQuest.Set(questState.PrototypeId == FluentQuestId.FinishAllTutorial ||
                                     quest.CategoryId == QuestCategoryId.RaidStory);
            QuestProgress.Set(_data.State);

            SceneObject requiredSceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, questState);
            // Level stays 0 when the completion is not building-based, for example a research
            // quest with a required object.
            if (requiredSceneObject != null)
            {
                QuestProgress.SetRequiredObject(new UserRef<SceneObject>(user, requiredSceneObject));
                QuestCompletion completion = BuildingQuestContext.GetCompletion(user, questState);
                Level.Set(completion == null || completion.ByBuilding == null
                    ? 0
                    : BuildingFormatHelper.GetBuildingPreviewLevel(requiredSceneObject.Type, completion.ByBuilding.Level));
            }

            Title.Set(QuestsHelper.GetQuestTitle(quest, questState,
                requiredSceneObject != null ? requiredSceneObject.Type : null, false));
            ClaimRewardText.SetLocalizedValue(QuestItemHelper.GetClaimRewardButtonText(user, questState));

            UpdateQuest(user);
            SetPicture(user, questState, quest, requiredSceneObject != null ? requiredSceneObject.Type : null);

            // State bonuses take priority over quest bonuses; when both are null an empty set is
            // used, so SetReward always gets a non-null value.
            var bonuses = new QuestBonuses();
            if (questState.Bonuses != null)
                bonuses = questState.Bonuses;
            else if (quest.Bonuses != null)
                bonuses = quest.Bonuses;

            SetReward(user, bonuses);
            // Example: a completed quest with two reward items and quest-level bonuses that has
            // not failed on a deadline shows rewards; the same quest still in progress and not
            // recommended does not.
            ShowRewards.Set(
                (questState.StateId == QuestStateId.Completed || _data.IsRecommended) &&
                QuestReward != null && QuestReward.Count > 0 &&
                (questState.Bonuses != null || quest.Bonuses != null) && !IsFailedTemporary);

            UpdateUiType(user);
        }

        /// <summary>
        /// Takes the UserReadContext as a parameter so it can be called from Refresh and as the
        /// progress-visibility handler attached in OnEnabled.
        /// </summary>
        private void UpdateUiType(UserReadContext user)
        {
            QuestState questState = _data.State.Get(user);
            QuestUiTypeId.Set(
                (int)
                    QuestItemHelper.GetQuestUiTypeId(user, questState, ShowRewards.Value,
                        QuestProgress.ProgressVisibility));
            QuestInfoUiTypeId.Set(
                (int)
                    QuestItemHelper.GetQuestInfoUiTypeId(user, questState,
                        QuestProgress.ProgressVisibility));
        }

        /// <summary>
        /// Achievements use a stats-based picture with a group id of 4; other quests use the
        /// required scene object's type and group. If neither applies, ObjectType and GroupId keep
        /// their earlier values.
        /// </summary>
        private void SetPicture(UserReadContext user, [CanBeNull] QuestState state, [CanBeNull] Quest quest,
            [CanBeNull] SceneObjectType requiredSot)
        {
            if (state == null || quest == null)
                return;

            List<QuestCompletion> completions = state.Completions;
            bool isAchievement = QuestItemHelper.CheckIfIsAchievement(completions);
            IsAchievement.Set(isAchievement);

            IconIndex.Set((int) QuestItemHelper.GetQuestCategoryIconType(user, quest, state));

            if (isAchievement)
            {
                // A stats completion supplies the stats type; otherwise the prototype id itself is
                // cast to StatsTypeId.
                bool achievementWithStat = completions != null && completions[0].ByStats != null;
                PictureId.Set((int) (!achievementWithStat
                    ? (StatsTypeId) state.PrototypeId
                    : completions[0].ByStats.StatsTypeId));

                GroupId.Set(4);
            }
            else if (requiredSot != null)
            {
                ObjectType.Set(requiredSot);
                GroupId.Set(RelatedObjItemContext.GetGroupId(requiredSot));
            }
        }

        private void SetQuestInfo(UserReadContext user, [CanBeNull] QuestState questState, [CanBeNull] Quest quest)
        {
            if (quest == null || questState == null)
                return;

            QuestPrototypeId.Set(quest.PrototypeId);
            QuestTypeId.Set((int) quest.CategoryId);

            ProgressVisibility.Set(false);
            bool isFailed = user.Quests.IsFailed(questState);

            // A deadline quest counts as temporary until it is completed, and a failed one stays
            // temporary.
            IsTemporary.Set(questState.TimeDeadline.HasValue &&
                            (questState.StateId != QuestStateId.Completed || isFailed));
            IsCompleted.Set(questState.StateId == QuestStateId.Completed);
            IsFailedTemporary.Set(isFailed && questState.TimeDeadline.HasValue);
        }

        private void UpdateQuest(UserReadContext user)
        {
            if (_data.State.IsNull)
                return;

            QuestState questState = _data.State.Get(user);
            SetDeadlineTime(user, questState);
        }

        /// <summary>
        /// A failed quest shows an empty deadline value; otherwise the remaining time is formatted
        /// in full form.
        /// </summary>
        private void SetDeadlineTime(UserReadContext user, QuestState questState)
        {
            bool isFailed = user.Quests.IsFailed(questState);
            string deadline = isFailed
                ? string.Empty
                : QuestsHelper.GetQuerstDurationTimeString(user, questState, DateFormatModes.Full);
            DeadlineTimeValue.Set(deadline);

            // True when the formatted deadline is empty, and this choice selects the deadline
            // title.
            bool hasDeadline = string.IsNullOrEmpty(deadline);
            DeadlineTimeText.Set(QuestsHelper.GetQuestDeadlineTitle(hasDeadline));

            if (!isFailed || hasDeadline)
                return;

            IsTemporary.Set(false);
            Subscriber.DisableOnNormalized();
        }

        private void SetReward(UserReadContext user, QuestBonuses bonuses)
        {
            List<Parameters> items = TrophiesHelper.GetTrophyItemContexts(user, bonuses,
                default(TrophiesHelper.MakerParams))
                .ToList();

            CollectionUtils.Set(QuestReward, user, items);
        }

        /// <summary>
        /// Failed deadline quests do nothing on tap; raid story quests open the side mission form
        /// and all others open the quest info form for the same state reference.
        /// </summary>
        public void OnOpenQuestInfo()
        {
            if (IsFailedTemporary)
                return;

            // Open raid.

            if (_categoryId == QuestCategoryId.RaidStory)
            {
                int? storyId;
                int? stepId;

                // The user read context is disposed before the form opens, so only the two ids are
                // copied out of it.
                using (UserReadContext user = AppModel.ReadUser())
                {
                    QuestState state = _data.State.Get(user);
                    // Only the first completion that carries a raid location is used; without one,
                    // nothing opens.
                    var raidCompletion =
                        state.Completions.FirstOrDefault(cmp => cmp.RaidLocation != null);
                    if (raidCompletion == null)
                        return;

                    storyId = raidCompletion.RaidLocation.StoryId;
                    stepId = raidCompletion.RaidLocation.StepId;
                }

                if (storyId != null && stepId != null)
                    AppViewModel.Forms.Open(FormType.SideMissionForm,
                        new SideMissionContext.State {StoryId = storyId.Value, StepId = stepId.Value});
            }
            else
            {
                AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(_data.State));
            }
        }

        /// <summary>
        /// The row does not claim the reward itself; it adds its quest to the shared close-quest
        /// context.
        /// </summary>
        private void ClaimReward()
        {
            _data.CloseQuestContext.AddQuest(_data.State, null);
        }

        public void OnClaimReward()
        {
            ClaimReward();
        }
    }
}
