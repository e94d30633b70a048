/*
 * Bonuses that are not items, numbered 0 to 6 from VipActivation2Days, so a default value reads as
 * VipActivation2Days.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data

{
    public enum NonItemBonus

    {



        VipActivation2Days = 0,

        Money3Days25PercentProductionBoost,

        Titanium3Days25PercentProductionBoost,

        Uranium3Days25PercentProductionBoost,

        Protection,

        TroopsAutoHideToBunker,

        ConstructionWorker

    }

}
