/*
 * Fills the special clicker shown over key buildings: whether the clickable icon shows, which icon
 * it uses, and an optional counter with its own icon and value. UpdateClickers dispatches on
 * CurrentType to one helper per building kind. Each helper sets the visibility and counter fields.
 * Both icon indexes are then set from the type, and only the hospital can shift the counter icon.
 * OnHospitalClick and OnResearchCenterClick open the matching forms.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.ViewModel.Nords.Controls.MainScene.Sector.Buildings
{
	internal class NordsSectorBuildingSpecialClickerContext : SectorBuildingSpecialClickerContext
	{
		public readonly BoolProperty ClickerVisibility = new BoolProperty();

		public readonly IntProperty ClickerIconIndex = new IntProperty();
		
		public readonly IntProperty CounterIconIndex = new IntProperty();

		public readonly LongProperty CounterIndicatorValue = new LongProperty();

		public readonly BoolProperty CounterIndicatorVisibility = new BoolProperty();

		public NordsSectorBuildingSpecialClickerContext() { }

		protected override void UpdateClickers(UserReadContext user, SceneObject so)
		{
			// The counter icon defaults to the type's own index. Only the hospital branch replaces
			// it.
			var counterIconExtension = (int)CurrentType;
			switch (CurrentType)
			{
				case SpecialClickerType.ResearchCenter:
					UpdateResearchCenterClicker(user);
					break;
				case SpecialClickerType.Hospital:
					counterIconExtension = UpdateHospitalClicker(user);
					break;
				case SpecialClickerType.CommandCenter:
					UpdateCommandCenterClicker(user);
					break;
				case SpecialClickerType.Bunker:
					UpdateBunkerClicker(user);
					break;
				case SpecialClickerType.Gate:
					UpdateGateClicker(user);
					break;
				case SpecialClickerType.Radar:
					UpdateRadarClicker(user, so);
					break;
				case SpecialClickerType.LogisticCenter:
					UpdateLogisticCenterClicker(user);
					break;
				default:
					// A type without a clicker here clears one left from the slot's previous building.
					ClickerVisibility.Set(false);
					break;
			}
			// Set for every type, including the default branch.
			ClickerIconIndex.Set((int)CurrentType);
			CounterIconIndex.Set(counterIconExtension);
		}

		private void UpdateLogisticCenterClicker(UserReadContext user)
		{
			SetLogisticCenterClicker(user);
			// Runs after SetLogisticCenterClicker. The clicker shows when any of the gift or
			// connection flags is set.
			ClickerVisibility.Set(GiftsToSendVisiility.Value || FreeGiftsVisiility.Value || FBNotDisconnected.Value);
			CounterIndicatorVisibility.Set(false);
		}

		private void UpdateResearchCenterClicker(UserReadContext user)
		{
			// Shown only while no technology is being researched and some technology is still left
			// to research.
			ClickerVisibility.Set(!user.Technologies.CheckTechnologyInProgress() && !user.Technologies.AllTechnologiesResearched);
			CounterIndicatorVisibility.Set(false);
		}

		private int UpdateHospitalClicker(UserReadContext user)
		{
			var totalLostsCount = user.Troops.GetTotalTroopsLossesCount();
			CounterIndicatorValue.Set(totalLostsCount);
			var garage = user.Troops.FreeLosses != null;
			CounterIndicatorVisibility.Set(totalLostsCount > 0);
			// The counter shows total losses whenever there are any. The clicker needs a
			// FreeLosses list that is present and not empty.
			ClickerVisibility.Set(garage && user.Troops.FreeLosses.Count > 0);
			// With a FreeLosses list, the counter icon uses the index one below the type. Example:
			// type value 4 gives 3.
			return garage ? (int)CurrentType - 1 : (int)CurrentType;
		}

		private void UpdateCommandCenterClicker(UserReadContext user)
		{
			ClickerVisibility.Set(false);
			// The counter adds allied troops in the sector to the capacity of the user's own
			// troops.
			CounterIndicatorValue.Set(user.Units.GetAllyTroopsInSectorAmount() + user.Troops.Get().Capacity());
			CounterIndicatorVisibility.Set(true);
		}

		private void UpdateRadarClicker(UserReadContext user, SceneObject so)
		{
			var raidLocationsCount = 0;
			var minesCount = LocationsHelper.GetMineCount(user);
			// Only the industrial radar shows the counter, and only when raid locations exist or
			// mines are nonzero. Raid locations are counted only in that case.
			var showIndicator = so.TypeId == BuildingTypeId.BuildingIdIndustrialRadar && (user.Raids.Locations != null || minesCount != 0);
			if (showIndicator)
				raidLocationsCount = LocationsHelper.GetRaidLocationsCount(user);
			ClickerVisibility.Set(false);
			// Example: 4 raid locations and 2 mines give 6. For other radars the raid count stays
			// 0, but mines are still added.
			CounterIndicatorValue.Set(raidLocationsCount + minesCount);
			// The counter also waits until the building is built.
			CounterIndicatorVisibility.Set(showIndicator && so.IsBuilt);
		}

		private void UpdateBunkerClicker(UserReadContext user)
		{
			ClickerVisibility.Set(false);
			// The counter shows the number of troops in the bunker and is always visible.
			CounterIndicatorValue.Set(user.Units.GetTroopsInBunkerAmount());
			CounterIndicatorVisibility.Set(true);
		}

		private void UpdateGateClicker(UserReadContext user)
		{
			ClickerVisibility.Set(false);
			// The gate counter shows sector defence, requested with a null argument.
			CounterIndicatorValue.Set(user.Sector.GetSectorDefence(null));
			CounterIndicatorVisibility.Set(true);
		}

		public void OnHospitalClick()
		{
			AppViewModel.Forms.Open(FormType.HospitalForm, null);
		}

		public void OnResearchCenterClick()
		{
			AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State
			{
				TabToOpen = ScientificCenterContext.Tab.TechTree,
			});
		}
	}
}
