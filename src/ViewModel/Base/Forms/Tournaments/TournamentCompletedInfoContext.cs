/*
 * Builds the view state for a tournament whose quest has completed, and sends the close command
 * that claims its rewards. Set reads the first tournament completion and the quest definition. It
 * asks TournamentHelper for a multiplier and bonus scales, then turns them into personal and
 * alliance trophy groups, flags and texts. OnClick depends on a prior successful Set, because it
 * uses the stored quest reference and the tournament state that Set derived. In the won state it
 * also requires a selected reward in every non-empty group before it builds the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentCompletedInfoContext : SimpleContext, ISettableContext2<QuestState>
    {
        private UserRef<QuestState> _questStateRef;
        /// <summary>
        /// Set when the command starts and cleared when it finishes, so clicks while a close
        /// command is running are ignored.
        /// </summary>
        private bool _commandInProgress;
        /// <summary>
        /// Result of TournamentHelper.GetTournamentState, computed in Set; OnClick only demands
        /// reward selections when this is Won.
        /// </summary>
        private PvpQuestState _tournameQuestState;

        public readonly Collection<TournamentTrophyGroupItemContext> PersonalRewards = new Collection<TournamentTrophyGroupItemContext>();
        public readonly Collection<TournamentTrophyGroupItemContext> AllianceRewards = new Collection<TournamentTrophyGroupItemContext>();
        public readonly BoolProperty PersonalSelectableBonusExistance = new BoolProperty();
        public readonly BoolProperty AllianceSelectableBonusExistance = new BoolProperty();
        public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty MultipierDescriptionText = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        public readonly IntProperty TournamentStateId = new IntProperty();

        public void Set(UserReadContext user, QuestState questState)
        {
            // Only the first completion is read. An empty Completions list returns here before
            // the index is taken.
            if (null == questState || null == questState.Completions || 0 == questState.Completions.Count || null == questState.Completions[0].Tournament)
                return;

            // A quest with no statistics weights is treated like a missing one: nothing is set,
            // including _questStateRef.
            var quest = user.Quests[questState.QuestId];
            if (null == quest || null == quest.StatisticsWeights || 0 == quest.StatisticsWeights.Count)
                return;

            _questStateRef = UserRef.Make(user, questState);

            var completion = questState.Completions[0].Tournament;
            var multiplierDisplayState = TournamentHelper.GetTournamentInfoDisplayState(user, quest, questState);

            var tournamentCoef = TournamentHelper.GetTournamentMultiplier(quest, completion, questState, multiplierDisplayState);

            var userBonusScale = quest.TournamentUserPointsBonuses;
            var collectedUserPoints = TournamentHelper.GetTotalCollectedUserPoints(completion.GatheredUserPoints);

            var allianceBonusScale = TournamentHelper.GetTournamentAlliancePointsBonuses(quest, multiplierDisplayState);
            // The required points only apply when the quest has an alliance bonus scale; with
            // none, the requirement is 0 and any point total passes the check below.
            var requiredPoints = allianceBonusScale == null ? 0 : quest.UserRequiredPoints;
            var isPointsAvailable = (completion.AllianceUserPoints >= requiredPoints);
            // Alliance rewards depend on the user's own alliance contribution. With a requirement
            // of 100 and AllianceUserPoints of 80, null is passed in place of the scale when
            // building alliance trophies; with 100 or more, the scale is passed through.
            var allianceBonusScaleOrNull = isPointsAvailable ? allianceBonusScale : null;

            var personalRewards = TournamentRewardHelper.GetTournamentTrophyParams(user, userBonusScale, questState, quest, tournamentCoef, collectedUserPoints);
            // Alliance trophies use the alliance's overall points, while personal trophies use the
            // total of the user's gathered points.
            var allianceRewards = TournamentRewardHelper.GetTournamentTrophyParams(user, allianceBonusScaleOrNull, questState, quest, tournamentCoef, completion.AllianceOverallPoints);

            CollectionUtils.Set(PersonalRewards, user, personalRewards);
            CollectionUtils.Set(AllianceRewards, user, allianceRewards);

            var personalRewardAvailable = PersonalRewards != null && PersonalRewards.Count > 0;
            var allianceRewardAvailable = AllianceRewards != null && AllianceRewards.Count > 0;
            // True when a group has rewards but none is selected yet, which is the same condition
            // OnClick rejects.
            PersonalSelectableBonusExistance.Set(personalRewardAvailable && TournamentRewardHelper.GetSelectedReward(PersonalRewards) == null);
            AllianceSelectableBonusExistance.Set(allianceRewardAvailable && TournamentRewardHelper.GetSelectedReward(AllianceRewards) == null);

            BonusScaleCoef.Set(tournamentCoef);

            var rewardExist = (personalRewardAvailable || allianceRewardAvailable);
            // The displayed tournament state depends on whether any reward group is non-empty, not
            // only on the quest state.
            _tournameQuestState = TournamentHelper.GetTournamentState(questState.StateId, rewardExist);
            TournamentStateId.Set((int)_tournameQuestState);
            // Passes whether an alliance scale exists at all, independent of the points check
            // above.
            Text.Set(TournamentHelper.GetAutroTournamentText(rewardExist, quest, completion.AllianceUserPoints, allianceBonusScale != null));
            // A coefficient above 1, for example 1.5, counts as an active multiplier; exactly 1
            // does not.
            MultipierDescriptionText.Set(TournamentHelper.GetRewardMultiplierText(rewardExist, tournamentCoef > 1));
            ButtonText.Set(GlobalEventsHelper.GetStartMissionButtonText(questState.StateId, rewardExist));
        }

        public void OnClick()
        {
            // _questStateRef is only assigned after Set passes all of its guards.
            if (_questStateRef.IsNull || _commandInProgress)
                return;

            // Stays null unless the tournament was won; in that case the close command is sent
            // without bonus choices.
            List<int> selectedBonuses = null;
            if (_tournameQuestState == PvpQuestState.Won)
            {

                var personalRewardAvailable = PersonalRewards != null && PersonalRewards.Count > 0;
                var allianceRewardAvailable = AllianceRewards != null && AllianceRewards.Count > 0;
                var personalSelectedReward = TournamentRewardHelper.GetSelectedReward(PersonalRewards);
                var allianceSelectedReward = TournamentRewardHelper.GetSelectedReward(AllianceRewards);
                // Every group that has rewards must have a selection; otherwise a message box is
                // shown and no command is sent.
                if ((personalRewardAvailable && personalSelectedReward == null) || (allianceRewardAvailable && allianceSelectedReward == null))
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-bonusWasNotSelected"), DialogResult.Ok);
                    return;
                }
                // When both groups have rewards, the personal choices come first, followed by the
                // alliance choices.
                if (personalRewardAvailable && allianceRewardAvailable)
                    selectedBonuses = personalSelectedReward.Concat(allianceSelectedReward).ToList();
                else if (personalRewardAvailable)
                    selectedBonuses = personalSelectedReward;
                else if(allianceRewardAvailable)
                    selectedBonuses = allianceSelectedReward;
            }


            var cmd = new CloseQuestCmd(_questStateRef, selectedBonuses);
            cmd.IfStarting(c =>
            {
                _commandInProgress = true;
            })
            .IfFinished(c =>
            {
                _commandInProgress = false;
            })
            .IfOk(c =>
            {
                // The form is closed and the sector opened only after a successful close; on
                // failure this code leaves the form open.
                AppViewModel.Forms.CloseSync();
                AppViewModel.MainScene.OpenSector();
            })
            .Execute();
        }
    }
}
