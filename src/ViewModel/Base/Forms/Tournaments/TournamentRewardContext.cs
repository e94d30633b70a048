/*
 * Shows tournament rewards for either personal or alliance contribution, switched by a tab index.
 * Set stores a reference to the quest state, picks the starting tab, and fills the contribution
 * values, the emblem and the visibility flags. It then builds the reward list through
 * TabIndexOnChange. Each later tab change runs the same handler, which opens a user read context
 * and rebuilds the caption, description, multiplier and trophy groups for that tab from the stored
 * reference.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentRewardContext : SimpleContext, ISettableContext2<QuestState>
	{
		/// <summary>
		/// Values match the indices that SetTabIndex writes into TabIndex.
		/// </summary>
		public enum Tab
		{
			PersonalContribution = 0,
			AllianceContribution = 1,
		}

		public readonly StringProperty Caption = new StringProperty();

		public readonly StringProperty Description = new StringProperty();

		public readonly StringProperty PersonalContributionValue = new StringProperty();

		public readonly StringProperty AllianceContributionValue = new StringProperty();

		public readonly IntProperty TabIndex = new IntProperty();

		public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();

		public readonly BoolProperty PersonalContributionVisibility = new BoolProperty();

		public readonly BoolProperty AllianceContributionExistance = new BoolProperty();

		public readonly BoolProperty RewardVisibility = new BoolProperty();

		public readonly Collection<TournamentTrophyGroupItemContext> Rewards = new Collection<TournamentTrophyGroupItemContext>();

		public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

		private UserRef<QuestState> _questStateRef;

		public void Set(UserReadContext user, QuestState questState)
		{
			// Returns before storing the reference, so a state without tournament data leaves the
			// previous reference in use.
			if (questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
			{
				return;
			}
			// Stored before the quest lookup so the tab handler can read it back.
			_questStateRef = UserRef.Make<QuestState>(user, questState);
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null)
			{
				return;
			}
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			SetTabIndex(quest);
			// Called directly because SetTabIndex skips Set when the index is unchanged, and in
			// that case no change event would rebuild the rewards.
			TabIndexOnChange();
			PersonalContributionValue.Set(TournamentHelper.GetTotalCollectedUserPoints(tournament.GatheredUserPoints));
			AllianceContributionValue.Set(tournament.AllianceOverallPoints);
			SetAllianceAvatar(user);
			PersonalContributionVisibility.Set(quest.TournamentUserPointsBonuses != null);
			AllianceContributionExistance.Set(TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState) != null);
			// Rewards are shown when personal bonuses exist, or when alliance bonuses exist and
			// the helper reports that the user is before the tournament's midpoint.
			RewardVisibility.Set((bool)PersonalContributionVisibility || (TournamentHelper.IsUserBeforeTournamentMiddle(user, tournament) && (bool)AllianceContributionExistance));
		}

		protected override void OnEnabled()
		{
			// From here on, each change of TabIndex rebuilds the rewards for the new tab.
			TabIndex.OnChange += TabIndexOnChange;
		}

		private void SetAllianceAvatar(UserReadContext user)
		{
			if (user.Alliance == null)
			{
				return;
			}
			UserNote userNote = AppModel.UserNotes[user.Id];
			if (userNote == null || !userNote.AllianceId.HasValue)
			{
				return;
			}
			AllianceNote allianceNote = AppModel.AllianceNotes[userNote.AllianceId.Value];
			if (allianceNote == null)
			{
				return;
			}
			AllianceEmblemData emblemData = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
			AllianceEmblem.Set(emblemData, allianceNote.Name);
		}

		private void SetTabIndex(Quest quest)
		{
			// Starts on the personal tab when the quest has personal bonuses, and otherwise on the
			// alliance tab.
			int tabIndex = quest.TournamentUserPointsBonuses != null ? 0 : 1;
			if (tabIndex != (int)TabIndex)
			{
				TabIndex.Set(tabIndex);
			}
		}

		private void TabIndexOnChange()
		{
			Tab tab = (Tab)TabIndex.Value;
			// The context comes from ReadUserOrUseCurrent and is disposed when the rebuild ends.
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				UpdateRewardsInfo(user, tab);
			}
		}

		private void UpdateRewardsInfo(UserReadContext user, Tab tab)
		{
			// The caption and description change even when the guard below stops the rest of the
			// update.
			Caption.Set(TournamentRewardHelper.GetCaption(tab));
			Description.Set(TournamentRewardHelper.GetDescription(tab));
			QuestState questState = _questStateRef.Get(user);
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null || questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
			{
				return;
			}
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			// The tab picks both the bonus list and the points: the personal tab uses the user's
			// summed gathered points, and the alliance tab uses the alliance total.
			List<BonusScale> bonuses = tab == Tab.PersonalContribution ? quest.TournamentUserPointsBonuses : quest.TournamentAlliancePointsBonuses;
			long points = tab == Tab.PersonalContribution ? TournamentHelper.GetTotalCollectedUserPoints(tournament.GatheredUserPoints) : tournament.AllianceOverallPoints;
			// The same multiplier is shown and also passed to the trophy parameters.
			double multiplier = TournamentHelper.GetTournamentMultiplier(user, quest, questState);
			BonusScaleCoef.Set(multiplier);
			CollectionUtils.Set<TournamentTrophyGroupItemContext, TournamentTrophyGroupItemContext.Params>(Rewards, user, TournamentRewardHelper.GetTournamentTrophyParams(user, bonuses, questState, quest, multiplier, points));
		}
	}
}
