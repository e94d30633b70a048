/*
 * Drives the quest-info view for a troop-training quest, using only the first completion's troops
 * data throughout. Initialize resolves the scene object for that troop type. Refresh sets the
 * progress text, the completion state, the progress visibility and the troop category. The
 * completion override picks the reward button state by comparing built and required counts.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public class TroopsQuestContext : QuestBaseContext
	{
		public readonly QuestProgressContext UpgradeContext = new QuestProgressContext();
		public readonly IntProperty TroopCategoryId = new IntProperty();
		
		protected override void Initialize(UserReadContext user)
		{
			// Completions needs at least one entry; with an empty list this line throws, and so
			// does Refresh.
			var requiredSceneObject = RequiredSceneObjectHelper.GetTroopsQuestSceneObject(user,
				StaticData.GetObjectType((int)CurrentQuestState.Get(user).Completions[0].ByTroops.TroopsTypeId));
			RequiredObjRef = new UserRef<SceneObject>(user, requiredSceneObject);
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);

			var state = CurrentQuestState.Get(user);
			var tsc = state.Completions[0].ByTroops;
			// A requirement of exactly one troop uses the train-troop text; any other count uses
			// the common progress text.
			ProgressText.Set(tsc.CountRequired != 1 ? Localizer.Instance.Localize("forms-questInfo-commonProgress") : Localizer.Instance.Localize("forms-questInfo-trainTroopProgress"));

			CheckForComplition(user, state);
			
			UpgradeContext.Set(CurrentQuestState);
			UpgradeContext.SetRequiredObject(RequiredObjRef);

			var supportParameters = StaticData.GetObjectType((int) tsc.TroopsTypeId).TroopsInfo.SupportParameters != null;
			// This flag means hide. Because && binds before ||, progress is hidden for a single
			// troop whose type has SupportParameters, or for any completed quest; with
			// CountRequired 3 and an active quest it stays visible.
			var showProgress = tsc.CountRequired == 1 && supportParameters || state.StateId == Model.Base.Gameplay.Quests.Data.QuestStateId.Completed;

			ShowProgress.Set(!showProgress);
			TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType((int)tsc.TroopsTypeId));
		}

		protected override void CheckForComplition(UserReadContext user, Model.Base.Gameplay.Quests.Data.QuestState questState)
		{
			base.CheckForComplition(user, questState);

			if (questState == null) return;
			
			// The decision reads the state again from CurrentQuestState; questState only gates the
			// null check and the completed test.
			var state = CurrentQuestState.Get(user);

			if (questState.StateId == Model.Base.Gameplay.Quests.Data.QuestStateId.Completed)
			{
				// A quest that is completed while CountBuilt differs from CountRequired, for
				// example 3 of 5, sets reward button index 2 and leaves Completed and the outro
				// untouched.
				if (state.Completions[0].ByTroops.CountRequired != state.Completions[0].ByTroops.CountBuilt)
				{
					RewardButtonStateIndex.Set(2);
				}
				else
				{
					RewardButtonStateIndex.Set(0);
					Completed.Set(true);

					DescriptionText.Set((string)CurrentQuest.OutroText ?? string.Empty);
					ShowDescriptionText.Set(!string.IsNullOrEmpty(DescriptionText));
				}
			}
		}

		public void OnOpenUnitInfo()
		{
			// ObjectType comes from the base context; the form opens as a non-buying source for
			// the player's own troops.
			AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(ObjectType, UnitInfoContext.UnitSource.NonBuyingSource, null, TroopsOwnerType.Own));
		}
	}
}
