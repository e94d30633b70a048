/*
 * Chooses which info context a sector slot uses and creates it. GetCurrentNeededContextType maps
 * slot kinds to a context type. For decor and standard slots it also looks at the building
 * standing on the slot. CreateNewContext then builds the Nords context for that type, and anything
 * unmatched goes to the base class.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.ViewModel.Nords.Controls.MainScene.Sector.Buildings
{
	public class NordsSectorBuildingContext : SectorBuildingContext
	{
		protected override SectorBuildingContextType GetCurrentNeededContextType(UserReadContext user, SlotInfo slot)
		{
			// Without a slot there is nothing to inspect, so the default context is used.
			if (slot == null)
				return SectorBuildingContextType.Default;

			var building = user.Sector.GetBuildingOnSlot(slot.Id);
			switch (slot.KindId)
			{
				case SlotKindId.UraniumPreparationFactory:
				case SlotKindId.DragonHatchery:
					return SectorBuildingContextType.Upgradeable;
				case SlotKindId.Gate:
				case SlotKindId.Hospital:
				case SlotKindId.CommandCenter:
				case SlotKindId.Bunker:
				case SlotKindId.Radar:
					return SectorBuildingContextType.WithSpecialClicker;
				case SlotKindId.Decor:
				case SlotKindId.Standard:
				if (building != null)
				{
					// Type ids from Robot1 to Robot23 inclusive get the ordinary clicker, which
					// relies on those ids being ordered in that range.
					if (building.TypeId >= BuildingTypeId.BuildingIdRobot1 && building.TypeId <= BuildingTypeId.BuildingIdRobot23)
						return SectorBuildingContextType.WithClicker;
					// A hospital or bunker built on a standard or decor slot gets the special
					// clicker, like its dedicated slot kind.
					switch (building.TypeId)
					{
						case BuildingTypeId.BuildingIdHospital:
							return SectorBuildingContextType.WithSpecialClicker;
						case BuildingTypeId.BuildingIdBunker:
							return SectorBuildingContextType.WithSpecialClicker;
					}
				}
					// An empty slot or any other building falls back to the base choice.
					return base.GetCurrentNeededContextType(user, slot);
				default:
					return base.GetCurrentNeededContextType(user, slot);
			}
		}

		protected override SectorBuildingInfoContext CreateNewContext()
		{
			// Each Nords-specific type returned above needs a case here, otherwise the base
			// context is created instead.
			switch (ContextType)
			{
				case SectorBuildingContextType.Upgradeable:
					return new NordsSectorBuildingUpgradeableContext();
				case SectorBuildingContextType.WithClicker:
					return new NordsSectorBuildingClickerContext();
				case SectorBuildingContextType.WithSpecialClicker:
				return new NordsSectorBuildingSpecialClickerContext();
				default:
					return base.CreateNewContext();
			}
		}
	}
}
