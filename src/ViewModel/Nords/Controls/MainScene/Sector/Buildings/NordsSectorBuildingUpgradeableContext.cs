/*
 * Opens building info for upgradeable slots. A dragon hatchery slot shows the airbase building
 * type, and a uranium preparation factory slot shows its factory type. Both go with the slot id to
 * the building info form. All other slot kinds use the base behavior.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Nords.Controls.MainScene.Sector.Buildings
{
	internal class NordsSectorBuildingUpgradeableContext : SectorBuildingUpgradeableContext
	{
		public NordsSectorBuildingUpgradeableContext() { }

		protected override void OpenSlotInfo()
		{
			switch (_slot.KindId)
			{
				case SlotKindId.DragonHatchery:
					// The hatchery slot maps to the airbase building type.
					var hatcheryType = StaticData.GetObjectType(BuildingTypeId.BuildingIdAirbase);
					AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(hatcheryType, _slot.Id));
					return;
				case SlotKindId.UraniumPreparationFactory:
					var factoryType = StaticData.GetObjectType(BuildingTypeId.BuildingIdUraniumPreparationFactory);
					AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(factoryType, _slot.Id));
					return;
				default:
					base.OpenSlotInfo();
					return;
			}
		}
	}
}
