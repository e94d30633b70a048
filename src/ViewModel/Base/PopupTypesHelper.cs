/*
 * Groups the five global map menu popup types (location, raid location, sector, tower and unit)
 * into one shared static array that other code can check a popup type against.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base
{
    public static class PopupTypesHelper
    {
        public static readonly PopupType[] GlobalMapPopupTypes = new PopupType[] { PopupType.GlobalMapLocationMenuPopup, PopupType.GlobalMapRaidLocationMenuPopup, PopupType.GlobalMapSectorMenuPopup,
            PopupType.GlobalMapTowerMenuPopup, PopupType.GlobalMapUnitMenuPopup };
    }
}
