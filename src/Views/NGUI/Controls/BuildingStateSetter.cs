using Assets.Views.Base.Common.Animations;


namespace Assets.Views.NGUI.Controls {
    /*===========================================================================*/
    public class BuildingStateSetter : AnimationStateSetter<ViewModel.Base.Controls.MainScene.Sector.Buildings.SectorBuildingInfoContext.BuildingState, BuildingStateKey>, MainScene.Sector.Building.IBuildingAnimationStateSetter {}
}
