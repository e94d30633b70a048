/*
 * Effect kinds numbered implicitly, from None at 0 to MoneyConsumptionReduce at 16.
 */
namespace Assets.Model.Base.Gameplay.Effects

{
    public enum EffectTypeId

    {

        None,



        /// <summary>
        /// Inserting a member anywhere shifts every later value by one; an entry added just above
        /// this line would move UserFullProtection from 1 to 2.
        /// </summary>
        UserFullProtection,

        UserProtectionIntelligence,

        UserAutoMoveTroopsBunker,

        UserTroopsSpeedBonus,

        UserCaravanSpeedBonus,



        LocationMineBoost,

        LocationFullProtection,



        UserAttackPowerBonus,

        UserDefensePowerBonus,

        SectorDefensePowerBonus,



        AutoClickerResources,



        CapacityCaravans,

        UraniumMiningBoost,

        TitaniteMiningBoost,

        MoneyMiningBoost,

        MoneyConsumptionReduce,

    }

}
