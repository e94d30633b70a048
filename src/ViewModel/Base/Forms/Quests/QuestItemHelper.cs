/*
 * Holds the stateless rules that turn a quest and its state into list presentation: which group it
 * belongs to, the localized group title, the category icon, the claim button key, and the row and
 * info panel size. The size rules and QuestItemContext share the same test: a quest shows a
 * deadline when it has one and is either not completed or failed. The icon and group methods check
 * conditions in a fixed order and return the first match, so reordering them changes results.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.ViewModel.Base.Forms.Quests
{
    public static class QuestItemHelper
    {
        #region Nested Types

        /// <summary>
        /// Numeric values are passed to the view as ints by QuestItemContext, so the order of
        /// members is significant.
        /// </summary>
        public enum QuestGroup
        {
            Completed = 0,
            Recommended,
            TimeDeadline,
            Construction,
            Research,
            Military,
            Achievement,
            Tutorial,
            Varia
        }

        public enum QuestCategoryIconType
        {
            Tutorial = 0,
            TimeSensative,
            RaidStory,
            Locations,
            Units,
            War,
            Construction,
            Scientific,
            GlobalEventRobbery,
            GlobalEventMines,
            GlobalEventRaidLocations,
            Varia
        }

        /// <summary>
        /// Each size has a without-reward value followed by a with-reward value, so members
        /// alternate across the three sizes.
        /// </summary>
        public enum QuestUiType
        {
            NornalSizeWithoutReward = 0,
            NornalSizeWithReward,
            MiddleSizeWithoutReward,
            MiddleSizeWithReward,
            LargeSizeWithoutReward,
            LargeSizeWithReward
        }

        public enum QuestInfoUiType
        {
            Normal = 0,
            Middle,
            Large
        }

        public enum QuestStructureUiType
        {
            Normal = 0,
            FirstInGroup,
            LastInGroup,
            TheOnlyInGroup
        }

        #endregion

        /// <summary>
        /// Both deadline and progress give the large size, exactly one gives middle, neither gives
        /// normal; the reward flag then picks the variant. Example: a running quest with a
        /// deadline, hidden progress and a reward gives MiddleSizeWithReward.
        /// </summary>
        public static QuestUiType GetQuestUiTypeId(UserReadContext user, QuestState questState, bool rewardExistance, bool progressVisibility)
        {
            bool deadlineVisibility = questState.TimeDeadline != null &&
                                      (questState.StateId != QuestStateId.Completed || user.Quests.IsFailed(questState));

            if (deadlineVisibility && progressVisibility)
                if (rewardExistance)
                    return QuestUiType.LargeSizeWithReward;
                else
                    return QuestUiType.LargeSizeWithoutReward;

            if (deadlineVisibility || progressVisibility)
                if (rewardExistance)
                    return QuestUiType.MiddleSizeWithReward;
                else
                    return QuestUiType.MiddleSizeWithoutReward;


            if (rewardExistance)
                return QuestUiType.NornalSizeWithReward;
            else
                return QuestUiType.NornalSizeWithoutReward;
        }

        /// <summary>
        /// Same size rule as GetQuestUiTypeId without the reward dimension: deadline plus progress
        /// is Large, either one alone is Middle.
        /// </summary>
        public static QuestInfoUiType GetQuestInfoUiTypeId(UserReadContext user, QuestState questState, bool progressVisibility)
        {
            bool deadlineVisibility = questState.TimeDeadline != null &&
                                      (questState.StateId != QuestStateId.Completed || user.Quests.IsFailed(questState));
            if (deadlineVisibility)
                if (progressVisibility)
                    return QuestInfoUiType.Large;
                else
                    return QuestInfoUiType.Middle;
            if (progressVisibility)
                return QuestInfoUiType.Middle;

            return QuestInfoUiType.Normal;
        }

        public static QuestStructureUiType GetQuestStructureUiTypeId(bool isFirstInGroup, bool isLastInGroup)
        {
            if (isFirstInGroup)
                if (isLastInGroup)
                    return QuestStructureUiType.TheOnlyInGroup;
                else
                    return QuestStructureUiType.FirstInGroup;
            if (isLastInGroup)
                return QuestStructureUiType.LastInGroup;
            return QuestStructureUiType.Normal;
        }

        /// <summary>
        /// Precedence is completed, then any deadline, then the varia check, then the category; so
        /// a completed deadline quest lands in Completed. Neither this method nor
        /// GetQuestGroupByCategory returns Recommended.
        /// </summary>
        public static QuestGroup GetQuestGroup(QuestState state, Quest quest)
        {
            if (state.StateId == QuestStateId.Completed)
                return QuestGroup.Completed;

            if (state.TimeDeadline != null)
                return QuestGroup.TimeDeadline;

            if (QuestWrapperReadOnly.IsVariaCategory(state))
                return QuestGroup.Varia;

            return GetQuestGroupByCategory(quest.CategoryId);
        }

        /// <summary>
        /// Raid, raid story and military categories all share the Military group; a category not
        /// listed here falls back to Completed.
        /// </summary>
        public static QuestGroup GetQuestGroupByCategory(QuestCategoryId questCategory)
        {
            switch (questCategory)
            {
                case (QuestCategoryId.Construction):
                    return QuestGroup.Construction;
                case (QuestCategoryId.Research):
                    return QuestGroup.Research;
                case (QuestCategoryId.Raid):
                case (QuestCategoryId.RaidStory):
                case (QuestCategoryId.Military):
                    return QuestGroup.Military;
                case (QuestCategoryId.Achievement):
                    return QuestGroup.Achievement;
                case (QuestCategoryId.Tutorial):
                    return QuestGroup.Tutorial;
            }

            return QuestGroup.Completed;
        }

        /// <summary>
        /// A group without a case here yields an empty title.
        /// </summary>
        public static string GetQuestGroupTitle(QuestGroup group)
        {
            switch (group)
            {
                case (QuestGroup.Recommended):
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-recommended");
                case (QuestGroup.Completed):
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-completed");
                case (QuestGroup.TimeDeadline):
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-temporary");
                case (QuestGroup.Varia):
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-varia");
                case (QuestGroup.Construction):
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-construction");
                case (QuestGroup.Research):
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-scientific");
                case (QuestGroup.Military):
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-military");
                case (QuestGroup.Achievement):
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-achievement");
                case (QuestGroup.Tutorial):
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-wizard");
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a localization key rather than text; the caller localizes it through
        /// SetLocalizedValue.
        /// </summary>
        public static string GetClaimRewardButtonText(UserReadContext user, QuestState questState)
        {
            return user.Quests.IsFailed(questState)
                ? "forms-questsForm-questItem-failedQuest-buttonText"
                : "forms-questsForm-questItem-claimReward";
        }

        /// <summary>
        /// A null list counts as an achievement; otherwise only the first completion is checked,
        /// and the quest is an achievement when that completion is not by building, troops or
        /// technology. A non-null list needs at least one entry, since element 0 is read.
        /// </summary>
        public static bool CheckIfIsAchievement(List<QuestCompletion> questCompletions)
        {
            return questCompletions == null ||
                (questCompletions[0].ByBuilding == null &&
                questCompletions[0].ByTroops == null &&
                questCompletions[0].ByTechnology == null);
        }

        /// <summary>
        /// Returns the first rule that matches. Fixed prototype id ranges come first and win even
        /// over deadlines; for example, 160002 gives GlobalEventRobbery and 160005 gives
        /// GlobalEventRaidLocations. After that come deadline, first-completion kind, raid story,
        /// achievement stats type, and finally the tutorial-or-varia fallback.
        /// </summary>
        public static QuestCategoryIconType GetQuestCategoryIconType(UserReadContext user, Quest quest,
            QuestState state)
        {
            if (quest == null || state == null)
                return QuestCategoryIconType.Varia;

            if (quest.PrototypeId >= 70001 &&
                quest.PrototypeId <= 70010)
                return QuestCategoryIconType.GlobalEventMines;

            if (quest.PrototypeId == 160005 ||
                quest.PrototypeId == 160008)
                return QuestCategoryIconType.GlobalEventRaidLocations;

            if ((quest.PrototypeId >= 160000
                 && quest.PrototypeId <= 160003)
                || quest.PrototypeId == 160007)
                return QuestCategoryIconType.GlobalEventRobbery;

            if (state.TimeDeadline != null)
                return QuestCategoryIconType.TimeSensative;

            // Only the first completion is inspected, and scientific beats construction, which
            // beats war, locations and units when several fields are set.
            if (state.Completions != null)
            {
                QuestCompletion completion = state.Completions[0];

                if (completion.ByDrawingOrTechnology != null ||
                    completion.ByTechnology != null ||
                    quest.CategoryId == QuestCategoryId.Research)
                    return QuestCategoryIconType.Scientific;

                if (completion.ByBuilding != null ||
                    quest.CategoryId == QuestCategoryId.Construction)
                    return QuestCategoryIconType.Construction;

                if (completion.ByBattle != null)
                    return QuestCategoryIconType.War;

                if (quest.CategoryId == QuestCategoryId.Raid ||
                    completion.RaidLocation != null)
                    return QuestCategoryIconType.Locations;

                if (completion.ByTroops != null ||
                    (completion.ByClient != null
                     && completion.ByClient.Code == QuestCompletionByClientCode.OpenBattle))
                    return QuestCategoryIconType.Units;
            }

            if (quest.CategoryId == QuestCategoryId.RaidStory)
                return QuestCategoryIconType.RaidStory;
            // Quests with no achievement stats type skip the switch and fall back to Tutorial or
            // Varia by category.
            StatsTypeId? achievementType = user.Quests.GetAchievementType(state);
            if (achievementType == null)
                return quest.CategoryId == QuestCategoryId.Tutorial
                    ? QuestCategoryIconType.Tutorial
                    : QuestCategoryIconType.Varia;

            // Troop training stats map to Units and combat-related stats to War; any other stats
            // type falls through to the same fallback.
            switch (achievementType.Value)
            {
                case StatsTypeId.InfantryTroopsTraining:
                case StatsTypeId.ArmouredTroopsTraining:
                case StatsTypeId.ArtilleryTroopsTraining:
                case StatsTypeId.AerospaceTroopsTraining:
                case StatsTypeId.AttackingTroopsTraining:
                case StatsTypeId.DefensiveTroopsTraining:
                    return QuestCategoryIconType.Units;

                case StatsTypeId.DefensiveBuildings:
                case StatsTypeId.SuccessfulIntelligence:
                case StatsTypeId.SuccessfulAttack:
                    return QuestCategoryIconType.War;
            }

            return quest.CategoryId == QuestCategoryId.Tutorial
                ? QuestCategoryIconType.Tutorial
                : QuestCategoryIconType.Varia;
        }
    }
}
