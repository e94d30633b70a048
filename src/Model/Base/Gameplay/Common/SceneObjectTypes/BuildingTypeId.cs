/*
 * Declares numeric building type codes as compile-time constants, three count limits, and static
 * arrays that list the tiered wall, gate, tower, gun turret, missile turret and detector codes by
 * tier. Codes are grouped in separate value ranges but are not declared in value order, so a new
 * code has to be checked against every value here, not just its neighbours. The arrays are filled
 * once, in textual order, when the class is first touched, and the two combined arrays are copies
 * built from the earlier ones with LINQ's Concat and ToArray.
 */
using System.Linq;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes
{
	public static class BuildingTypeId
	{
		/// <summary>
		/// Being const, each value is compiled into the code that uses it, so changing a value
		/// takes effect elsewhere only after that code is rebuilt. Most codes in this run lie from
		/// 100 to 152, with 153 to 155 declared further down.
		/// </summary>
		public const int BuildingIdSenate = 100;
		public const int BuildingIdConsulate = 101;
		public const int BuildingIdUraniumMine = 102;
		public const int BuildingIdUraniumPreparationFactory = 103;
		public const int BuildingIdTitaniumShaft = 104;
		public const int BuildingIdMetallurgicalComplex = 105;
		public const int BuildingIdHousingEstate = 106;
		/// <summary>
		/// 197 sits here beside 106 by name but belongs with 198 and 199 further down, just below
		/// the wall range.
		/// </summary>
		public const int BuildingIdHousingEstateOre = 197;
		public const int BuildingIdFinancialCorporation = 107;
		public const int BuildingIdWarehouse = 108;
		public const int BuildingIdBank = 109;
		public const int BuildingIdCommandCenter = 110;
		public const int BuildingIdParade = 111;
		public const int BuildingIdBarracks = 112;
		public const int BuildingIdQuarters = 113;
		public const int BuildingIdMotorizedInfantryFactory = 114;
		public const int BuildingIdArmouredUnitsFactory = 115;
		public const int BuildingIdArtillerySystemsCenter = 116;
		public const int BuildingIdArtillerySystemsCenterAdv = 117;
		public const int BuildingIdAirbase = 118;
		public const int BuildingIdAerospaceComplex = 119;
		public const int BuildingIdBlackMarket = 120;
		/// <summary>
		/// 600 is out of step with its neighbours; it sits directly below the first flag code, 601.
		/// </summary>
		public const int BuildingIdCyborgLaboratory = 600;
		/// <summary>
		/// Tier codes are not evenly spaced: detectors run 121, 128, 129, 130, 145, gun turrets
		/// 122, 131, 132, 133, 146, and missile turrets 123, 134, 135, 136, 147, so map a tier to a
		/// code through the arrays below, not by adding an offset.
		/// </summary>
		public const int BuildingIdDetectors = 121;
		public const int BuildingIdGunTurrets = 122;
		public const int BuildingIdMissileTurrets = 123;
		public const int BuildingIdTradeGate = 124;
		public const int BuildingIdСhamberOfCommerce = 125;
		public const int BuildingIdTransportService = 126;
		public const int BuildingIdResearchCenter = 127;
		public const int BuildingIdDetectors2 = 128;
		public const int BuildingIdDetectors3 = 129;
		public const int BuildingIdDetectors4 = 130;
		/// <summary>
		/// The fifth tiers take 145, 146 and 147, between 144 and 148, rather than following their
		/// fourth tiers.
		/// </summary>
		public const int BuildingIdDetectors5 = 145;
		public const int BuildingIdGunTurrets2 = 131;
		public const int BuildingIdGunTurrets3 = 132;
		public const int BuildingIdGunTurrets4 = 133;
		public const int BuildingIdGunTurrets5 = 146;
		public const int BuildingIdMissileTurrets2 = 134;
		public const int BuildingIdMissileTurrets3 = 135;
		public const int BuildingIdMissileTurrets4 = 136;
		public const int BuildingIdMissileTurrets5 = 147;
		public const int BuildingIdIndustrialSyndicate = 137;
		public const int BuildingIdIndustrialRadar = 138;
		public const int BuildingIdArsenal = 139;
		public const int BuildingIdTechnologiesStation = 140;
		public const int BuildingIdDefensiveUnits = 141;
		public const int BuildingIdSpecialForcesUnits = 142;
		public const int BuildingIdPlutoniumWarehouse = 143;
		public const int BuildingIdSkillPointCenter = 144;
		/// <summary>
		/// 148 to 152 continue the run after the fifth-tier codes.
		/// </summary>
		public const int BuildingIdIncubator = 148;
		public const int BuildingIdBioreactor = 149;
		public const int BuildingIdBunker = 150;
		public const int BuildingIdGemsLab = 151;
		public const int BuildingIdHospital = 152;
		public const int BuildingIdUraniumOre = 198;
		public const int BuildingIdTitaniumOre = 199;
		/// <summary>
		/// Walls use triples of consecutive codes, wall then tower then gate, from 200. Level 4 has
		/// a second triple, 212 to 214, so 200 + 3 × (level − 1) holds for levels 1 to 4 only:
		/// level 5 starts at 215, not 212.
		/// </summary>
		public const int BuildingIdWallLevel1 = 200;
		public const int BuildingIdWallLevel1Tower = 201;
		public const int BuildingIdWallLevel1Gate = 202;
		public const int BuildingIdWallLevel2 = 203;
		public const int BuildingIdWallLevel2Tower = 204;
		public const int BuildingIdWallLevel2Gate = 205;
		public const int BuildingIdWallLevel3 = 206;
		public const int BuildingIdWallLevel3Tower = 207;
		public const int BuildingIdWallLevel3Gate = 208;
		public const int BuildingIdWallLevel4 = 209;
		public const int BuildingIdWallLevel4Tower = 210;
		public const int BuildingIdWallLevel4Gate = 211;
		public const int BuildingIdWallLevel4Blue = 212;
		public const int BuildingIdWallLevel4TowerBlue = 213;
		public const int BuildingIdWallLevel4GateBlue = 214;
		public const int BuildingIdWallLevel5 = 215;
		public const int BuildingIdWallLevel5Tower = 216;
		public const int BuildingIdWallLevel5Gate = 217;
		/// <summary>
		/// The numbered decor codes run 280 to 317, each equal to 279 plus its suffix, e.g. 038
		/// gives 317.
		/// </summary>
		public const int BuildingIdDecorObject001 = 280;
		public const int BuildingIdDecorObject002 = 281;
		public const int BuildingIdDecorObject003 = 282;
		public const int BuildingIdDecorObject004 = 283;
		public const int BuildingIdDecorObject005 = 284;
		public const int BuildingIdDecorObject006 = 285;
		public const int BuildingIdDecorObject007 = 286;
		public const int BuildingIdDecorObject008 = 287;
		public const int BuildingIdDecorObject009 = 288;
		public const int BuildingIdDecorObject010 = 289;
		public const int BuildingIdDecorObject011 = 290;
		public const int BuildingIdDecorObject012 = 291;
		public const int BuildingIdDecorObject013 = 292;
		public const int BuildingIdDecorObject014 = 293;
		public const int BuildingIdDecorObject015 = 294;
		public const int BuildingIdDecorObject016 = 295;
		public const int BuildingIdDecorObject017 = 296;
		public const int BuildingIdDecorObject018 = 297;
		public const int BuildingIdDecorObject019 = 298;
		public const int BuildingIdDecorObject020 = 299;
		public const int BuildingIdDecorObject021 = 300;
		public const int BuildingIdDecorObject022 = 301;
		public const int BuildingIdDecorObject023 = 302;
		public const int BuildingIdDecorObject024 = 303;
		public const int BuildingIdDecorObject025 = 304;
		public const int BuildingIdDecorObject026 = 305;
		public const int BuildingIdDecorObject027 = 306;
		public const int BuildingIdDecorObject028 = 307;
		public const int BuildingIdDecorObject029 = 308;
		public const int BuildingIdDecorObject030 = 309;
		public const int BuildingIdDecorObject031 = 310;
		public const int BuildingIdDecorObject032 = 311;
		public const int BuildingIdDecorObject033 = 312;
		public const int BuildingIdDecorObject034 = 313;
		public const int BuildingIdDecorObject035 = 314;
		public const int BuildingIdDecorObject036 = 315;
		public const int BuildingIdDecorObject037 = 316;
		public const int BuildingIdDecorObject038 = 317;
		/// <summary>
		/// Codes 405 to 421 form the next run; nothing here uses 318 to 404.
		/// </summary>
		public const int BuildingIdBarrel1 = 405;
		public const int BuildingIdBarrel2 = 406;
		public const int BuildingIdAntiTank = 407;
		public const int BuildingIdLampPost = 408;
		public const int BuildingIdLights = 409;
		public const int BuildingIdProjector = 410;
		public const int BuildingIdTurnpike = 411;
		public const int BuildingIdBox1 = 412;
		public const int BuildingIdBox2 = 413;
		public const int BuildingIdBox3 = 414;
		public const int BuildingIdBarrel3 = 415;
		public const int BuildingIdBarrel4 = 416;
		public const int BuildingId2011May9_Fire = 417;
		public const int BuildingId2011May9_Flag = 418;
		public const int BuildingId2011May9_StatueGold = 419;
		public const int BuildingId2011May9_StatueSilver = 420;
		public const int BuildingId2011May9_Tank = 421;
		/// <summary>
		/// Only 500 and 501 come before 506; 502 to 505 are unused in this class.
		/// </summary>
		public const int BuildingIdRoad01 = 500;
		public const int BuildingIdRoad02 = 501;
		public const int BuildingIdRobot1 = 506;
		public const int BuildingIdRobot2 = 507;
		public const int BuildingIdRobot3 = 508;
		public const int BuildingIdCyborgBarrel = 509;
		public const int BuildingIdRobot21 = 510;
		public const int BuildingIdRobot22 = 511;
		public const int BuildingIdRobot23 = 512;
		/// <summary>
		/// The flag codes run 601 to 638 in declaration order without gaps.
		/// </summary>
		public const int BuildingIdUkraineFlagId = 601;
		public const int BuildingIdBelarusFlagId = 602;
		public const int BuildingIdRussiaFlagId = 603;
		public const int BuildingIdGreatBritainFlagId = 604;
		public const int BuildingIdUsaFlagId = 605;
		public const int BuildingIdCanadaFlagId = 606;
		public const int BuildingIdChinaFlagId = 607;
		public const int BuildingIdConfederationFlagId = 608;
		public const int BuildingIdGermanyFlagId = 609;
		public const int BuildingIdMutantFlagId = 610;
		public const int BuildingIdItalyFlagId = 611;
		public const int BuildingIdSouthKoreaFlagId = 612;
		public const int BuildingIdFranceFlagId = 613;
		public const int BuildingIdJollyRogerFlagId = 614;
		public const int BuildingIdWastelandFlagId = 615;
		public const int BuildingIdSpainFlagId = 616;
		public const int BuildingIdTurkeyFlagId = 617;
		public const int BuildingIdAustraliaFlagId = 618;
		public const int BuildingIdScotlandFlagId = 619;
		public const int BuildingIdNorthernIrelandFlagId = 620;
		public const int BuildingIdKazakhstanFlagId = 621;
		public const int BuildingIdIrishFlagId = 622;
		public const int BuildingIdMexicoFlagId = 623;
		public const int BuildingIdSwedenFlagId = 624;
		public const int BuildingIdAzerbaijanFlagId = 625;
		public const int BuildingIdIndonesiaFlagId = 626;
		public const int BuildingIdGeorgiaFlagId = 627;
		public const int BuildingIdPortugalFlagId = 628;
		public const int BuildingIdFinnishFlagId = 629;
		public const int BuildingIdEgyptFlagId = 630;
		public const int BuildingIdDutchFlagId = 631;
		public const int BuildingIdDenmarkFlagId = 632;
		public const int BuildingIdBulgaryFlagId = 633;
		public const int BuildingIdBrazilFlagId = 634;
		public const int BuildingIdNewZealandFlagId = 635;
		public const int BuildingIdPhilippinesFlagId = 636;
		public const int BuildingIdArmeniaFlagId = 637;
		public const int BuildingIdPolandFlagId = 638;
		/// <summary>
		/// Codes from 700 to 762 come next, with 702, 723 and 748 to 754 left unused here.
		/// </summary>
		public const int BuildingIdSculpture1 = 700;
		public const int BuildingIdSculpture2 = 701;
		public const int BuildingIdSculpture3 = 703;
		public const int BuildingIdDecorSoldier1 = 704;
		public const int BuildingIdDecorSoldier2 = 705;
		public const int BuildingIdGibbet = 706;
		public const int BuildingIdCyborgHell = 707;
		public const int BuildingIdCyborgPumpkin = 708;
		public const int BuildingIdStalker = 709;
		public const int BuildingIdCyberdog = 710;
		public const int BuildingIdDogStuff = 711;
		public const int BuildingIdCar1 = 712;
		public const int BuildingIdCar2 = 713;
		public const int BuildingIdCar3 = 714;
		public const int BuildingIdCar4 = 715;
		public const int BuildingIdWallDecor1 = 716;
		public const int BuildingIdWallDecor2 = 717;
		public const int BuildingIdTowerDecor = 718;
		public const int BuildingIdNY1ChristmasTreeStandard = 719;
		public const int BuildingIdNY2ChristmasTreeRadioactive = 720;
		public const int BuildingIdNY3MajorClaus = 721;
		public const int BuildingIdNY7ChristmasValkyrie1 = 722;
		public const int BuildingIdNY6Yeti = 724;
		public const int BuildingIdNY7ChristmasValkyrie2 = 725;
		public const int BuildingIdNY8Class2GIFTBox = 726;
		public const int BuildingIdNY9AuroraOstentatious = 727;
		public const int BuildingIdNY10Fireworks = 728;
		public const int BuildingIdNY11MemorialFireworks = 729;
		public const int BuildingIdNYSnowman = 730;
		public const int BuildingIdNYDeer = 731;
		public const int BuildingIdNYSledge = 732;
		public const int BuildingIdNYRobot1 = 733;
		public const int BuildingIdNYRobot2 = 734;
		public const int BuildingId2012StValentines1 = 735;
		public const int BuildingId2012StValentines2 = 736;
		public const int BuildingId2012StValentines3 = 737;
		public const int BuildingId2012StValentines4 = 738;
		public const int BuildingId2012Feb23Bomb = 739;
		public const int BuildingId2012Feb23Hologram = 740;
		public const int BuildingId2012Feb23Transformer = 741;
		public const int BuildingId2012Feb23Gun = 742;
		public const int BuildingIdFailureToEmitters = 743;
		public const int BuildingId2013StValentines1 = 744;
		public const int BuildingId2013StValentines2 = 745;
		public const int BuildingId2013StValentines3 = 746;
		public const int BuildingId2013StValentines4 = 747;
		public const int BuildingIdNY14Decor1 = 755;
		public const int BuildingIdNY14Decor2 = 756;
		public const int BuildingIdNY14Decor3 = 757;
		public const int BuildingIdNY14Decor4 = 758;
		public const int BuildingIdNY14Decor5 = 759;
		public const int BuildingIdNY14Decor6 = 760;
		public const int BuildingIdNY14Decor7 = 761;
		public const int BuildingIdNY14Decor8 = 762;
		/// <summary>
		/// 800 to 802 and 850 are the highest codes in the class.
		/// </summary>
		public const int BuildingIdExtractorRig = 800;
		public const int BuildingIdWomanStatue = 801;
		public const int BuildingIdRepairingRobot = 802;
		public const int BuildingIdLogisticsCenter = 850;
		/// <summary>
		/// The building centre, resource mines and alliance depository codes are taken by no other
		/// type.
		/// </summary>
		public const int BuildingCenter = 153;
		/// <summary>
		/// 153, 154 and 155 follow straight on from 152, so 156 is the next unused value after
		/// them.
		/// </summary>
		public const int ResourceMines = 154;
		public const int AllianceDepository = 155;

		/// <summary>
		/// These three values are counts, not building codes: each is below 100, the lowest code
		/// declared here.
		/// </summary>
		public const int MutagenBarrelsLimit = 22;
		public const int RobotLimitCont = 10;
		public const int HeligetRobotLimitCont = 6;

		/// <summary>
		/// Six entries ordered by level, with the level 4 Blue variant at index 4, so index 5 holds
		/// level 5 and the index equals level minus one only up to level 4; the gate and tower
		/// arrays follow the same layout.
		/// </summary>
		public static readonly int[] BuildingIdsWalls = new int[] { BuildingIdWallLevel1, BuildingIdWallLevel2, BuildingIdWallLevel3, BuildingIdWallLevel4, BuildingIdWallLevel4Blue, BuildingIdWallLevel5 };
		public static readonly int[] BuildingIdsGates = new int[] { BuildingIdWallLevel1Gate, BuildingIdWallLevel2Gate, BuildingIdWallLevel3Gate, BuildingIdWallLevel4Gate, BuildingIdWallLevel4GateBlue, BuildingIdWallLevel5Gate };
		/// <summary>
		/// Five entries each, so index i holds tier i + 1 for gun turrets, missile turrets and
		/// detectors alike.
		/// </summary>
		public static readonly int[] BuildingIdsTurrets = new int[] { BuildingIdGunTurrets, BuildingIdGunTurrets2, BuildingIdGunTurrets3, BuildingIdGunTurrets4, BuildingIdGunTurrets5 };
		/// <summary>
		/// readonly fixes only the array reference; elements can still be assigned, and the
		/// combined arrays below copy these values once, so they would not see such a change.
		/// </summary>
		public static readonly int[] BuildingIdsMissileTurrets = new int[] { BuildingIdMissileTurrets, BuildingIdMissileTurrets2, BuildingIdMissileTurrets3, BuildingIdMissileTurrets4, BuildingIdMissileTurrets5 };
		public static readonly int[] BuildingIdsDetectors = new int[] { BuildingIdDetectors, BuildingIdDetectors2, BuildingIdDetectors3, BuildingIdDetectors4, BuildingIdDetectors5 };
		public static readonly int[] BuildingIdsTowers = new int[] { BuildingIdWallLevel1Tower, BuildingIdWallLevel2Tower, BuildingIdWallLevel3Tower, BuildingIdWallLevel4Tower, BuildingIdWallLevel4TowerBlue, BuildingIdWallLevel5Tower };

		/// <summary>
		/// Static field initializers run in textual order, so these two must stay below the arrays
		/// they read; placed above, they would see null and Concat would throw during type
		/// initialization. Gun turret codes come first, then missile turret codes, ten entries in
		/// all.
		/// </summary>
		public static readonly int[] BuildingIdsGunMissileTurrets = BuildingIdsTurrets.Concat(BuildingIdsMissileTurrets).ToArray();
		/// <summary>
		/// Ten entries: the five gun turret codes followed by the five detector codes.
		/// </summary>
		public static readonly int[] BuildingIdsGunTurretsDetectors = BuildingIdsTurrets.Concat(BuildingIdsDetectors).ToArray();
	}
}
