/*
 * Picks an icon for a black market pack, numbered 0 to 2: one building upgrade and two technology
 * upgrade variants.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    //#######################################################################
    public enum BlackMarketPackIconType {
        UpgradeBuilding = 0,
        UpgradeTechnology1,
        UpgradeTechnology2
    }


    //#######################################################################
}
