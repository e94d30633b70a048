/*
 * Shows one raid story step as a two-page form. CurrentState holds the story, the step and the
 * page flag. Subscribe picks which quest and raid events refresh the form. Refresh combines static
 * step data, the user's raid locations and the opened quest tied to this step, and uses them to
 * set text, rewards, locations and button flags. Button handlers flip DisplayFirstPage and mark
 * the form dirty. Open and GetCurrentStory work out which story and step to show.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Forms.Radar;

namespace Assets.ViewModel.Base.Forms.SideMissions
{
	public class SideMissionContext : FormContext<SideMissionContext.State>
	{
		public class State
		{
			public int StoryId;
			public int StepId;
			/// <summary>
			/// True shows the intro/outro page; false shows the page with locations, radar and
			/// description buttons.
			/// </summary>
			public bool DisplayFirstPage = true;
		}

		/// <summary>
		/// Filled in Refresh when a quest matches this step; OnComplete closes that quest.
		/// </summary>
		private UserRef<QuestState> _questStateRef;
		private bool _isNewQuest;
		private int _questId;

	    public readonly BoolProperty ShowLocations = new BoolProperty();
		public readonly RaidLocationContext Attacking = new RaidLocationContext();
		public readonly RaidLocationContext Defensive = new RaidLocationContext();

		public readonly BoolProperty ShowAttacking = new BoolProperty();
		public readonly BoolProperty ShowDefensive = new BoolProperty();

		public readonly BoolProperty ShowNextButton = new BoolProperty();
		public readonly BoolProperty ShowRadarButton = new BoolProperty();
		public readonly BoolProperty ShowDescriptionButton = new BoolProperty();
		public readonly BoolProperty ShowCompleteButton = new BoolProperty();
		public readonly BoolProperty ShowCloseButton = new BoolProperty();
		public readonly BoolProperty ShowInfo = new BoolProperty();

		public readonly StringProperty MissionText = new StringProperty();
		public readonly StringProperty StepTitle = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly BoolProperty ShowRewards = new BoolProperty();
		public readonly Collection<TrophyItemRegularContext> QuestReward = new Collection<TrophyItemRegularContext>();
		
		public readonly IntProperty ImageIndex = new IntProperty(-1);

		public readonly BoolProperty IsUnavailable = new BoolProperty();
		public readonly BoolProperty IsStoryRequired = new BoolProperty();
		public readonly BoolProperty IsLevelUpRequired = new BoolProperty();
		public readonly Collection<TrophyItemRegularContext> AttackingReward = new Collection<TrophyItemRegularContext>();
		public readonly Collection<TrophyItemRegularContext> DefensiveReward = new Collection<TrophyItemRegularContext>();
		public readonly SideMissionFormItemContext StoryItem = new SideMissionFormItemContext();
		public readonly SideMissionFormItemContext LevelUpItem = new SideMissionFormItemContext();

		public SideMissionContext()
        {

		}

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-sideMission-header");
		}

		protected override void Subscribe(UserReadContext user)
		{
			var quest = GetQuest(user);
			if (quest != null)
			{
				// The page is chosen from the quest state: only a quest already in progress opens
				// on the locations page.
				CurrentState.DisplayFirstPage = quest.StateId != QuestStateId.InProgress;
				Subscriber.Enable(user.Quests.QuestStateChanged, state => state.QuestId == quest.QuestId);

				if (CurrentState.DisplayFirstPage)
				{
					// On the first page, only this quest's state changes are watched; the raid and
					// quest-list events below are skipped.
					return;
				}
			}
			Subscriber.Enable(user.Quests.StatesChanged);
			Subscriber.Enable(user.Raids.LocationsChanged);
			Subscriber.Enable(user.Raids.LocationChanged,
				location => location.StoryInfo != null
				         && location.StoryInfo.StoryId == CurrentState.StoryId
				         && location.StoryInfo.StepId == CurrentState.StepId);
		}

		protected override void Refresh(UserReadContext user)
		{
            // Cleared first so a stale value cannot survive an early return or a step without a
            // quest.
            _isNewQuest = false;

		    var isUserRaids = (user.Raids != null) && (user.Raids.Locations != null);
			// Holds both kinds of location for this story and step; it is null when the user has
			// no raid data.
			var attackingLocations = isUserRaids ? user.Raids.Locations
				.Where(l => l.StoryInfo != null
							&& l.StoryInfo.StoryId == CurrentState.StoryId
							&& l.StoryInfo.StepId == CurrentState.StepId)
				.ToList() : null;

			var story = StaticData.Current.RaidLocationStoryTypes
				.FirstOrDefault(storyType => storyType.StoryId == CurrentState.StoryId);
			if (story == null)
			{
				// An unknown story or step leaves every property as the last refresh set it.
				return;
			}
			var step = story.Steps.FirstOrDefault(s => s.StepId == CurrentState.StepId);
			if (step == null)
			{
				return;
			}

            var isUserLocation = attackingLocations != null;
            var locationAttack = !isUserLocation ? null : attackingLocations.FirstOrDefault(l => l.KindId == RaidLocationKindId.Attacking);
		    var locationDefensive = !isUserLocation ? null : attackingLocations.FirstOrDefault(l => l.KindId == RaidLocationKindId.Defensive);
            
            ImageIndex.Set(CurrentState.StepId);
            StepTitle.Set((string) step.Name);

            // With no raid data, completedStep is 0. If completedStep is 3, steps 1 to 3 count as
            // completed.
            var completedStep = user.Raids != null ? user.Raids.GetCompletedStep(CurrentState.StoryId) : 0;
		    var isCompleted = completedStep >= CurrentState.StepId;

            var quest = GetQuest(user);
            // A step is locked only when no quest matches it and it is past the completed step.
            // For example, completedStep 2 and StepId 3 is locked unless a quest exists.
            IsUnavailable.Set(quest == null && completedStep < CurrentState.StepId);

			if (IsUnavailable)
			{
				SetUnavailableInfo(user, step);
				return;
			}

		    if (quest != null)
		    {
				_questStateRef = new UserRef<QuestState>(user, quest);
				_isNewQuest = quest.StateId == QuestStateId.New;
            	_questId = quest.QuestId;
				if (_isNewQuest)
				{
					// A new quest is started as soon as the form shows it.
					new StartQuestCmd(_questId).Execute();
				}
				QuestReward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, user.Quests.GetBonuses(user.Quests[_questId], quest)));
		    }

            // The step is finished with its quest already gone, so the form forces the first page
            // and shows the outro.
            var isComplete = (quest == null) && isCompleted;
		    if (isComplete)
		    {
                CurrentState.DisplayFirstPage = true;
		    }

		    if (CurrentState.DisplayFirstPage)
		    {
		        ShowRewards.Set((quest != null) && (QuestReward.Count != 0) && isCompleted);
                ShowLocations.Set(isComplete);
                ShowInfo.Set(true);
                ShowCloseButton.Set(isComplete);
                ShowRadarButton.Set(false);
                ShowDescriptionButton.Set(false);
                // Next leads to the locations page while the step is open. Complete needs a
                // finished step that still has a quest.
                ShowNextButton.Set(!isCompleted);
                ShowCompleteButton.Set(isCompleted && !isComplete);
		    }
		    else
		    {
		        ShowRewards.Set((quest != null) && (QuestReward.Count != 0));
                ShowLocations.Set(true);
			    ShowInfo.Set(false);
                ShowCloseButton.Set(false);
                ShowRadarButton.Set(true);
                ShowDescriptionButton.Set(true);
                ShowNextButton.Set(false);
                ShowCompleteButton.Set(false);
		    }

		    if (ShowLocations)
		    {
				// Only locations with Strength from 1 to 5 are shown.
				ShowAttacking.Set(!IsUnavailable && locationAttack != null
					&& locationAttack.Strength <= 5 && locationAttack.Strength >= 1);
				ShowDefensive.Set(!IsUnavailable && locationDefensive != null
					&& locationDefensive.Strength <= 5 && locationDefensive.Strength >= 1);
				if (ShowAttacking)
                {
                    Attacking.Set(user, locationAttack);
                }
				if (ShowDefensive)
                {
                    Defensive.Set(user, locationDefensive);
                }
		    }

			// These flags are recomputed only when locations are shown; when neither location is
			// shown, the completed text is used.
			var isWithoutAttack = !ShowAttacking && !ShowDefensive;
		    var descriptionKey = isWithoutAttack ? "forms-sideMission-completedQuest" : "forms-sideMission-descriptionText";

            Description.Set(Model.Base.Common.Localization.Localizer.Instance.Localize(descriptionKey));
            MissionText.Set((string)(isComplete ? step.Outro : step.Intro));
		}

		private QuestState GetQuest(UserReadContext user)
		{
			// Returns the first opened quest that has a completion pointing at this story and
			// step, or null.
			return user.Quests.OpenedStates.FirstOrDefault(state => 
				state.Completions != null && state.Completions.Any(completion =>
					completion.RaidLocation != null
					&& completion.RaidLocation.StoryId == CurrentState.StoryId
					&& completion.RaidLocation.StepId == CurrentState.StepId));
		}

		private void SetUnavailableInfo(UserReadContext user, RaidLocationStoryTypeStep step)
		{
			IsUnavailable.Set(true);
			Description.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-sideMission-lockedDescription"));
			ShowLocations.Set(false);
			ShowAttacking.Set(false);
			ShowDefensive.Set(false);

			ShowNextButton.Set(false);
			ShowRadarButton.Set(false);
			ShowDescriptionButton.Set(false);
			ShowCompleteButton.Set(false);
			ShowCloseButton.Set(true);
			ShowInfo.Set(false);
			ShowRewards.Set(false);

			// Step 1 has no previous story step, so the story requirement is shown only from step
			// 2 on.
			if (CurrentState.StepId > 1)
			{
				// Points at the previous step, at one level below this step's start. For example,
				// StepId 3 with StartLevel 10 gives step 2 at level 9.
				StoryItem.Set(step.StartLevel - 1, CurrentState.StoryId, CurrentState.StepId - 1, 0, (string)step.Name);
				IsStoryRequired.Set(true);
			}
			else
			{
				IsStoryRequired.Set(false);
			}
			// A level-up requirement is shown only when the step starts above level 1.
			if (step.StartLevel > 1)
			{
				LevelUpItem.Set(step.StartLevel - 1);
				IsLevelUpRequired.Set(true);
			}
			else
			{
				IsLevelUpRequired.Set(false);
			}

			AttackingReward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, step.AttackingLocationBonus));
			DefensiveReward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, step.DefensiveLocationBonus));
		}

        public void OnDescription()
        {
            CurrentState.DisplayFirstPage = true;
            MarkAsDirty();
        }

        public void OnRadar()
        {
			AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State
			{
				TabToOpen = RadarContext.Tab.RaidLocations,
			});
        }

        public void OnNext()
        {
            CurrentState.DisplayFirstPage = false;
            if (_isNewQuest)
            {
                // Resubscribing lets Subscribe rework the subscriptions, because for a new quest
                // it had stopped at the first-page subscription.
                MarkAsDirtyAndResubscribe();
            }
            else
            {
                MarkAsDirty();
            }
        }

        public void OnComplete()
        {
			// Does nothing when Refresh found no quest for this step.
			if (_questStateRef.IsNull)
				return;
			if (_isNewQuest)
			{
				// A new quest is started before it is closed, and the close runs only if the start
				// succeeds.
				new StartQuestCmd(_questId).IfOk(cmd => Close(_questStateRef)).Execute();
			}
			else
			{
		        Close(_questStateRef);
			}
		}

        public void OnClose()
		{
			// Drops earlier side mission forms from the history, so going back lands on a
			// different form.
			while(AppViewModel.Forms.PreviousForm.Type == FormType.SideMissionForm)
				AppViewModel.Forms.RemovePreviousSync();
			AppViewModel.Forms.OpenPrevious();
		}

		private static void Close(UserRef<QuestState> stateRef)
		{
			new CloseQuestCmd(stateRef, null).IfOk(cmd => AppViewModel.Forms.Close()).Execute();
		}

		public static void Open()
		{
			int storyId;
			int stepId;

			// The user read scope is disposed before the form opens; nothing opens when no story
			// can be found.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
		        if (!GetCurrentStory(user, out storyId, out stepId))
		        {
		            return;
		        }
			}

			AppViewModel.Forms.Open(FormType.SideMissionForm, new State {StoryId = storyId, StepId = stepId});
		}

		public static bool GetCurrentStory(UserReadContext user, out int storyId, out int stepId)
		{
		    // Defaults are story 1, step 0. They are kept when no current story exists and no step
		    // is completed.
		    storyId = 1;
		    stepId = 0;

		    var questState = user.Quests.RaidStoryState;
		    if (questState == null)
		    {
		        // With no raid story quest, the current raid story and its completed step are
		        // used.
		        var story = user.Raids.GetCurrentStory();
                if (story != null)
                {
                    storyId = story.StoryId;
                }
		        stepId = user.Raids.GetCompletedStep(storyId);
		        return true;
		    }

			// Otherwise the quest's first completion that points at a raid location is used; the
			// method returns false if there is none or its ids are missing.
			var completion = questState.Completions.FirstOrDefault(
				completion1 => completion1.RaidLocation != null);

		    if (completion == null)
		    {
		        return false;
		    }
            var raidLocation = completion.RaidLocation;

            if (!raidLocation.StoryId.HasValue || !raidLocation.StepId.HasValue)
                return false;

            storyId = raidLocation.StoryId.Value;
            stepId = raidLocation.StepId.Value;
		    return true;
		}
	}
}
