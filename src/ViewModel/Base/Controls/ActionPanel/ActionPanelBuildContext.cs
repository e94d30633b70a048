/*
 * Feeds the action panel's build button with worker and construction state. On each normalized
 * refresh it counts busy and enabled workers, picks the construction that will finish soonest, and
 * publishes its progress, remaining time and whether it can be finished for free. Initialize sizes
 * the item list to one entry per worker. RefreshFake sets fixed values without reading any user
 * state.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.ActionPanel.Items;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelBuildContext : RefreshableContext
	{
		public readonly StringProperty BuildBadge = new StringProperty();

		public readonly FloatProperty BuildProgress = new FloatProperty();

		public readonly BoolProperty InProgress = new BoolProperty();

		public readonly BoolProperty HasFreeBoost = new BoolProperty();

		public readonly StringProperty Time = new StringProperty();

		public readonly Collection<ActionPanelBuildItemContext> Items = new Collection<ActionPanelBuildItemContext>();

		protected override void Initialize(UserReadContext user)
		{
			int length = user.Workers.Workers.Length;
			Items.SetByIndex(length);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized();
		}

		private SceneObject GetBuildingInProgress(UserReadContext user, out float progressValue)
		{
			progressValue = 0f;
			// Keeps only buildings that are in progress and have both a progress value and a
			// remaining time, then takes the one with the least time left. When none qualify, the
			// result is null and progressValue stays 0.
			SceneObject buildingObject = (from w in user.Workers.Workers
				where w.BuildingObject != null && w.BuildingObject.ConstructionInfo.IsInProgress && w.BuildingObject.ConstructionInfo.Progress.HasValue && w.BuildingObject.ConstructionInfo.LeftTime.HasValue
				orderby w.BuildingObject.ConstructionInfo.LeftTime.Value
				select w.BuildingObject).FirstOrDefault();
			if (buildingObject != null && buildingObject.ConstructionInfo.Progress.HasValue)
			{
				progressValue = buildingObject.ConstructionInfo.Progress.Value;
			}
			return buildingObject;
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// Disabled workers are left out of the denominator, so 2 busy workers out of 4
			// non-disabled ones give the badge "2/4".
			int busyCount = user.Workers.Workers.Count((WorkerInfo info) => info.State == WorkerState.Busy);
			int enabledCount = user.Workers.Workers.Count((WorkerInfo info) => info.State != WorkerState.Disabled);
			BuildBadge.Set($"{busyCount}/{enabledCount}");
			if (busyCount > 0)
			{
				float progressValue;
				SceneObject buildingInProgress = GetBuildingInProgress(user, out progressValue);
				// Progress is taken as a percentage and scaled to 0..1, so 35 becomes 0.35.
				BuildProgress.Set(progressValue / 100f);
				InProgress.Set(value: true);
				if (buildingInProgress != null)
				{
					TimeSpan? leftTime = buildingInProgress.ConstructionInfo.LeftTime;
					// Remaining times of one second or less show as an empty string.
					Time.Set((leftTime.HasValue && leftTime.Value.TotalSeconds > 1.0) ? FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.ThreeValues) : string.Empty);
					Resources instantObjectBoostPrice = user.Shop.GetInstantObjectBoostPrice(buildingInProgress);
					// The boost counts as free when there is no price or the price costs zero
					// gold.
					HasFreeBoost.Set(instantObjectBoostPrice == null || instantObjectBoostPrice.GoldMoney == 0u);
				}
				else
				{
					// Workers are busy but no construction qualifies, so the panel shows nothing
					// in progress. BuildProgress was already set to 0 above.
					Time.Set(string.Empty);
					HasFreeBoost.Set(value: false);
					InProgress.Set(value: false);
				}
			}
			else
			{
				Time.Set(string.Empty);
				BuildProgress.Set(0f);
				HasFreeBoost.Set(value: false);
				InProgress.Set(value: false);
			}
		}

		protected override void RefreshFake()
		{
			BuildBadge.Set("2/4");
			BuildProgress.Set(0.2f);
			Time.Set("12м. 33с.");
			HasFreeBoost.Set(value: true);
			// Four items, to match the "2/4" badge.
			Items.SetByIndex(4);
			InProgress.Set(value: true);
		}
	}
}
