/*
 * Numbers black market categories with explicit values; the values are not contiguous, and one
 * value is shared by two names.
 */
namespace Assets.ViewModel.Base.Forms.BlackMarket {
    public enum Categories {
        UpgradeItems = 0,
        VipItems = 1,
        InventoryKeys = 2,
        Teleports = 3,
        GemChests = 4,
        GemRemovals = 5,
        Skins = 6,
        SpecialItems = 7,
        ProtoCrystals = 8,
        Artefacts = 9,
        Boosts = 10,
        MiscItems = 11,
        Hospital = 12,
        ResourceAcceleration = 13,
        UraniumKits = 14,
        TitaniteKits = 15,
        MoneyKits = 16,
        
        StrategyTroops = 17,
        AttackingTroops = 18,
        DefensiveTroops = 19,

        ActiveItems = 20,

        // Items Categories
        Unitsitems = 21,
        SectorItems = 22,
        ResourceItems = 23,
        /// <summary>
        /// This has the same value, 21, as Unitsitems, so the two names are one value, and ToString
        /// returns only one of them.
        /// </summary>
        UnitsBoost = 21,
        ReturnArmyItem = 24,
        CancelUnit = 25,
        /// <summary>
        /// 26 is skipped here, and later values jump from 29 to 38, leaving 30 to 37, 40 and 42
        /// unnamed.
        /// </summary>
        ConsumptionBoosts = 27,
        UnitsAutoHideItem = 28,

        ArmyPowerBoosts = 29, 

        ResetDailyItem = 38,
        NewLocationsItem = 39,
        BlueLightItem = 41,
        ConstructionItems = 43,
    }
}
