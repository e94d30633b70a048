namespace Assets.ViewModel.Base.Forms.Questinfo
{
	using System;
	using System.Collections.Generic;
	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Quests.Completions;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.Model.Base.Gameplay.Troops;
	using Assets.Model.Base.Gameplay.Quests;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Common.Navigation;
	using Assets.ViewModel.Base.Forms.MailForm;
	using Assets.ViewModel.Base.Forms.Quests;

	/// <summary>
	/// Class that holds data which will be rendered on AchievementQuest button
	/// Represents one concrete quest which could be completed by different orders
	/// </summary>
	public class AchievementQuestContext : QuestBaseContext
	{
		/// <summary>
		/// Outcome of a completed battle quest; NonBattle means the first completion has no battle
		/// data and is shown like a success.
		/// </summary>
		private enum BattleQuestResultType
		{
			True,
			False,
			NonBattle
		}

		/// <summary>
		/// Progress context of upgrade quest
		/// </summary>
		public readonly QuestProgressContext UpgradeContext = new QuestProgressContext();
		/// <summary>
		/// Number of robbery if it's available, format: "Robbery available: 1"
		/// </summary>
		public readonly StringProperty AvailableRobbery = new StringProperty();
		/// <summary>
		/// Battle quest status id: 0 - false, 1 - true
		/// </summary>
		public readonly IntProperty StatusId = new IntProperty();
		/// <summary>
		/// Reward title
		/// </summary>
		public readonly StringProperty RewardText = new StringProperty();

		protected override void Subscribe(UserReadContext user)
		{
			base.Subscribe(user);
			Subscriber.Enable(user.Quests.StatesChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);

			QuestState currentQuestState = CurrentQuestState.Get(user);
			// A quest without an open state closes this form and returns to the previous one, so
			// nothing below runs for it.
			if (!user.Quests.HasOpenState(currentQuestState.QuestId))
			{
				AppViewModel.Forms.OpenPrevious();
				return;
			}

			RewardText.Set(Localizer.Instance.Localize("forms-questInfo-claimReward"));
			ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-commonProgress"));

			// Completion handling runs before the progress flag and robbery text, and can replace
			// RewardText with the OK label for a failed battle quest.
			CheckForComplition(user, currentQuestState);

			UpgradeContext.Set(CurrentQuestState);
			ShowProgress.Set(CanShowProgress(user, currentQuestState));

			List<QuestCompletion> questCompletionConditions = currentQuestState.Completions;

			// Null or empty completions leave AvailableRobbery at its last value, because the Set
			// at the end is skipped.
			if (questCompletionConditions == null || questCompletionConditions.Count == 0)
			{
				return;
			}

			string robbery = string.Empty;

			QuestCompletionByBattle completionData = questCompletionConditions[0].ByBattle;

			// While quest isn't completed and it is not battle intelligence quest (only robbery quest)
			if (currentQuestState.StateId != QuestStateId.Completed
				&& completionData != null && completionData.OrderId.HasValue && completionData.OrderId.Value != TroopsOrderId.Intelligence)
			{
				string format = Localizer.Instance.Localize("forms-quests-achievement-availableRobebry");
				// With both a resource target and an initial count the rest is per quest, e.g.
				// initial 5 and done 2 gives 3; otherwise the user's global robbery counter is
				// shown.
				int? rest = completionData.TargetResources == null || completionData.InitialRobberyCount == null ?
					user.Units.RobberyCounter :
					completionData.InitialRobberyCount - completionData.RobberyCount;

				robbery = string.Format("{0} {1}", format, rest);
			}

			AvailableRobbery.Set(robbery);
		}

		protected override void CheckForComplition(UserReadContext user, QuestState questState)
		{
			if (questState == null)
			{
				return;
			}

			base.CheckForComplition(user, questState);

			if (questState.StateId == QuestStateId.Completed)
			{
				Completed.Set(!user.Quests.IsFailed(questState));
				// The success check reads the current state again from the user rather than using
				// the state passed in.
				switch (this.CheckIfRobberiesSuccess(user))
				{
					case BattleQuestResultType.True:
					case BattleQuestResultType.NonBattle:
						// Success and non-battle quests show the outro text, with null turned into
						// empty so the description flag stays false.
						DescriptionText.Set((string)CurrentQuest.OutroText ?? string.Empty);
						ShowDescriptionText.Set(!string.IsNullOrEmpty(DescriptionText));
						StatusId.Set(1);
						break;

					case BattleQuestResultType.False:
						// Failure shows the second outro text without a null guard and does not
						// touch ShowDescriptionText.
						DescriptionText.Set((string)CurrentQuest.OutroText2);
						RewardText.Set(Localizer.Instance.Localize("global-app_ok"));
						StatusId.Set(0);
						break;

					default:
						break;
				}
			}
		}

		private BattleQuestResultType CheckIfRobberiesSuccess(UserReadContext user)
		{
			QuestState questState = this.CurrentQuestState.Get(user);
			// Only the first completion is checked, and a non-null but empty list counts as
			// non-battle.
			if (questState.Completions != null && questState.Completions.Count > 0 && questState.Completions[0].ByBattle != null)
			{
				QuestCompletionByBattle questCompletion = questState.Completions[0].ByBattle;
				int? initialRobberyCount = questCompletion.InitialRobberyCount;
				int robberyCount = questCompletion.RobberyCount;
				int? minDemandedUserLevel = questCompletion.MinDemandedUserLevel;
				double gotResources = questCompletion.GotResources;
				double? targetResources = questCompletion.TargetResources;
				// Failure is only possible once the deadline has passed; before that, or with no
				// deadline, a battle quest counts as a success.
				if (questState.TimeDeadline.HasValue && questState.TimeDeadline.Value <= user.Normalization.Time)
				{
					if ((targetResources.HasValue && gotResources < targetResources.Value) ||
						(initialRobberyCount.HasValue && robberyCount < initialRobberyCount.Value) ||
						(minDemandedUserLevel.HasValue && robberyCount > 0))
					{
						return BattleQuestResultType.False;
					}
				}

				return BattleQuestResultType.True;
			}

			return BattleQuestResultType.NonBattle;
		}

		private static bool CanShowProgress(UserReadContext user, QuestState state)
		{
			// The quest is looked up by id through the user's quests, so the state must belong to
			// a quest the user has.
			Quest quest = user.Quests[state.QuestId];
			List<QuestCompletion> questCompletionConditions = state.Completions;
			if (quest.CategoryId == QuestCategoryId.Robbery)
			{
				// Attempt to find a quest completion condition that has battle/raid location target
				QuestCompletion robbery = user.Quests.GetCompletion(state, x => x.ByBattle != null);
				QuestCompletion raidLocation = user.Quests.GetCompletion(state, x => x.RaidLocation != null);
				if (robbery != null)
				{
					// Show progress slider if quest has a battle target (for instance - loot 1 kiev)
					if (robbery.ByBattle.TargetResources != null && robbery.ByBattle.TargetResources > 0
						|| (robbery.ByBattle.InitialRobberyCount != null && robbery.ByBattle.InitialRobberyCount > 0)
						|| (robbery.ByBattle.TargetPowerPoints != null && robbery.ByBattle.TargetPowerPoints > 0))
					{
						return true;
					}
				}

				if (raidLocation != null)
				{
					// Show progress slider if quest has a LC target (for instance - defeat 1 LC)
					if (raidLocation.RaidLocation.InitialLocationsCount != null && raidLocation.RaidLocation.InitialLocationsCount > 0)
					{
						return true;
					}
				}
			}

			// Show progress slider if quest requires more than one stats value
			if (questCompletionConditions != null && questCompletionConditions.Count > 0 && questCompletionConditions[0].ByStats != null && questCompletionConditions[0].ByStats.ValueRequired > 1)
			{
				return true;
			}

			// Quest 200161 always shows the progress slider
			if (state.PrototypeId == FluentQuestId.FinishAllTutorial)
			{
				return true;
			}

			return false;
		}
	}
}
