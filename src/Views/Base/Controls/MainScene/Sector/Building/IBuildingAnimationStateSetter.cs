/*
 * Sets a building's SectorBuildingInfoContext.BuildingState either at once through SetState or
 * deferred through SetStateDeferred.
 */
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
	public interface IBuildingAnimationStateSetter
	{
		void SetState(SectorBuildingInfoContext.BuildingState state);

		void SetStateDeferred(SectorBuildingInfoContext.BuildingState state);
	}
}
