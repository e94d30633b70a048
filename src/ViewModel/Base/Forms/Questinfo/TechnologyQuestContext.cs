/*
 * Drives the quest-info view for a technology quest. Initialize stores a reference to the scene
 * object the quest needs. Refresh updates the progress text, the completion state and the progress
 * block from the current quest state, and the completion override shows the outro once the quest
 * is completed.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Forms.Quests;


namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public class TechnologyQuestContext : QuestBaseContext
	{
		public readonly QuestProgressContext UpgradeContext = new QuestProgressContext();

		protected override void Initialize(UserReadContext user)
		{
			RequiredObjRef = new UserRef<SceneObject>(user, RequiredSceneObjectHelper.GetTechnologyQuestSceneObject(user, CurrentQuestState.Get(user)));
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);

			var state = CurrentQuestState.Get(user);
			ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-technologyProgress"));
			
			CheckForComplition(user, state);
			
			UpgradeContext.Set(CurrentQuestState);

			RequiredObj = RequiredObjRef.Get(user);
			UpgradeContext.SetRequiredObject(UserRef.Make(user, RequiredObj));

			// Progress is hidden once the quest is completed, or when no required object resolves.
			ShowProgress.Set(RequiredObj != null && state.StateId != Model.Base.Gameplay.Quests.Data.QuestStateId.Completed);
		}

		protected override void CheckForComplition(UserReadContext user, Model.Base.Gameplay.Quests.Data.QuestState questState)
		{
			base.CheckForComplition(user, questState);

			if (questState != null && questState.StateId == Model.Base.Gameplay.Quests.Data.QuestStateId.Completed)
			{
				// A completed quest is still marked as not completed when the quest system reports
				// it failed.
				Completed.Set(!user.Quests.IsFailed(questState));

				// A null outro becomes an empty string, which in turn hides the description.
				DescriptionText.Set((string)CurrentQuest.OutroText ?? string.Empty);
				ShowDescriptionText.Set(!string.IsNullOrEmpty(DescriptionText));
			}
		}
	}
}
