/*
 * Fills a tournament progress panel from a quest state. It shows the points collected against the
 * multiplier scale, a bonus coefficient, texts chosen by a display state and the user's alliance
 * emblem. Set takes its data from the quest's first completion and stops silently when the quest
 * or the tournament data is missing, keeping earlier values. TournamentHelper produces the scale,
 * the coefficient, the state and the texts; this class only copies them into bindable properties
 * and the range item list.
 */
using System.Collections.Generic;
using System.Linq;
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
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentProgressContext : RefreshableContext, ISettableContext2<QuestState>
	{
		public readonly DoubleProperty TotalCollected = new DoubleProperty();

		public readonly DoubleProperty MaxPointsValue = new DoubleProperty();

		public readonly DoubleProperty ProgressValue = new DoubleProperty();

		public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();

		public readonly StringProperty DescriptionText = new StringProperty();

		public readonly StringProperty AdditionalWarning = new StringProperty();

		public readonly IntProperty StateId = new IntProperty();

		public readonly BoolProperty MultiplierVisibility = new BoolProperty();

		public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

		public readonly Collection<TournamentProgressItemContext> RangeItemsList = new Collection<TournamentProgressItemContext>();

		public void Set(UserReadContext user, QuestState questState)
		{
			if (questState == null)
			{
				return;
			}
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null || questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
			{
				return;
			}
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			Scale<long, double> multiplier;
			long collectedPoints;
			// Both outputs come from the helper. A null multiplier means the tournament has no
			// scale, and SetMultiplierProgress then leaves the progress values as they were.
			TournamentHelper.GetMultiplierAndCollectedPoints(quest, tournament, questState, out multiplier, out collectedPoints);
			SetMultiplierProgress(multiplier, collectedPoints);
			bool hasMultiplier = multiplier != null;
			double bonusCoeff = TournamentHelper.GetPointsToBonusCoeff(multiplier, collectedPoints);
			BonusScaleCoef.Set(bonusCoeff);
			TournamentMultiplierDisplayState displayState = TournamentHelper.GetTournamentInfoDisplayState(user, quest, questState);
			StateId.Set((int)displayState);
			DescriptionText.Set(TournamentHelper.GetMultiplierProgressExplanationText(bonusCoeff, hasMultiplier, quest, questState, displayState));
			AdditionalWarning.Set(TournamentHelper.GetAdditionalUserWarningText(displayState));
			// Hidden when there is no scale or when the display state says the user is in no
			// alliance.
			MultiplierVisibility.Set(hasMultiplier && displayState != TournamentMultiplierDisplayState.NotInAlliance);
			SetAllianceAvatar(user);
		}

		private void SetMultiplierProgress(Scale<long, double> multilier, long collectedPoints)
		{
			if (multilier == null)
			{
				return;
			}
			SortedList<long, double> items = multilier.Items;
			// SortedList keys are ascending, so the last key is the top of the scale; an empty
			// scale gives 0.
			long maxPoints = items.Count > 0 ? items.Keys[items.Count - 1] : 0L;
			// Example: with keys 100, 500 and 1000, collecting 1200 shows 1000 of 1000, while
			// collecting 300 shows 300 of 1000.
			long totalCollected = collectedPoints <= maxPoints ? collectedPoints : maxPoints;
			TotalCollected.Set(totalCollected);
			MaxPointsValue.Set(maxPoints);
			List<long> rangeKeys = items.Keys.ToList();
			// Progress is computed from the unclamped points together with all the range keys.
			ProgressValue.Set(GlobalEventsHelper.GetRangeProgressValue(rangeKeys, collectedPoints));
			CollectionUtils.Set<TournamentProgressItemContext, TournamentProgressItemContext.Params>(RangeItemsList, TournamentHelper.GetProgressItemParamsList(items, collectedPoints));
		}

		private void SetAllianceAvatar(UserReadContext user)
		{
			// The emblem is left unchanged if the user has no alliance, no note with an alliance
			// id, or no alliance note.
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

		public void OnOpenEmbassyForm()
		{
			// Opens the embassy form on its alliances tab.
			EmbassyContext.State state = new EmbassyContext.State();
			state.TabToOpen = EmbassyContext.Tab.Alliances;
			AppViewModel.Forms.Open(FormType.EmbassyForm, state);
		}
	}
}
