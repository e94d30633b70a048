using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.Views.NGUI.Controls.MainScene.Sector.Building
{
    /// <summary>
    /// Устновщик состояния вида здания.
    /// </summary>
    public interface IBuildingAnimationStateSetter
    {
        /// <summary>
        /// Установить состояние здания.
        /// </summary>
        /// <param name="state"></param>
        void SetState(SectorBuildingInfoContext.BuildingState state);

        /// <summary>
        /// Установить отложенное состояние состояние здания.
        /// Это значит только то, что состояние будет включено в том момент, когда будет
        /// включена данная кнопка.
        /// </summary>
        /// <param name="state"></param>
        void SetStateDeferred(SectorBuildingInfoContext.BuildingState state);
    }
}
