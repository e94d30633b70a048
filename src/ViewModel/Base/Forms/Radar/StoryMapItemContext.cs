/*
 * View model for one node on the story map, either a level-up node set by level alone or a story
 * step node set with story, step, index and name. Refresh stores a MapItemState as an int. Story
 * nodes compare their step with the user's current story step and take separate attacking and
 * defensive states from that step's raid locations. Level nodes compare their level with the
 * highest won level. Subscribe limits refreshes to location and quest changes for this node's
 * story step. OnClick opens the side mission form for story nodes and the level-up popup, carrying
 * the stored state, for level nodes.
 */
namespace Assets.ViewModel.Base.Forms.Radar
{
	using System.Collections.Generic;
	using System.Linq;

	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.Model.Base.Gameplay.Raids.Data;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Forms.SideMissions;
	using Assets.ViewModel.Base.Popups;

	public class StoryMapItemContext : RefreshableContext
	{
		/// <summary>
		/// Starts at 2, the Unavailable value of MapItemState, until the first Refresh.
		/// </summary>
		public readonly IntProperty State = new IntProperty(2);
		public readonly IntProperty Level = new IntProperty();
		public readonly BoolProperty IsStory = new BoolProperty();
		public readonly BoolProperty AllLocationsClosed = new BoolProperty();
		public readonly IntProperty Index = new IntProperty();

		public readonly IntProperty AttackingStateId = new IntProperty();
		public readonly IntProperty DefensiveStateId = new IntProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty StoryMissionName = new StringProperty();
		public readonly IntProperty StoryLevel = new IntProperty();
		public readonly BoolProperty AttckingClosed = new BoolProperty();
		public readonly BoolProperty DefensiveClosed = new BoolProperty();

		public int StoryId { get; private set; }

		public int StepId { get; private set; }

		/// <summary>
		/// The values 0, 1 and 2 are what State, AttackingStateId and DefensiveStateId hold; the
		/// level branch of Refresh writes them as literals rather than enum casts.
		/// </summary>
		public enum MapItemState
		{
			Closed,
			Opened,
			Unavailable
		}

		/// <summary>
		/// Sets a level-up node; Index mirrors the level and IsStory is not touched, so Refresh
		/// takes the level branch unless the story overload was called on this instance.
		/// </summary>
		public StoryMapItemContext Set(int level)
		{
			this.Level.Set(level);
			this.Index.Set(level);
			return this;
		}

		/// <summary>
		/// The title joins the localized quest label with the index, so index 3 gives the label
		/// followed by " 3".
		/// </summary>
		public StoryMapItemContext Set(int level, int storyId, int stepId, int index, string name)
		{
			this.Level.Set(level);
			this.StoryId = storyId;
			this.StepId = stepId;
			this.IsStory.Set(true);
			this.Index.Set(index);
			this.Title.Set(string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-storyMap-sagaQuest"), index));
			this.StoryMissionName.Set(name);
			return this;
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Matches the same story and step pair that Refresh selects, so changes to other
			// locations do not refresh this node.
			base.Subscriber.Enable<RaidLocation>(user.Raids.LocationChanged, (RaidLocation location) => location.StoryInfo != null && location.StoryInfo.StoryId == this.StoryId && location.StoryInfo.StepId == this.StepId);
			// This passes quest state changes when a completion points at this node's step, which
			// matches the location filter above.
			base.Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged, (QuestState state) => state.Completions.FirstOrDefault(completion => completion.RaidLocation != null && completion.RaidLocation.StoryId == this.StoryId && completion.RaidLocation.StepId == this.StepId) != null);
		}

		protected override void Refresh(UserReadContext user)
		{
			int maxWonLevel = user.Raids.MaxWonLevel;
			IEnumerable<RaidLocation> locations = user.Raids.Locations;
			if (this.IsStory)
			{
				StoryMapItemContext.MapItemState mapItemState = StoryMapItemContext.GetMapItemState(user, this.StepId);
				this.State.Set((int)mapItemState);
				// StoryLevel shows the step id, not the Level property.
				this.StoryLevel.Set(this.StepId);
				// A null location list becomes a null storyRaids, which GetStoryLocationsState
				// turns into Unavailable for both kinds.
				List<RaidLocation> storyRaids = (locations != null) ? locations.Where((RaidLocation location) => location.StoryInfo != null && location.StoryInfo.StoryId == this.StoryId && location.StoryInfo.StepId == this.StepId).ToList<RaidLocation>() : null;
				StoryMapItemContext.MapItemState attackingState = StoryMapItemContext.GetStoryLocationsState(mapItemState, storyRaids, RaidLocationKindId.Attacking);
				StoryMapItemContext.MapItemState defensiveState = StoryMapItemContext.GetStoryLocationsState(mapItemState, storyRaids, RaidLocationKindId.Defensive);
				this.AttackingStateId.Set((int)attackingState);
				this.DefensiveStateId.Set((int)defensiveState);
				this.AttckingClosed.Set(attackingState == StoryMapItemContext.MapItemState.Closed);
				this.DefensiveClosed.Set(defensiveState == StoryMapItemContext.MapItemState.Closed);
				// Combines the two flags set just above, so it is true only when neither kind has
				// an open location.
				this.AllLocationsClosed.Set(this.AttckingClosed && this.DefensiveClosed);
				return;
			}
			// Levels already won are Closed. Example: with maxWonLevel 5, level 5 is Closed, level
			// 6 is Opened only if some location has level 6, and level 7 onward is Unavailable.
			if (this.Level <= maxWonLevel)
			{
				this.State.Set(0);
				return;
			}
			// Opens only the level directly after the highest won one, and only when a location of
			// that level exists.
			if (locations != null && locations.FirstOrDefault((RaidLocation location) => location.Level == this.Level) != null && this.Level == maxWonLevel + 1)
			{
				this.State.Set(1);
				return;
			}
			this.State.Set(2);
		}

		public void OnClick()
		{
			// Reads the state stored by the last Refresh; it is passed to the level-up popup.
			StoryMapItemContext.MapItemState mapItemState = (StoryMapItemContext.MapItemState)this.State.Value;
			if (this.IsStory)
			{
				AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State
				{
					StoryId = this.StoryId,
					StepId = this.StepId,
					DisplayFirstPage = true
				});
				return;
			}
			AppViewModel.Popups.Open(PopupType.LevelUpMissionPopup, new LevelUpMissionContext.State
			{
				Level = this.Level,
				ItemState = mapItemState
			});
		}

		/// <summary>
		/// Compares only the step id with the user's current story step. Earlier steps are Closed
		/// and later ones Unavailable. The current step is Closed only when the stored
		/// CompletedStep equals it. Example: current step 4 with CompletedStep 4 makes step 4
		/// Closed, and with CompletedStep 3 makes it Opened.
		/// </summary>
		private static StoryMapItemContext.MapItemState GetMapItemState(UserReadContext user, int stepId)
		{
			int currentStoryId;
			int currentStepId;
			bool stepCompleted = false;
			UserStoryInfo userStoryInfo;
			if (SideMissionContext.GetCurrentStory(user, out currentStoryId, out currentStepId) && user.Raids.StoryData != null && user.Raids.StoryData.StoryInfoById.TryGetValue(currentStoryId, out userStoryInfo))
			{
				stepCompleted = (userStoryInfo.CompletedStep == currentStepId);
			}
			if (stepId < currentStepId)
			{
				return StoryMapItemContext.MapItemState.Closed;
			}
			if (stepId != currentStepId)
			{
				return StoryMapItemContext.MapItemState.Unavailable;
			}
			if (stepCompleted)
			{
				return StoryMapItemContext.MapItemState.Closed;
			}
			return StoryMapItemContext.MapItemState.Opened;
		}

		/// <summary>
		/// An Unavailable step or missing location data gives Unavailable. Otherwise one open
		/// location of the requested kind gives Opened, even when the step itself is Closed. No
		/// open location of that kind, including an empty list, gives Closed.
		/// </summary>
		public static StoryMapItemContext.MapItemState GetStoryLocationsState(StoryMapItemContext.MapItemState stepState, IEnumerable<RaidLocation> storyRaids, RaidLocationKindId kindId)
		{
			if (stepState == StoryMapItemContext.MapItemState.Unavailable || storyRaids == null)
			{
				return StoryMapItemContext.MapItemState.Unavailable;
			}
			foreach (RaidLocation location in storyRaids)
			{
				if (location.KindId == kindId && !location.Closed)
				{
					return StoryMapItemContext.MapItemState.Opened;
				}
			}
			return StoryMapItemContext.MapItemState.Closed;
		}
	}
}
