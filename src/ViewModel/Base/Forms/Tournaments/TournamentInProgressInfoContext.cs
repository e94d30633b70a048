/*
 * Fills the in-progress view of a tournament from the first tournament completion of the quest
 * state: reward info, the requirement list, progress and a general info line. It is filled only
 * when the quest state has a tournament completion and the quest definition exists; otherwise the
 * previous values remain.
 */
using System;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;


namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentInProgressInfoContext : SimpleContext, ISettableContext2<QuestState>
    {
        public readonly Collection<TournamentRequirmentItemContext> RequirmentsList = new Collection<TournamentRequirmentItemContext>();
        public readonly TournamentProgressContext Progress = new TournamentProgressContext();
        public readonly TournamentRewardContext Reward = new TournamentRewardContext();
        public readonly BoolProperty BonusScaleCoeffExistance = new BoolProperty();

        public readonly StringProperty GeneralInfoText = new StringProperty();

        public void Set(UserReadContext user, QuestState questState)
        {
            // Only the first completion is read. An empty Completions list returns here.
            if (null == questState || null == questState.Completions || 0 == questState.Completions.Count || null == questState.Completions[0].Tournament)
                return;

            var quest = user.Quests[questState.QuestId];
            if(quest == null)
                return;

            Reward.Set(user, questState);
            CollectionUtils.Set(RequirmentsList, TournamentHelper.GetRequimentsParams(user, questState));
            Progress.Set(user, questState);
            GeneralInfoText.Set(GetGeneralTextInfo(user, quest, questState));
        }


        /// <summary>
        /// Returns the alliance-reward text with the required points when the quest has an alliance
        /// bonus scale and the user's alliance points fall short; otherwise it returns the plain
        /// general text. For example, a requirement of 50 with AllianceUserPoints of 30 gives the
        /// placeholder formatted with 50, while 50 or more, or no scale, gives the plain text.
        /// </summary>
        private static string GetGeneralTextInfo(UserReadContext user, Quest quest, QuestState questState)
        {
            if (quest == null || quest.StatisticsWeights.Count == 0 || questState == null)
                return string.Empty;

            var completion = questState.Completions[0].Tournament;


            // Uses the overload that takes the user and quest state, whereas the completed view
            // passes a display state.
            var allianceBonusScale = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
            var requiredPoints = allianceBonusScale == null ? 0 : quest.UserRequiredPoints;
            var isPointsLack = (allianceBonusScale != null && completion.AllianceUserPoints < requiredPoints);
            return isPointsLack
                ? Localizer.Instance.Localize("form-tournament-generalInfo-allianceReward-placeholder", requiredPoints)
                : Localizer.Instance.Localize("form-tournament-generalInfo");
        }
    }
}
