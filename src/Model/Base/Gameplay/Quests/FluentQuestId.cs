/*
 * Named integer quest ids gathered in one static class. Each value is const, so it is copied into
 * callers at compile time, and a changed number takes effect only where the callers are rebuilt.
 */
namespace Assets.Model.Base.Gameplay.Quests

{

    public static class FluentQuestId

    {

        /// <summary>
        /// Most ids here lie between 200101 and 200319.
        /// </summary>
        public const int FinishAllTutorial = 200161;









        public const int ResourceClickers = 200151;



        public const int JoinAlliance = 200121;

        public const int BlackMarket = 200120;

        public const int Mail = 200113;

        public const int ReinforsmentFromOberon = 200160;



        public const int BuildFarm = 200102;

        public const int BuildMine = 200103;

        public const int BuildHouse = 200104;



        public const int BuildiTwoFarms = 200114;

        public const int BuildTwoMines = 200115;

        public const int BuildTwoHouses = 200116;



        public const int BuildWareHouse = 200106;

        public const int BuildTwoWareHouses = 200122;

        public const int BuildTwoBank = 200123;

        public const int BuildBank = 200107;

        public const int BuildBarraks = 200109;



        public const int SteelTech = 200108;



        public const int Spearman = 200110;

        public const int Bow = 200117;

        public const int Huntress = 200118;



        public const int Ratings = 200154;

        public const int Settings = 200124;

        public const int ChangeName = 200126;

        public const int BuyGun = 200146;

        public const int SendTroopsToBoonker = 200149;

        public const int RecallTroopsFromBunker = 200150;

        public const int ReviveUnits = 200135;



        public const int BuyImmortals = 200147;



        /// <summary>
        /// FacebookLike, BuyGunPromo and BuyImmortalsPromo lie far below the 200000 range.
        /// </summary>
        public const int FacebookLike = 33800;





        public const int RaidLocationQuest1 = 200111;

        public const int RaidLocationQuest2 = 200119;

        public const int RaidLocationQuest3 = 200127;

        public const int RaidLocationQuest4 = 200134;

        public const int RaidLocationQuest5 = 200142;



        public const int SendResourcesUnit = 200153;

        public const int CollectResources = 200151;



        public const int OberonReinforcements = 200125;

        public const int TakeIntelligence = 200158;





        /// <summary>
        /// GetDrawing is -1, the only negative id here.
        /// </summary>
        public const int GetDrawing = -1;





        /// <summary>
        /// MinQuestFactoryPrototypeId is 200000: every id from 200101 up is above it, while 33800,
        /// 70631 and 70760 are below it.
        /// </summary>
        public const int MinQuestFactoryPrototypeId = 200000;



        public const int UpgradeKeepLevelTwo = 200182;

        public const int OpenDailyPrototype = 200319;



        public const int BuyGunPromo = 70760;

        public const int BuyImmortalsPromo = 70631;



        public const int BuyDrawing = 200181;



        /// <summary>
        /// The ids from here to OpenTowersMapId form their own run, 215000 to 215002.
        /// </summary>
        public const int CreateBraredexId = 215000;



        public const int CreateFacebookId = 215001;



        public const int OpenTowersMapId = 215002;

        public const int BuildLogisticCenter = 200309;



        public const int ChooseRace = 200105;





        public const int PowderArtifact = 200128;

        public const int UpgradeArtifact = 200129;



        public const int OpenBattle = 200162;



        public const int FullScreen = 200101;

    }

}
