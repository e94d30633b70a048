/*
 * Has pack types: the building upgrade is 0 and the two technology upgrades are 100 and 101.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public enum BlackMarketPackType
    {
        UpgradeBuilding = 0,
        UpgradeTechnology1 = 100,
        UpgradeTechnology2 = 101
    }
}
