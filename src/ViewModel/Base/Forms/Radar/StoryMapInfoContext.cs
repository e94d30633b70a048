/*
 * Summarizes progress on the radar story map as count/total pairs of bindable integers. Refresh
 * sets the level-up pair from the level cap and the highest won level. It then asks
 * SideMissionContext for the current story and step and finds that story's static definition. For
 * each step reached so far, it counts whether the step has no open attacking location and whether
 * it has no open defensive location. If no definition matches the current story, it logs an error
 * and returns after setting only the level-up pair, leaving the story properties at their previous
 * values.
 */
namespace Assets.ViewModel.Base.Forms.Radar
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Dependencies.Logging;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Raids.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Forms.SideMissions;
	using System.Reflection;

	public class StoryMapInfoContext : RefreshableContext
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public readonly IntProperty LevelUpCount = new IntProperty();

		public readonly IntProperty LevelUpTotalCount = new IntProperty();

		public readonly IntProperty StoryAttackingCount = new IntProperty();

		public readonly IntProperty StoryAttackingTotalCount = new IntProperty();

		public readonly IntProperty StoryDefCount = new IntProperty();

		public readonly IntProperty StoryDefTotalCount = new IntProperty();

		protected override void Refresh(UserReadContext user)
		{
			this.LevelUpTotalCount.Set(StaticData.Current.RaidLevelupLocationMaxLevel);
			this.LevelUpCount.Set(user.Raids.MaxWonLevel);
			int defCount = 0;
			int attackingCount = 0;
			int currentStoryId;
			int currentStepId;
			SideMissionContext.GetCurrentStory(user, out currentStoryId, out currentStepId);
			// FirstOrDefault yields null when no static story type has the current story id; the
			// check below stops the refresh in that case.
			RaidLocationStoryType storyType = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault((RaidLocationStoryType type) => type.StoryId == currentStoryId);
			if (storyType == null)
			{
				StoryMapInfoContext.Log.Error("StoryType is null");
				return;
			}
			// Both totals equal the step count because each step is counted at most once for each
			// kind.
			this.StoryAttackingTotalCount.Set(storyType.Steps.Count);
			this.StoryDefTotalCount.Set(storyType.Steps.Count);
			// With no location list, both counts are set to zero while the totals stay at the step
			// count.
			if (user.Raids.Locations != null)
			{
				// Story-less locations are filtered out once, so the per-step query below scans
				// only story locations.
				IList<RaidLocation> storyLocations = user.Raids.Locations.Where((RaidLocation location) => location.StoryInfo != null).ToList();
				// Steps beyond the current step are skipped, so only steps the user has reached
				// can add to the counts.
				foreach (RaidLocationStoryTypeStep step in storyType.Steps.Where((RaidLocationStoryTypeStep h) => h.StepId <= currentStepId))
				{
					RaidLocationStoryTypeStep currentStep = step;
					List<RaidLocation> stepLocations = (from location in storyLocations
						where location.StoryInfo.StoryId == currentStep.StoryId && location.StoryInfo.StepId == currentStep.StepId
						select location).ToList();
					// A step counts as done for a kind when none of its locations of that kind is
					// still open; a step with no such locations also counts. Example: current step
					// 3, steps 1 and 2 with only closed attacking locations, step 3 with one open
					// attacking location gives attackingCount 2.
					if (stepLocations.FirstOrDefault((RaidLocation location) => location.KindId == RaidLocationKindId.Attacking && !location.Closed) == null)
					{
						attackingCount++;
					}
					if (stepLocations.FirstOrDefault((RaidLocation location) => location.KindId == RaidLocationKindId.Defensive && !location.Closed) == null)
					{
						defCount++;
					}
				}
			}
			this.StoryAttackingCount.Set(attackingCount);
			this.StoryDefCount.Set(defCount);
		}
	}
}
