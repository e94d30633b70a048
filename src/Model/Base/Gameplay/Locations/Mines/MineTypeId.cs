/*
 * Mine types whose tens digit groups them by kind: Uranium 1 to 4, Titanite 11 to 14, Money 21 to
 * 24, GoldMoney 31 to 34, Artifact 41 to 44, Biochips 51 to 53 and AvpMoney 61 to 64.
 */
namespace Assets.Model.Base.Gameplay.Locations.Mines

{
    public enum MineTypeId

    {

        /// <summary>
        /// Tiny holds 4, one above Big's 3, even though it is listed first.
        /// </summary>
        UraniumTiny = 4,

        UraniumSmall = 1,

        UraniumMedium = 2,

        UraniumBig = 3,

        TitaniteTiny = 14,

        TitaniteSmall = 11,

        TitaniteMedium = 12,

        TitaniteBig = 13,

        MoneyTiny = 24,

        MoneySmall = 21,

        MoneyMedium = 22,

        MoneyBig = 23,

        GoldMoneyTiny = 34,

        GoldMoneySmall = 31,

        GoldMoneyMedium = 32,

        GoldMoneyBig = 33,

        ArtifactSmall = 41,

        ArtifactMedium = 42,

        ArtifactBig = 43,

        ArtifactHuge = 44,

        BiochipsSmall = 51,

        BiochipsMedium = 52,

        BiochipsBig = 53,

        AvpMoneySmall = 61,

        AvpMoneyMedium = 62,

        AvpMoneyBig = 63,

        AvpMoneyHuge = 64,

        /// <summary>
        /// Dynamic mines start at 1000; DynamicMinesStartingId is 1000 itself, and the dynamic
        /// types run from 1001 to 1006.
        /// </summary>
        DynamicMinesStartingId = 1000,

        MoneyDynamic = 1001,

        TitaniteDynamic = 1002,

        UraniumDynamic = 1003,

        GoldMoneyDynamic = 1004,

        BiochipsDynamic = 1005,

        AvpDynamic = 1006

    }

}
