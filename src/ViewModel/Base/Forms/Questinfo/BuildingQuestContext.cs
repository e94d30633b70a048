namespace Assets.ViewModel.Base.Forms.Questinfo
{
	using System;
	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Common.SceneObjects;
	using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
	using Assets.Model.Base.Gameplay.Quests.Completions;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.ViewModel.Base;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Forms;
	using Assets.ViewModel.Base.Forms.Quests;

	/// <summary>
	/// Data context of quest buttons. Data class that holds data which has to be drawn on quest buttons.
	/// Normally buildings quest button represent one concrete objective building.
	/// </summary>
	public class BuildingQuestContext : QuestBaseContext
	{
		/// <summary>
		/// Holds data that is required to display task progress with slider.
		/// </summary>
		public readonly QuestProgressContext UpgradeContext = new QuestProgressContext();
		
		public readonly IntProperty Level = new IntProperty();

		public BuildingQuestContext()
		{
		}
		
		public void Set(UserReadContext user, SceneObject obj, UserRef<QuestState> questState, Quest quest)
		{
			this.BaseSet(obj, questState, quest);
			this.ShowQuestActions.Set(true);
			this.RequiredObj = obj;
			if (obj != null)
			{
				QuestState state = this.CurrentQuestState.Get(user);
				QuestCompletion completion = BuildingQuestContext.GetCompletion(user, state);
				// Assumes a building completion exists whenever obj is set; GetCompletion returns
				// null otherwise and this would throw.
				this.ProgressText.Set(completion.ByBuilding.CountRequired != 1
					? Localizer.Instance.Localize("forms-questInfo-fewBuildingsProgress")
					: Localizer.Instance.Localize("forms-questInfo-singleBuildingProgress"));
			}
		}

		protected override void Initialize(UserReadContext user)
		{
			// The required building is resolved from the quest state once at initialization;
			// Refresh then reads it through this reference.
			this.RequiredObjRef = new UserRef<SceneObject>(user, RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, this.CurrentQuestState.Get(user)));
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);

			QuestState state = this.CurrentQuestState.Get(user);

			QuestCompletion questCompletion = BuildingQuestContext.GetCompletion(user, state);

			if (questCompletion == null)
			{
				return;
			}

			this.RequiredObj = this.RequiredObjRef.Get(user);
			// RequiredObj may be null here, as the visibility rule below allows.
			if (this.RequiredObj != null)
			{
				this.Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(this.RequiredObj.Type, questCompletion.ByBuilding.Level));
			}
			this.UpgradeContext.Set(this.CurrentQuestState);
			this.UpgradeContext.SetRequiredObject(new UserRef<SceneObject>(user, this.RequiredObj));

			// Hidden for a single building that builds instantly at level 1 or is already done,
			// and for any building not exactly one level below the target; e.g. target 4 shows the
			// slider only at level 3.
			bool isProgressVisible = !
				(
					(this.RequiredObj != null && questCompletion.ByBuilding.CountRequired == 1
						&& (this.RequiredObj.Type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(1).ConstructionSeconds == 0 || state.StateId == QuestStateId.Completed)) ||
					(this.RequiredObj != null && !(this.RequiredObj.Level == questCompletion.ByBuilding.Level - 1))
				);

			this.ShowProgress.Set(isProgressVisible);
			this.CheckForComplition(user, state);
		}

		public static QuestCompletion GetCompletion(UserReadContext user, QuestState questState)
		{
			// Required to support several (pair) goal conditions that can complete a quest
			// Search for something not built yet (to be built), if it's not found - search normal one (to be upgraded)
			return user.Quests.GetCompletion(questState, x => x.ByBuilding != null && x.ByBuilding.CountBuilt == 0) ??
				user.Quests.GetCompletion(questState, x => x.ByBuilding != null);
		}

		protected override void CheckForComplition(UserReadContext user, QuestState questState)
		{
			if (questState == null)
			{
				return;
			}

			base.CheckForComplition(user, questState);

			if (questState.StateId != QuestStateId.Completed)
			{
				// Index 1 is set while the quest is open and 0 once it is completed.
				RewardButtonStateIndex.Set(1);
				return;
			}

			RewardButtonStateIndex.Set(0);
			Completed.Set(!user.Quests.IsFailed(questState));
			DescriptionText.Set((string)CurrentQuest.OutroText ?? string.Empty);
			ShowDescriptionText.Set(!string.IsNullOrEmpty(DescriptionText));
		}
	}
}
