/*
 * Technology identifiers, each with an explicit number from 1050 to 1101; 1067 and 1077 are
 * unused. Because every value is explicit, the declaration order, which does not follow the
 * numbers, has no effect on them, and members can be moved or inserted without renumbering the
 * others.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes

{
    public enum TechnologyTypeId

    {

        /// <summary>
        /// No member is 0, so default(TechnologyTypeId) names no technology.
        /// </summary>
        CommandCenter = 1050,

        Parade = 1051,

        TradeGate = 1052,

        TransportService = 1053,

        ChamberOfCommerce = 1054,

        FinancialCorporation = 1055,

        MetallurgicalComplex = 1056,

        UraniumPreparationFactory = 1057,

        Barracks = 1058,

        CyberDog = 1059,

        Quarters = 1060,

        Fury = 1061,

        MotorizedInfantryFactory = 1062,

        /// <summary>
        /// Scorpio, at 1078, is listed between 1062 and 1063; a member's place in the list does not
        /// set its value here.
        /// </summary>
        Scorpio = 1078,

        ArmouredUnitsFactory = 1063,

        TacticalMissilesTroopsFactory = 1064,

        Elephant = 1079,

        ArtillerySystemsCenter = 1065,

        Vulcano = 1068,

        ArtillerySystemsCenterAdv = 1066,

        Mars = 1069,

        EmbrasureSystems = 1072,

        EmbrasureSystems2 = 1073,

        EmbrasureSystems3 = 1074,

        EmbrasureSystems4 = 1075,

        /// <summary>
        /// The EmbrasureSystems run is not contiguous: 1072 to 1075, then 1089 and 1100.
        /// </summary>
        EmbrasureSystems5 = 1089,

        EmbrasureSystems6 = 1100,

        Airbase = 1076,

        AerospaceComplex = 1070,

        PhotonCesar = 1071,

        Nike = 1080,

        DefensiveTroops1 = 1081,

        DefensiveTroops2 = 1082,

        DefensiveTroops3 = 1083,

        DefensiveTroops4 = 1084,

        SpecialForcesTroops1 = 1085,

        SpecialForcesTroops2 = 1086,

        SpecialForcesTroops3 = 1087,

        SpecialForcesTroops4 = 1088,

        IncubatorTroops1 = 1090,

        IncubatorTroops2 = 1091,

        IncubatorTroops3 = 1092,

        IncubatorTroops4 = 1093,

        EarlyIncubatorTroops1 = 1094,

        EarlyIncubatorTroops2 = 1095,

        EarlyIncubatorTroops3 = 1096,

        EarlyIncubatorTroops4 = 1097,

        NumberOfArmies = 1098,

        ArmySize = 1099,

        TechIdDynamicMinesMiningSpeed = 1101

    }

}
