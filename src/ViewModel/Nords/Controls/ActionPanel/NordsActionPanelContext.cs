/*
 * Holds the action-panel sub-contexts and sums up the three hero processes (skill research,
 * powdering, upgrading) in one set of hero properties. On each normalized tick it finds, among the
 * running processes, the one with the soonest remaining time. It shows that process's progress and
 * time left, and shows a free boost if any of the three has one. If no process qualifies,
 * everything resets to defaults. Both paths end in SetProperties, which also recomputes the hero
 * badge and the research badge.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.ActionPanel;

namespace Assets.ViewModel.Nords.Controls.ActionPanel
{
	public class NordsActionPanelContext : RefreshableContext
	{
		public readonly ActionPanelBuildContext Build = new ActionPanelBuildContext();
		public readonly ActionPanelResearchContext Research = new ActionPanelResearchContext(2);
		public readonly ActionPanelResearchContext Discovering = new ActionPanelResearchContext(TechProcessType.Discovering);
		public readonly ActionPanelResearchContext Update = new ActionPanelResearchContext(TechProcessType.Update);
		public readonly ActionPanelTrainingContext Training = new ActionPanelTrainingContext();
		public readonly ActionPanelTrackingContext Tracking = new ActionPanelTrackingContext();

		public readonly ActionPanelSkillContext Skill = new ActionPanelSkillContext();
		public readonly ActionPanelInventoryContext Powdering = new ActionPanelInventoryContext(InventoryType.Powdering);
		public readonly ActionPanelInventoryContext Upgrading = new ActionPanelInventoryContext(InventoryType.Upgrading);

		public readonly FloatProperty HeroProgress = new FloatProperty();
		public readonly BoolProperty HeroHasFreeBoost = new BoolProperty();
		public readonly StringProperty HeroTimeLeft = new StringProperty();
		public readonly BoolProperty HeroInProgress = new BoolProperty();

		public readonly StringProperty HeroBadge = new StringProperty();
		public readonly StringProperty ResearchBadge = new StringProperty();

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// Entered only when at least one hero process runs. If no candidate has a left time,
			// control falls through to the defaults.
			if (Skill.InProgress || Powdering.InProgress || Upgrading.InProgress)
			{
				// Folds the three infos pairwise. Example: left times of 5m, none and 3m give
				// skill (5m) after the first compare and upgrading (3m) after the second.
				var comparableItem = CompareLeftTime(Skill.ObjInfo, Powdering.ObjInfo);
				comparableItem = CompareLeftTime(comparableItem, Upgrading.ObjInfo);
				if (comparableItem != null && comparableItem.LeftTime != null)
				{
					// Progress is divided by 100, so 40 becomes 0.4. A missing progress shows 0.
					SetProperties(comparableItem.Progress == null ? 0 : comparableItem.Progress.Value / 100f,
						Skill.HasFreeBoost || Powdering.HasFreeBoost || Upgrading.HasFreeBoost,
						FormatHelper.GetDateTimeString(comparableItem.LeftTime.Value, DateFormatModes.ThreeValues, true), true);
					return;
				}
			}

			// Clears progress, time and flags, but both badges are still recomputed from the
			// sub-contexts.
			SetProperties();
		}

		private string GetResearchBadgeString()
		{
			var counter = 0;
			if (Discovering.InProgress)
				counter++;
			if (Update.InProgress)
				counter++;
			// Always out of 2, counting only Discovering and Update. Example: one running gives
			// "1/2".
			return string.Format("{0}/{1}", counter, 2);
		}

		private void SetProperties(float progress = 0, bool freeBoost = false, string timeLeft = "", bool inProgress = false)
		{
			HeroProgress.Set(progress);
			HeroHasFreeBoost.Set(freeBoost);
			HeroTimeLeft.Set(timeLeft);
			HeroInProgress.Set(inProgress);
			HeroBadge.Set(GetBadgeValue(Skill.InProgress, Powdering.InProgress, Upgrading.InProgress));
			ResearchBadge.Set(GetResearchBadgeString());
		}

		/// <summary>
		/// Returns whichever info has a LeftTime and prefers the smaller one. On a tie the second
		/// wins. Returns null when neither has a LeftTime.
		/// </summary>
		private ConstructionObjInfo CompareLeftTime(ConstructionObjInfo first, ConstructionObjInfo second)
		{
			if (first != null && second != null)
				if (first.LeftTime != null && second.LeftTime != null)
					return first.LeftTime.Value < second.LeftTime.Value ? first : second;
			if (first != null && first.LeftTime != null)
				return first;
			if (second != null && second.LeftTime != null)
				return second;
			return null;
		}

		private string GetBadgeValue(bool first, bool second, bool thirth)
		{
			var counter = 0;

			if (first)
				counter++;
			if (second)
				counter++;
			if (thirth)
				counter++;
			// Example: skill and upgrading running, powdering idle gives "2/3".
			return counter + "/3";
		}
	}
}
