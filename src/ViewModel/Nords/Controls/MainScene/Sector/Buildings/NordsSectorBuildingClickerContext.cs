/*
 * Adds a load bar for a building's local storage to the sector building clicker. UpdateDetails
 * subscribes to the normalized tick only for titanium or uranium clickers. Each tick refreshes the
 * bar while the building is visible, and drops the subscription once the building is neither
 * visible nor in progress. The bar is also refreshed whenever the base properties refresh.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.ViewModel.Nords.Controls.MainScene.Sector.Buildings
{
	public class NordsSectorBuildingClickerContext : SectorBuildingClickerContext
	{
		public readonly FloatProperty ClickerLoadProgress = new FloatProperty();

		public NordsSectorBuildingClickerContext() { }

		private bool NeedSubscribeNormalized(UserReadContext user, SceneObject so)
		{
			var result = GetClickerIconIndex(so);
			if (result == ClickerType.None)
				return false;
			// Only these two clicker types need per-tick storage updates.
			return result == ClickerType.ResourceTitanimum || result == ClickerType.ResourceUranium;
		}

		/// <summary>
		/// Stops the per-tick refresh when this context is disabled.
		/// </summary>
		protected override void OnDisabled()
		{
			Subscriber.DisableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			base.RefreshOnNormalized(user);
			var so = _building.Get(user);
			if (so == null)
				return;
			if (so.BuildingInfo.LocalStorage == null)
				return;
			var visible = GetResourceBuildingsVisible(user, so);
			// A hidden building that is still in progress keeps its subscription, so it can resume
			// once it becomes visible.
			if (!visible && !so.InProgress)
			{
				Subscriber.DisableOnNormalized();
				return;
			}
			if(visible)
				RefreshStorageProgress(so);
		}

		protected override void UpdateDetails(UserReadContext user, SceneObject so)
		{
			base.UpdateDetails(user, so);
			if (NeedSubscribeNormalized(user, so))
				Subscriber.EnableOnNormalized(user);
		}

		private void RefreshStorageProgress(SceneObject so)
		{
			var buildingLevelInfo = BuildingInfoHelper.GetBuildingLevelInfo(so);
			// If any of this info is missing, the bar keeps its last value.
			if (buildingLevelInfo == null || so.BuildingInfo.LocalStorage == null || buildingLevelInfo.LocalStorageLimit == null)
				return;
			// The fill ratio is the stored amount over the level's storage limit, both read with
			// GetAny. The division happens before the float cast.
			ClickerLoadProgress.Set((float)(so.BuildingInfo.LocalStorage.GetAny() / buildingLevelInfo.LocalStorageLimit.GetAny()));
		}

		protected override void RefreshProperties(SceneObject so)
		{
			base.RefreshProperties(so);
			RefreshStorageProgress(so);
		}
	}
}
