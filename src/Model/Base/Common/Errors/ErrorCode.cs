/*
 * Maps numeric error codes to names in one int-backed enum whose sign splits the codes by origin.
 * Per the section comments, client-side purchase failures sit near -1000, auth server codes in the
 * -200s, and session codes at -100 and -101. Bans, restrictions and connection failures lie
 * between -1 and -50, and zero is Unknown. Positive values are per-feature codes, grouped by
 * section comment mostly into hundred-wide blocks, from General at 1 up to DynamicResourceMine at
 * 9001. Every member carries an explicit number, so the numbers, not the member order, decide
 * which name an integer cast to ErrorCode becomes.
 */
namespace Assets.Model.Base.Common.Errors
{
    /// <summary>
    /// The underlying type is int, the C# default. A cast such as (ErrorCode)1234 compiles and runs
    /// although no member has 1234; that value then prints as the bare number, so Enum.IsDefined is
    /// the test for whether a received value has a name here. Renumbering a member changes what an
    /// already stored or received integer means.
    /// </summary>
    public enum ErrorCode
    {
        // Client side error codes
        InAppPurchaseError = -1000,
        /// <summary>
        /// The client-side run counts down from -1000 by one, here -1001 to -1009; the next code of
        /// this kind would take -1010, staying well below the auth codes, which stop at -254.
        /// </summary>
        InAppUserCanceled = -1001,
        InAppItemAlreadyOwned = -1002,
        InAppHasNotMyPayments = -1003,
        InAppInitFailed = -1004,
        InAppBillingUnavailable = -1005,
        InAppInventoryLoadFailed = -1006,
        InAppConsumeFailed = -1007,
        InAppEmptyProducts = -1008,
        InAppValidationFailed = -1009,

        // Auth Server error codes
        WrongUserSecurityKey = -200,
        /// <summary>
        /// The auth server run counts down by one from -200: -201 is UserNotFound, -202 the next,
        /// and so on to -215, followed by the Facebook pair at -252 and -254.
        /// </summary>
        UserNotFound = -201,
        GlobalUserValidationFailed = -202,
        SocialIdIsBoundToAnotherGlobalId = -203,
        PasswordIsEmpty = -204,
        CannotUpdateSession = -205,
        WrongAppId = -206,
        EmailOrPasswordEmpty = -207,
        CannotCreateGlobalUser = -208,
        UserDoesNotHaveGlobalUd = -209,
        GlobalIdIsBoundToAnotherSocialId = -210,
        InvalidClusterId = -211,
        ThereIsNoSecureConnection = -212,
        EmailAlreadyInUse = -213,
        EmailIsAlreadyConfirmed = -215,

        /// <summary>
        /// "requestToken: {0}; resourceToken: {1}"
        /// </summary>
        FacebookValidationFailed = -252,

        /// <summary>
        /// Together with FacebookValidationFailed at -252, the Facebook codes sit in their own tens
        /// within the auth range, apart from the -200 to -215 sequence.
        /// </summary>
        FacebookCredentialsAreNotSet = -254,

        // DWH error codes

        /// <summary>
        /// system code. do not treat it like another login atempt
        /// </summary>
        AutoRefreshDuplicateKeyErrorCode = -101,
        /// <summary>
        /// Session codes take -100 and -101, between the auth run and the small codes near zero;
        /// the order of these two lines doesn't matter because both values are explicit.
        /// </summary>
        AnotherUserSessionIsActive = -100,

        IpAddressIsBanned = -6,

        /// <summary>
        /// The three AccountRestriction_ members use -7, -5 and -4, interleaved with
        /// IpAddressIsBanned at -6 and UserIsBanned at -3, so a range check from -7 to -3 inclusive
        /// takes in all five ban and restriction codes.
        /// </summary>
        AccountRestriction_CanNotBeAttacked = -7,
        AccountRestriction_MessagesSendingForbidden = -5,
        AccountRestriction_TradingUnitsForbidden = -4,
        UserIsBanned = -3,

        /// <summary>
        /// The server connectivity codes form the run -10 to -13, listed here from -13 upward; a
        /// check for a value between -13 and -10 inclusive covers these four.
        /// </summary>
        GameServerNetworkErrorWithRestart = -13,
        GameServerNetworkError = -12,
        AuthServerUnavaliable = -11,
        GameServerUnavaliable = -10,
        /// <summary>
        /// NoResponseInCache stands apart at -50, outside the -10 to -13 run.
        /// </summary>
        NoResponseInCache = -50,

        /// <summary>
        /// ServerUnavailable at -2 and ServerUnknown at -1 are the two codes nearest zero.
        /// </summary>
        ServerUnavailable = -2,

        ServerUnknown = -1,
        /// <summary>
        /// Unknown is zero, so it equals default(ErrorCode): an unassigned field, a new array slot
        /// or the result of a failed Enum.TryParse all read as Unknown.
        /// </summary>
        Unknown = 0,

        // General
        Generic_ObjectNotFound = 1,
        Generic_ObjectTypeMismatch = 2,
        Generic_ObjectsDataMismatch = 3,
        Generic_InvalidObjectLevel = 4,
        Generic_NotEnoughResources = 5,
        Generic_TroopsWrongCount = 6,
        Generic_UserLevelsMismatch = 7,
        Generic_ObjectTypeNotFound = 8,
        Generic_InvalidObjectType = 9,
        Generic_NotEnoughFriends = 10,
        Generic_UserIsNotFriend = 11,
        Generic_InsufficientUserLevel = 12,
        Generic_WrongResources = 13,
        Generic_WrongTroops = 14,
        Generic_UserIsNotPlacedOnMap = 15,
        Generic_FunctionalityIsDisabledForUser = 16,
        Generic_FunctionalityIsDisabled = 17,
        Generic_UserIsUnderElderProtection = 18,

        /// <summary>
        /// Set at 99, the top of the general range, clear of both the 1 to 18 run and the Shop
        /// block at 101.
        /// </summary>
        Generic_InvalidClientVersion = 99,

        // Shop
        Shop_ObjectCannotBeBought = 101,
        /// <summary>
        /// Shop uses two runs, 101 to 108 and 150 to 158; a received 153, for example, casts to
        /// Shop_NotEnoughConstructionBlocks.
        /// </summary>
        Shop_NotEnoughResources = 102,
        Shop_RequiredObjectMissing = 103,
        Shop_ObjectOfSameGroupInProgress = 104,
        Shop_ObjectLimitReached = 105,
        Shop_MaximumLevelReached = 106,
        Shop_ExistingObjectsOfSameTypeShouldHaveMaxLevel = 107,
        Shop_LowUserLevel = 108,
        
        /// <summary>
        /// The second Shop run starts at 150, leaving 109 to 149 open for the first run to grow
        /// without collisions.
        /// </summary>
        Shop_TroopsWrongCountToBuy = 150,
        Shop_TooLowMoneyBalance = 151,
        Shop_ConstructionWorkersCountLimitReached = 152,
        Shop_NotEnoughConstructionBlocks = 153,
        Shop_TroopsQueueLimitReached = 154,
        Shop_WrongExpectedPrice = 155,
        Shop_NotEnoughItems = 156,
        Shop_AdditionalWorkerNotEnoughTime = 157,
        Shop_AdditionalWorkerCannotReplace = 158,

        // Drawings
        Drawing_AlreadyExists = 201,
        /// <summary>
        /// Drawing codes run 201 to 206; Technology has the single code 300, and no other member
        /// lies between 300 and 399.
        /// </summary>
        Drawing_NotCollected = 202,
        Drawing_NotFound = 203,
        Drawing_PartNotFound = 204,
        Drawing_UserStationAlreadyClicked = 205,
        Drawing_PartNotSet = 206,

        // Technology
        Technology_AlreadyExists = 300,

        // Sector
        /// <summary>
        /// General and Wonder building squares
        /// </summary>
        Sector_RegularBuildingsSquare = 401,
        /// <summary>
        /// The 400 block holds only Sector codes, from 401 up to 419.
        /// </summary>
        Sector_DefensiveBuildingsSquare = 402,
        Sector_WallsAreLongerThenPossible = 403,
        Sector_InvalidName = 404,
        Sector_ScenesDataMismatch = 405,
        Sector_BuildingIsNotBroken = 406,
        Sector_YouAlreadyRepairedBuildingForUserToday = 407,
        Sector_BuildingIsOutOfSector = 408,
        Sector_CannotHideBuilding = 409,
        Sector_BuildingCouldNotBeClicked = 409,
        /// <summary>
        /// target building doesn't have any ResourceStorage component.
        /// </summary>
        Sector_BuildingHasNoLocalStorage = 410,
        Sector_TooEarlyToCollectResources = 411,
        Sector_BuildingCanBeRepairedByOwnerOnly = 412,
        Sector_OnlyOneBuildingCanBePlacedOnSlot = 413,
        Sector_BuildingCannotBePlacedOnSlotOfThisType = 414,
        Sector_SlotDoesNotExist = 415,
        Sector_BuildingCountIsGreaterThanSlotCount = 416,
        Sector_RoadSquare = 413,
        Sector_InvalidAvatarId = 417,
        Sector_NoItemToRenameSector = 418,
        Sector_NoItemToSelectCharacter = 419,

        // Trading
        Trading_NotEnoughCaravans = 501,
        /// <summary>
        /// Trading uses 501 to 508 with no gaps.
        /// </summary>
        Trading_InvalidOffer = 502,
        Trading_SameResourcesOffered = 503,
        Trading_SameDrawingsOffered = 504,
        Trading_InvalidExchangeRate = 505,
        Trading_OfferAlreadyAcceptedOrRemovedByOwner = 506,
        Trading_OfferDailyLimitReached = 507,
        Trading_CapacityDailyLimitReached = 508,

        // Sector extension
        SectorExtension_ExtensionNotFound = 601,
        /// <summary>
        /// The 600 block is split by tens: sector extension codes at 601 to 603 and city skin codes
        /// at 611 to 613, so the first group can grow by up to seven values before meeting the
        /// second.
        /// </summary>
        SectorExtension_SmallerExtensionShouldBeBought = 602,
        SectorExtension_SectorIsGreaterOrEqualsToExtension = 603,

        // Sector skin
        CitySkin_NotFound = 611,
        CitySkin_AlreadyPurchased = 612,
        CitySkin_Expired = 613,
        
        // Boost
        Boost_ObjectIdNotSet = 701,
        /// <summary>
        /// Boost codes run 701 to 707 and Points codes 801 to 803.
        /// </summary>
        Boost_BoostNotFound = 702,
        Boost_ObjectNotFoundOrNotConstructing = 703,
        Boost_ResourceMiningBoostAlreadyActive = 704,
        Boost_CannotBoostBrokenBuilding = 705,
        Boost_CannotBoostBuilding = 706,
        Boost_ResourceConsumptionBonusBoostAlreadyActive = 707,

        // Points
        Points_ObjectHasZeroLevel = 801,
        Points_ObjectIsConstructing = 802,
        Points_NegativeAmountToAdd = 803,

        // User resource flow
        UserResourceFlow_LimitReached = 901,
        /// <summary>
        /// User resource flow codes run 901 to 906, the last section below 1000; from Treasure on,
        /// sections move to hundred-wide blocks above 1000.
        /// </summary>
        UserResourceFlow_ResourceCaravansTotalDailyLimitReached = 902,
        UserResourceFlow_ResourceCaravansUserDailyLimitReached = 903,
        UserResourceFlow_DrawingCaravansTotalDailyLimitReached = 904,
        UserResourceFlow_ReceipientIncommingLimitReached = 905,
        UserResourceFlow_ReceipientIncommingDrawigsLimitReached = 906,

        // Treasure
        Treasure_InvalidBoxRequest = 1001,
        /// <summary>
        /// From here most sections start at a round hundred or one past it: Treasure 1001, Troops
        /// 1101, Credit 1201, Kit 1301, and on to Cyborg 1901, so a code's hundreds part usually
        /// points to its section.
        /// </summary>
        Treasure_OpenedBoxesLimitReached = 1002,
        Treasure_OpenedFriendsBoxesLimitReached = 1003,

        // Troops
        Troops_RobberyLimitReached = 1101,
        Troops_CannotPerformHostileActionsAgainstAllies = 1102,
        Troops_CountNotSet = 1103,
        Troops_UnitSizeLimitReached = 1104,

        // Credit
        FailedToAddCreaditStrangeVotesValue = 1201,

        // Kit
        Kit_AlreadyBoughtToday = 1301,
        Kit_WrongUserLevel = 1302,
        Kit_CommandCenterRequired = 1303,
        
        // Cancel
        Cancel_ObjectNotFoundOrNotConstructing = 1401,
        /// <summary>
        /// Cancel codes run 1401 to 1408; Unit codes follow from 1501.
        /// </summary>
        Cancel_CancellationPeriodIsOver = 1402,
        Cancel_CouldNotCancelTradingOfferUnit = 1403,
        Cancel_CouldCancelMovingForwardUnitOnly = 1404,
        Cancel_CancelAlreadyInProgress = 1405,
        Cancel_CancelIsNotAllowed = 1406,
        Cancel_CouldNotCancelMissileStrike = 1407,
        Cancel_ResourcesFlowLimitReached = 1408,

        // Unit
        Unit_UnitNotFound = 1501,
        Unit_UserIsNotUnitOwner = 1502,
        Unit_UnitCanBeHiddenInOwnerBunkerOnly = 1503,
        Unit_TargetIsNotSupportedByChosenMissiles = 1504,
        Unit_TargetSectorIsOccupiedByUnitOwner = 1505,
        Unit_WrongUnitState = 1506,
        Unit_CaravanMovingLimitReached = 1508,
        Unit_AttackMovingLimitReached = 1509,
        Unit_ReconMovingLimitReached = 1510,
        Unit_TargetHasChangedPosition = 1511,
        Unit_TargetIsMoving = 1512,
        Unit_TargetIsInactive = 1513,

        // Mine
        Mine_MineNotFound = 1601,
        Mine_UserIsNotMineOwner = 1602,
        Mine_MineIsClosed = 1603,
        Mine_TooEarlyToCollect = 1604,
        Mine_CountLimitReached = 1605,
        Mine_CouldNotSendTradingUnit = 1606,
        Mine_LevelIsTooLow = 1607,
        Mine_LevelIsTooHigh = 1608,
        
        // SpecialOffer
        SpecialOffer_OfferIndexOutOfRange = 1701,
        /// <summary>
        /// Special offer codes run 1701 to 1705 and message codes 1801 to 1803.
        /// </summary>
        SpecialOffer_BoughtOffersLimitReached = 1702,
        SpecialOffer_OfferAlreadyBought = 1703,
        SpecialOffer_BoughtObjectsLimitReached = 1704,
        SpecialOffer_CoordinatesNotSetForBuilding = 1705,

        // Message
        Message_MessageLimitPerDayReached = 1801,
        Message_AllianceLeaderMessagesDailyLimitReached = 1802,
        Message_AllianceDeputiesMessagesDailyLimitReached = 1803,

        // Cyborg
        Cyborg_UserIsNotFriend = 1901,
        Cyborg_CyborgLaboratoryRequired = 1902,
        Cyborg_CyborgIsAlreadyCreatedFromUser = 1903,
        Cyborg_CyborgIsAlreadyCreatedForGivenUser = 1904,
        Cyborg_CyborgsCreatedDailyLimitReached = 1905,
        Cyborg_CyborgsCreatedForOtherUserDailyLimitReached = 1906,
        Cyborg_TotalCyborgsLimitReached = 1907,

        // Artifact
        Artifact_ArtifactNotFound = 2001,
        Artifact_CouldNotMoveExpiringArtifact = 2002,
        Artifact_CouldNotMoveArtifactToTemporaryStorage = 2003,
        Artifact_InvalidStorageIdsLength = 2004,
        Artifact_InvalidActiveSlot = 2005,
        Artifact_InvalidActiveSlotSet = 2006,
        Artifact_StorageSlotsLimitReached = 2007,
        Artifact_InsufficientUserLevel = 2008,
        Artifact_CouldNotFindFreeStorageSlot = 2009,
        Artifact_ArsenalBuildingNeeded = 2010,
        Artifact_CouldNotBuyActiveSlot = 2011,
        Artifact_SlotIndexIsOutOfRange = 2012,
        Artifact_CouldNotUseLockedSlot = 2013,

        // Location
        Location_LocationIsNotMine = 2101,
        /// <summary>
        /// Location codes use three runs: 2101 to 2112, 2115 to 2118, and 2149 to 2153.
        /// </summary>
        Location_UserIsNotInAlliance = 2102,
        Location_CouldNotSendReinforcementToEnemyOrEmptyTower = 2103,
        Location_MaximumTowerLevelReached = 2104,
        Location_TowerIsNotOccupied = 2105,
        Location_NotEnoughAntigenForMutation = 2106,
        Location_TowerIsTooFarToSendAntigen = 2107,
        Location_TooLowTowerLevel = 2108,
        Location_UserIsNotAllowedToUseAntigen = 2109,
        Location_InvalidOrder = 2110,
        Location_NotEnoughTimeInAllianceToContributeResources = 2111,
        Location_ExceedDailyLimitForTowerUpdates =2112,
        
        Location_TowerSlotNotFound = 2115,
        Location_TowerSlotIsAlreadyBought = 2116,
        Location_TowerSlotsNotSupported = 2117,
        Location_TowerNoSlotsForCurrentTowerLevel = 2118,

        /// <summary>
        /// The tower slot occupancy run starts high in the 2100 block at 2149, apart from the slot
        /// codes at 2115 to 2118.
        /// </summary>
        Location_TowerNoFreeSlotsAvailable = 2149,
        Location_TowerSlotIsAlreadyOccupied = 2150,
        Location_TowerSlotIsNotActive = 2151,
        Location_TowerSlotIsNotOccupied = 2152,
        Location_UserAlreadyHasUnitsOnTowerSlots = 2153,
        
        // Black market
        BlackMarket_DrawingPurchaseDailyLimitReached = 2200,
        /// <summary>
        /// Black market codes start at 2200 itself rather than 2201 and take 2200 to 2203, 2205 and
        /// 2210 to 2218.
        /// </summary>
        BlackMarket_TroopsPurchaseDailyLimitReached = 2201,
        BlackMarket_StrategyTroopsPurchaseDailyLimitReached = 2202,
        BlackMarket_BuildingPositionShouldBeSet = 2203,
        BlackMarket_BoughtBuildingTypeLimitReached = 2205,
        BlackMarket_TechnologyShouldBeLearnedOrBeNearestToLearn = 2210,
        BlackMarket_TechnologyShouldBeNearestToLearn = 2211,
        BlackMarket_InvalidCaravansCapacityBoostId = 2212,
        BlackMarket_CaravansCapacityBoostLimitReached = 2213,
        BlackMarket_BlackCrystalShopDisabled = 2214,
        BlackMarket_MaximumExtraFavoriteUsersReached = 2215,
        BlackMarket_InvalidExtraFavoriteUsersBoostId = 2216,
        BlackMarket_DrawingPartAlreadyPurchased = 2217,
        BlackMarket_BlackCrystalsTechnologiesShouldBeLearnedFirst = 2218,
        /// <summary>
        /// The remaining black market codes take 2119 to 2128, inside the 2100 block between the
        /// Location runs, so here the hundreds part of a code doesn't by itself identify its
        /// section.
        /// </summary>
        BlackMarket_CannotFindItem = 2119,
        BlackMarket_ItemCannotBeBought = 2120,
        BlackMarket_CannotFindBoughtItem = 2121,
        BlackMarket_CannotActivateBoughtItem = 2122,
        BlackMarket_ConstructionWorkersCountReached = 2123,
        BlackMarket_PurchaseLimitIsReached = 2124,
        BlackMarket_SaleableExperienceMaxLevelReached = 2125,
        BlackMarket_SaleableExperienceLevelMismatch = 2126,
        BlackMarket_ItemHasNoEffects = 2127,
        BlackMarket_RefreshDailyQuestLimitExceeded = 2128,

        // Raid
        Raid_RaidLocationNotFound = 2300,
        /// <summary>
        /// Raid codes start at 2300; Resurrection has the single code 2401.
        /// </summary>
        Raid_RaidLocationClosed = 2301,
        Raid_WrongTroopsOrder = 2302,

        // Resurrection
        Resurrection_WrongTroopsPassed = 2401,

        // Skill
        Skill_NotEnoughSkillPoints = 2500,
        /// <summary>
        /// Skill codes run 2500 to 2511, starting at the round hundred.
        /// </summary>
        Skill_SkillImprovementInProgress = 2501,
        Skill_RequiredSkillMissing = 2502,
        Skill_MaximumLevelReached = 2503,
        Skill_SkillNotFound = 2504,
        Skill_WrongPointsAmountToDiscard = 2505,
        Skill_DiscardWillBreakSkillDependencies = 2506,
        Skill_CouldNotDiscardPointsFromImprovingSkill = 2507,
        Skill_WrongPointsCount = 2508,
        Skill_NoDiscardItemFound = 2509,
        Skill_Disabled = 2510,
        Skill_SkillInstantIsNotInProgress = 2511,

        // Resources conversion
        ResourcesConversion_TypeNotFound = 2601,
        /// <summary>
        /// Resources conversion codes run 2601 to 2604; Occupation follows at 2700 to 2705 and
        /// cooperative attack at 2800 to 2807.
        /// </summary>
        ResourcesConversion_JobAlreadyInProgress = 2602,
        ResourcesConversion_InvalidScaleFactor = 2603,
        ResourcesConversion_StorageLimitWillBeExceeded = 2604,

        // Occupation
        Occupation_UserHasNoOccupantUnit = 2700,
        Occupation_UserIsAlreadyOccupied = 2701,
        Occupation_UserIsNotOccupied = 2702,
        Occupation_OccupiedUsersLimitReached = 2703,
        Occupation_WrongResourceTypeIdToCollect = 2704,
        Occupation_TooEarlyToCollectResources = 2705,

        // Cooperative attack
        CooperativeAttack_UserIsNotInAlliance = 2800,
        CooperativeAttack_ToLowRankToAttack = 2801,
        CooperativeAttack_TooManySupportUsersSelected = 2802,
        CooperativeAttack_WrongSupportUserSelected = 2803,
        CooperativeAttack_SupportUserReinforcementNotFound = 2804,
        CooperativeAttack_SupportUserNotEnoughReinforcementsFound = 2805,
        CooperativeAttack_SectorArracksAreDisabled = 2806,
        CooperativeAttack_CantBoostSupportAttack = 2807,

        // Quests
        Quest_GlobalEventBonusesMismatch = 2900,
        /// <summary>
        /// Quest codes are 2900 and 2901, the last section below 3000.
        /// </summary>
        Quest_GlobalEventBonusNotFound = 2901,

        // Alliance
        Alliance_UserAlreadyInAlliance = 3001,
        /// <summary>
        /// Alliance is the largest section: 3001 to 3067 in steps of one, then a second run from
        /// 3071 to 3074.
        /// </summary>
        Alliance_LeaderNotFound = 3002,
        Alliance_NameAlreadyTaken = 3003,
        Alliance_NotFound = 3004,
        Alliance_Deleted = 3005,
        Alliance_UserIsNotAllianceMember = 3006,
        Alliance_LeaderShouldDelegateRank = 3007,
        Alliance_LowMemberRank = 3008,
        Alliance_MembersLimitReached = 3009,
        Alliance_InvitationsLimitReached = 3010,
        Alliance_UserIsNotAllowedToChangeHisRank = 3011,
        Alliance_CannotChangeRankOfEqualMember = 3012,
        Alliances_GlobalStatusesLimitReached = 3013,
        Alliance_InvalidName = 3014,
        Alliance_InvalidFlag = 3015,
        Alliance_UserAlreadyInvited = 3016,
        Alliance_UserAlreadyRequested = 3017,
        Alliance_InvitationNotFound = 3018,
        Alliance_UserIsNotInvited = 3019,
        Alliance_UserRequestLimitReached = 3020,
        Alliance_RequestNotFound = 3021,
        Alliance_UserCannotRemoveHimself = 3022,
        Alliance_CannotSetRankHigherOrEqualThanCurrentUserRank = 3023,
        Alliance_CannotRemoveEqualOrHigherRankUser = 3024,
        Alliance_TooLongText = 3025,
        Alliance_RequestsLimitReached = 3026,
        Alliance_InvalidId = 3027,
        Alliance_DiplomacyStatusesLimitReached = 3028,
        Alliance_ExtensionsNotSupported = 3029,
        Alliance_ExtensionNotFound = 3030,
        Alliance_AllianceIsGreaterOrEqualsToExtension = 3031,
        Alliance_ExtensionAlreadyBought = 3032,
        Alliance_SmallerExtensionShouldBeBoughtFirst = 3033,
        Alliance_NoMobilizers = 3034,
        Alliance_UserIsNotAllowedToFiveAntigenUsagePermission = 3035,
        Alliance_CannotAllowAntigenUsageToEqualMember = 3036,
        Alliance_CannotRestoreAllianceNotUnderDeletion = 3037,
        Alliance_CannotTakeAchievementBonus = 3038,
        Alliance_CannotFindAllianceRelation = 3039,
        Alliance_WrongRelationshipStateAction = 3040,
        Alliance_CannotStopTerminationStartedByAnotherAlliance = 3041,
        Alliance_CannotAttackAllyAllianceTower = 3042,
        Alliance_CannotMakeStatusToAllianceWithoutAnyTower = 3043,
        Alliance_CannotMakeDiplomaticDecidions = 3044,
        Alliance_UserShouldPassTrialPeriod = 3045,
        Alliance_AcademySettingsAreIncorrect = 3046,
        Alliance_ApproptiateAllianceIsNotFound = 3047,
        Alliance_AcademyLimitReached = 3048,
        Alliance_IncorrectLevelToJoinAcademy = 3049,
        Alliance_AcademyDisabled = 3050,
        Alliance_UserWasRemovedLessThan7DaysAgo = 3051,
        Alliance_CurrentUserIsAlreadyInAlliance = 3052,
        Alliance_NewMembersDisabled = 3053,
        Alliance_NotEnoughResources = 3054,
        Alliance_CannotUseArmyUsersInTrialPeriod = 3055,
        Alliance_CannotInitiateAttackInTrialPeriod = 3056,
        Alliance_CannotPromoteUserToLeaderInTrialPeriod = 3057,
        Alliance_WrongEventSearchParams = 3058,
        Alliance_InvalidUserId = 3059,
        Alliance_InvalidRankId = 3060,
        Alliance_CannotReturnTowerTroops = 3061,
        Alliance_KnownAllianceProposalAlreadyExists = 3062,
        Alliance_MilitaryDataIsNotFound = 3063,
        Alliance_CannotJoinThisAllianceAcademy = 3064,
        Alliance_InvalidShortName = 3065,
        Alliance_ShortNameAlreadyTaken = 3066,
        Alliance_UserAlreadyInOtherAlliance = 3067,
        Alliance_ThisChatNotAllowedForUser = 3071,
        Alliance_UserAlreadyInYourAlliance = 3072,
        Alliance_ThisChatHasBeenRemoved = 3073,
        Alliance_InvalidDescription = 3074,

        // Story raid
        StoryRaid_InsufficientRaidLocationMaxWonLevel = 3101,

        // Rating
        Rating_GlobalMissionIsNotStarted = 3201,
        /// <summary>
        /// Story raid has the single code 3101; rating codes run 3201 to 3203.
        /// </summary>
        Rating_NotAvailable = 3202,
        Rating_UserDoesntHavePvP = 3203,

        // Gems
        Gem_GemsDisabled = 3301,
        /// <summary>
        /// Gem codes run 3301 to 3314, Vip codes 3401 to 3402 and discount offer codes 3501 to
        /// 3505.
        /// </summary>
        Gem_NoFreeGemSlots = 3302,
        Gem_CannotSetGemIntoSlot = 3303,
        Gem_GemNotFound = 3304,
        Gem_IncorrectGemsCountForUpgrade = 3305,
        Gem_UserDoesntHaveGems = 3306,
        Gem_IncostintentGemsTypeOrLevel = 3307,
        Gem_ItemIsNotFound = 3308,
        Gem_InappropriateItemForSuchGem = 3309,
        Gem_NoSuchActiveGem = 3310,
        Gem_GemIsAlreadyOfMaxLevel = 3311,
        Gem_AllSlotsAreAlreadyActive = 3312,
        Gem_UserDoesNotHaveItemForGemSlotActivation = 3313,
        Gem_GemLabIsNotAppropriateLevel = 3314,
        
        // Vip
        Vip_ThereIsNoActiveState = 3401,
        Vip_CannotContinueBonusItem = 3402,

        // DiscountOffer
        DiscountOffer_CanNotOpenNewDiscountToday = 3501,
        DiscountOffer_NoSuchSegment = 3502,
        DiscountOffer_NoSuchType = 3503,
        DiscountOffer_CanNotResurrectMoreTroopsThanLeft = 3504,
        DiscountOffer_CanNotBuyMoreTroopsThanLeft = 3505,

        // Sector Teleportation
        SectorTeleportation_UserIsActive = 3700,
        /// <summary>
        /// Sector teleportation codes run 3700 to 3708, starting at the round hundred as Raid and
        /// Skill do.
        /// </summary>
        SectorTeleportation_UserIsAdmin = 3701,
        SectorTeleportation_UserHasOwnUnitsMovingForward = 3702,
        SectorTeleportation_TeleportationDelayInProgress = 3703,
        SectorTeleportation_UserIsAlreadyMovingOrInactive = 3704,
        SectorTeleportation_TargetHasChangedPosition = 3705,
        SectorTeleportation_TargetPositionIsNotFree = 3706,
        SectorTeleportation_TargetPositionIsNull = 3707,
        SectorTeleportation_NoFreePositionsFound = 3708,

        // Payment
        Payment_Ok = 4000,
        /// <summary>
        /// Payment_Ok above takes 4000 and is the one member named as a success, while this member
        /// and the next two take 4001 to 4003; a success test in this section has to compare
        /// against Payment_Ok, since Unknown (zero) lies outside its range.
        /// </summary>
        Payment_StatusFailed = 4001,
        Payment_StatusInitedProcessing = 4002,
        Payment_InvalidReciept = 4003,

        // Loyality program
        LoyalityProgram_NoPrizeForSuchDay = 4500,
        /// <summary>
        /// Loyalty program codes are 4500 and 4501, halfway into the 4000 block, and chat codes run
        /// 4600 to 4602.
        /// </summary>
        LoyalityProgram_UserHasNoPrizes = 4501,
        
        // Chat
        Chat_InvalidRegionalRoomId = 4600,
        Chat_UserBanned = 4601,
        Chat_RoomNotCreated = 4602,

        // User
        User_InvalidUserName = 5000,

        // Inventory
        Inventory_CouldNotFindSlot = 7000,
        /// <summary>
        /// Inventory codes start the 7000 block and run 7000 to 7015, counted from the round
        /// thousand; User_InvalidUserName alone holds 5000.
        /// </summary>
        Inventory_CouldNotFindInventoryItem = 7001,
        Inventory_SlotIsLocked = 7002,
        Inventory_InventoryItemIsSealed = 7003,
        Inventory_CannotMoveToTempSlot = 7004,
        Inventory_SlotIsOccupied = 7005,
        Inventory_InvalidSlotKind = 7006,
        Inventory_SlotIsPurchasedAlready = 7007,
        Inventory_InventoryItemIsNotSealed = 7008,
        Inventory_InventoryItemIsInProgress = 7009,
        Inventory_InventoryItemIsPowdering = 7010,
        Inventory_InventoryItemMaxLevelReached = 7011,
        Inventory_NotEnoughDust = 7012,
        Inventory_UserLevelTooLow = 7013,
        Inventory_CoudNotFindKey = 7014,
        Inventory_ItemExpired = 7015,

        // DynamicResourceMine
        DynamicResourceMine_CooperativeAttackIsForbidden = 9001,
        /// <summary>
        /// Dynamic resource mine codes 9001 to 9007 are the largest values in the enum, so a code
        /// above 9007 has no name here.
        /// </summary>
        DynamicResourceMine_CouldNotSendReinforcementToOtherUsersMine = 9002,
        DynamicResourceMine_AttackingTroopsAreNotAllowedInReinforcement = 9003,
        DynamicResourceMine_DefensiveTroopsShouldBeCombinedWithAttacking = 9004,
        DynamicResourceMine_MineIsOccupiedByAllianceMate = 9005,
        DynamicResourceMine_MineIsClosed = 9006,
        DynamicResourceMine_CountLimitReached = 9007,
    }
}
