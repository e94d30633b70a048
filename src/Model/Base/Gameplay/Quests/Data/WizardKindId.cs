/*
 * Numbers the steps of the guided wizard, such as choosing a race, building, hiring, signing
 * agreements and opening battles. Invalid is 0, which is also the enum's default, so an unset
 * value reads as Invalid. Several steps appear more than once under suffixed names, for example
 * BuildBrewery, BuildBrewery2 and BuildBrewerySimple. Each of these has its own number, so code
 * must match the exact member and not a name prefix.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data
{
    public enum WizardKindId
    {
        Invalid = 0,
        ChooseRace = 1,
        OpenBattle = 2,
        BuildBrewery = 3,
        BuildMushroomCellar = 4,
        BuildFishermanHut = 5,
        BuildWarehouse = 6,
        BuildBarn = 7,
        SignAgreementBlackrock = 8,
        BuildNorthmanBarracks = 9,
        HireWarrior = 10,
        /// <summary>
        /// LocationQuest1, LocationQuest and LocationQuests3 to LocationQuests5 follow no single
        /// naming pattern, so find these members by value, not by name.
        /// </summary>
        LocationQuest1 = 11,
        ItemForHero = 12,
        LocationQuest = 13,
        Battle = 14,
        ChangeName = 15,
        QuestsWizard = 16,
        BuildBrewery2 = 17,
        BuildMushroomCellar2 = 18,
        BuildFishermanHut2 = 19,
        SignAgreementWhitefall = 20,
        CheckYourMail = 21,
        HireShieldMaiden = 22,
        OpenHelp = 23,
        GetReinforcement = 24,
        LocationQuests3 = 25,
        PowderAnItem = 26,
        UpgradeAnItem = 27,
        UpgradeFirealeBreweryLvl2 = 28,
        UpgradeMushroomCellarLvl2 = 29,
        UpgradeFishermanHutLvl2 = 30,
        UpgradeAgreementWhitefall = 31,
        LocationQuests4 = 32,
        OpenBM = 33,
        BuildStorehouse2 = 34,
        BuildAlehouse2 = 35,
        ResurrectUnits = 36,
        BuildFirealeBrewery3 = 37,
        BuildMushroomCellar3 = 38,
        BuildFishermanHut3 = 39,
        UpgradeCommandCenter2 = 40,
        UpgradeStorehouseLvl2 = 41,
        UpgradeAlehouseLvl2 = 42,
        LocationQuests5 = 43,
        JoinClan = 44,
        SignAgreementSkullMarshes = 45,
        BuildCatapult = 46,
        TutorialByImmortals = 47,
        UpgradeBunker = 48,
        SendUnitsBunker = 49,
        RecallUnitsBunker = 50,
        CollectResources = 51,
        SignAgreementDeepwater = 52,
        SignAgreementWhispers = 53,
        OpenRankingsWindow = 54,
        BuildDragonLair = 55,
        SendResources = 56,
        HireDragon = 57,
        OpenBattleMenu = 58,
        ReconCity = 59,
        RaidCitySucessfully = 60,
        ChooseRace2 = 61,
        BuildBrewerySimple = 62,
        OpenBattleSimple = 63,
        ChooseRaceSimple = 64,
        /// <summary>
        /// Every member from 65 to 74 ends in First, except OpenBattleDefault at 73.
        /// </summary>
        UnitShopFirst = 65,
        EmbassyFirst = 66,
        DailyQuestsFirst = 67,
        BlackMarketFirst = 68,
        HospitalFirst = 69,
        ScientificCenterFirst = 70,
        UserInfoFirst = 71,
        ButtleResportFirst = 72,
        OpenBattleDefault = 73,
        BunkerFirst = 74,
        /// <summary>
        /// Values run without gaps from 1 to 77. A new step takes the next free number, so existing
        /// values keep their meaning.
        /// </summary>
        VipForm = 75,
        GlobalMission = 76,
        /// <summary>
        /// PvP here is 77 and has no link to TournamentStatsType.PvP, which is 1, because the two
        /// enums number their members separately.
        /// </summary>
        PvP = 77,
    }
}
