/*
 * Tutorial step ids, all set by hand and grouped by region. Each region label is 1000 above the
 * base of its values, so Unit Shop 1100 holds 101–114 and Vip 2300 holds 1300–1304. Because the
 * numbers are explicit, reordering members is harmless, but reusing a number makes the new member
 * an alias of the existing one.
 */
namespace Assets.ViewModel.Base.Controls.Wizard
{
	public enum WizardStep
	{
		// special steps
		InvalidStep = 0,

		#region Intro 1000

		/// <summary>
		/// InvalidStep is 0 and so is default(WizardStep); intro steps run 1 to 9, with FinalStep
		/// at 10.
		/// </summary>
		FirstIntro = 1,
		SecondIntro = 2,
		SectorBuilding = 3,
		BuildingShop = 4,
		OpenedBuildingInfo = 5,
		BuildingInfoBoost = 6,
		SectorClosedActionPanel = 7,
		SectorActionPanelBoost = 8,
		Outro = 9,
		//	Special
		FinalStep = 10,
		#endregion

		#region Unit Shop 1100
		/// <summary>
		/// 102 is unused here; a new step should take a free number in its region's range.
		/// </summary>
		UnitShopAssistantOnly = 101,
		BlackMarketHospital = 103,
		BlackMarketWrongTab = 104,
		UnitShop = 105,
		InfantryTab = 106,
		UnitShopSpearmanQuest = 107,
		UnitShopHuntressQuest = 108,
		OpenedUnitInfo = 109,
		OpenedUnitInfoHospital = 110,
		UnitShopQueueBoost = 111,
		UnitInfoSelectUnits = 112,
		Hospital = 113,
		HospitalUpgradeInfo = 114,

		#endregion

		#region Sector 1200
		SectorNavigationQuests = 201,
		SectorNavigationDailyQuests = 202,
		SectorNavigationMail = 203,
		SectorNavigationRatings = 204,
		SectorNavigationSettings = 205,
		SectorNavigationBlackMarket = 206,
		SectorNavigationAlliances = 207,
		SectorNavigationUnitShop = 208,
		SectorNavigationAvatar = 209,
		SectorNavigationMap = 210,
		#endregion

		#region Science 1300
		TechTreeAssistantOnly = 301,
		/// <summary>
		/// Personal Settings (501–507) skips 505, which this Science entry holds.
		/// </summary>
		ScientificCenterInfoTab = 505,
		TechTree = 303,
		OpenedTechInfo = 304,
		TechInfoBoost = 305,
		TechnologyBoosted = 306,
		Drawing = 307,
		FirstReport = 308,
		#endregion

		#region Quests 1400

		QuestInfo = 401,
		PreRecommendedQuest = 402,
		RecommendedQuest = 403,
		Reward = 404,
		QuestsRewardPointer = 405,
		#region Special Steps
		/// <summary>
		/// None is 406, not zero, so it is not the enum's default; an unset WizardStep reads as
		/// InvalidStep.
		/// </summary>
		None = 406,
		Default = 407,
		#endregion

		#endregion

		#region Personal Settings 1500

		PersonalSettingsAssistantOnly = 501,
		ChangeNameButton = 502,
		ChangeNameInput = 503,
		ChangeNameApply = 504,
		UserInfo = 506,
		NewNameApplied = 507,

		#endregion

		#region Bunker 1600

		BunkerSendTroops = 601,
		BunkerReturnTroops = 602,
		TroopsSendFormSelectTroops = 603,
		/// <summary>
		/// 806 is the number that Global Map (801–816) skips.
		/// </summary>
		TroopsSendFormSelectAllTroops = 806,
		TroopsSendFormSendTroops = 604,
		BunkerInfoTab = 605,

		#endregion

		#region Obelisk - 1650

		/// <summary>
		/// Obelisk 1650 maps to 650–651, between the Bunker and Alliances numbers.
		/// </summary>
		ObeliskTreeElement = 650,
		ObeliskDevelopSkill = 651,

		#endregion

		#region Alliances 1700

		JoinAllianceAssistantOnly = 701,
		PreJoinAllianceSelector = 702,
		JoinAllianceSelector = 703,
		JoinAllianceInfo = 704,
		/// <summary>
		/// 705 is unused between JoinAllianceInfo and AlliancesWrongTab.
		/// </summary>
		AlliancesWrongTab = 706,
		WrongAlliancesSubtab = 707,

		#endregion

		#region Global Map 1800
		GlobalMapAssistantOnly = 801,
		GlobalMap = 802,
		QuestAttackButton = 803,
		GlobalMapRaidLocation = 804,
		RaidLocationAttackButton = 805,
		RaidAttackInProgress = 807,
		MilitaryReport = 808,
		BackToSector = 809,
		OpenPositionInput = 810,
		GoToPosition = 811,
		
		
		OpenBeaconsMap = 812,
		BeaconsMapAssistantOnly = 813,
		BeaconsMap = 814,
		CoordPicker = 815,
		MapPinView = 816,

		#endregion

		#region Resource Clicker 1900

		AllianceInfoMemebers = 901,
		AllianceMember = 902,
		AllianceMemberSend = 903,
		SendResourcesButton = 904,
		ResourceUnitOnMap = 905,
		WhiteListItemSelected = 906,
		AllianceWhiteList = 907,
		

		#endregion

		/// <summary>
		/// Declared outside any region, yet 302 fills the gap in the Science range 301–308.
		/// </summary>
		ScientificTab = 302,
		#region Common Steps 2000
		MailTab = 1001,
		BlackMarketForm = 1002,
		RatingsForm = 1003,
		HelpTab = 1004,
		DailyQuest = 1005,
		UnitBoostForm = 1006,

		AllTutorialQuestsCompleted = 1007,
		ReinforcementsReport = 1008,
		MilitaryTab = 1009,
		#endregion

		#region Global Mission 2100
		/// <summary>
		/// Global Mission begins at 1099, one below its region's base of 1100.
		/// </summary>
		GlobalMissionInfo = 1099,
		GlobalMissionTime = 1100,
		GlobalMissionInfoContimue = 1101,
		GlobalMissionProgress = 1102,
		GlobalMissionPersonalProgress = 1103,
		GlobalMissionTrophies = 1104,
		GlobalMissionRadar = 1105,
		GlobalMissionOutro = 1106,
		#endregion
		
		
		#region PVP, TalantWars 2200
		PVPIntro = 1200,
		PVPTime = 1201,
		PVPContinue = 1202,
		PVPProgress = 1203,
		PVPTrophies = 1204,
		PVPOutro = 1205,
		PVPGlobalMap = 1206,
		#endregion

		#region Vip 2300
		VipIntro = 1300,
		VipLevel = 1301,
		VipPoints = 1302,
		VipActivationOrPurchase = 1303,
		VipBonuses = 1304,
		#endregion
	}
}
