using Assets.Views.Base.Common.Animations;

using System;


namespace Assets.Views.NGUI.Controls {
    /*===========================================================================*/
    [Serializable]
    public class BuildingStateKey : StateKey<ViewModel.Base.Controls.MainScene.Sector.Buildings.SectorBuildingInfoContext.BuildingState> {}
}
