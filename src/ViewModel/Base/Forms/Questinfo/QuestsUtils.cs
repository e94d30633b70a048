/*
 * Maps a quest's state and completion conditions to what the quest-info form needs: a quest
 * category that picks a description prefab name, a target kind that picks the localized go-to
 * button text, a building slot for certain build quests, and whether the recommended quest asks
 * for a given building type. Only the first completion of a quest is ever read. GetPrefabName
 * passes GetQuestType's result through the prefab table, and SetGoToText passes GetQuestTarget's
 * result through a switch of localization keys. GetTargetSlot uses SetSlotForWizard to move to
 * another slot when the fixed slot holds a different or finished building.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Quests;

namespace Assets.ViewModel.Base.Forms.Questinfo {
	using Localization = Assets.Model.Base.Common.Localization;

	public static class QuestsUtils {

		/// <summary>
		/// Each value is a key into DescriptionPrefabs, so adding a value without a matching entry
		/// makes GetPrefabName throw KeyNotFoundException.
		/// </summary>
		public enum QuestType{
			Achievement,
			ConstractionBuildings,
			ConstractionTechnologies,
			ConstractionTroops,
			RaidAndSimpleLocations
		}

		public class RecommendedQuestBuildingParameters {
			public int BuildingTypeId;
			public int Level;
		}

		public static int LastInitedQuestPrototype { get; set; }
		public static int? RecommendedQuestBuildingTypeId { get; set; }
		public static int? QuestTechTypeId { get; set; }

		/// <summary>
		/// Prefab name per quest category, keyed by the int value of QuestType, with one entry for
		/// each of the five categories.
		/// </summary>
		private static readonly Dictionary<int, string> DescriptionPrefabs = new Dictionary<int, string> {
			{(int)QuestType.Achievement, "AchievementQuest"},
			{(int)QuestType.ConstractionBuildings, "TempBuildingQuest" },
			{(int)QuestType.ConstractionTechnologies, "TempTechnologyQuest"},
			{(int)QuestType.ConstractionTroops, "TempTroopsQuest"},
			{(int)QuestType.RaidAndSimpleLocations, "LocationsQuest"}
		};
		/// <summary>
		/// Checks run in a fixed order and the first match wins. A Robbery category quest is an
		/// achievement whatever its completions. An absent or empty completion list is also an
		/// achievement, and so is a first completion with any stats, client, server, battle,
		/// drawing-or-technology or black-market condition. After that, building, technology and
		/// troops conditions give the three construction kinds. Example: a first completion with
		/// both ByBuilding and ByStats set is an achievement, because the stats test comes first.
		/// </summary>
		public static QuestType GetQuestType(List<QuestCompletion> completions, Quest quest){
			if (quest.CategoryId == QuestCategoryId.Robbery)
				return QuestType.Achievement;
			// A raid location that carries an initial locations count is an achievement; one
			// without it reaches the RaidAndSimpleLocations branch below.
			if (completions == null || completions.Count == 0 || completions[0].ByStats != null ||
				completions[0].ByClient != null || completions[0].ByServer != null ||
				completions[0].ByBattle != null || completions[0].ByDrawingOrTechnology != null || 
				completions[0].ByBlackMarketItem != null || (completions[0].RaidLocation != null && completions[0].RaidLocation.InitialLocationsCount != null))
				return QuestType.Achievement;
			if (completions[0].ByBuilding != null)
				return QuestType.ConstractionBuildings;
			if (completions[0].ByTechnology != null)
				return QuestType.ConstractionTechnologies;
			if (completions[0].ByTroops != null)
				return QuestType.ConstractionTroops;
			if (completions[0].RaidLocation != null)
				return QuestType.RaidAndSimpleLocations;
			// Reached when the first completion has none of the checked conditions set;
			// GetPrefabName passes this exception on to its caller.
			throw new Exception("Unknown quest");
		}

		/// <summary>
		/// Builds the label of the button that sends the player to the quest's target, using the
		/// kind that GetQuestTarget picks. Most kinds give the localized transfer prefix and a
		/// space, followed by an action phrase. The start-quest and gem kinds return their text
		/// without the prefix, and a kind with no case here returns an empty string.
		/// </summary>
		public static string SetGoToText( UserReadContext user, bool isAchievement, UserRef<QuestState> state, SceneObjectType type) {
			// The trailing space separates this prefix from the action phrase appended in the
			// cases below.
			string result = String.Format("{0} ", Localization.Localizer.Instance.Localize("forms-questInfo-transferToQuestObjectInfo"));
			switch (GetQuestTarget( user, isAchievement, state, type)) {
				case QuestTargetType.Building:
				case QuestTargetType.UpgradeKeep:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-buildingQuestAction"));
				case QuestTargetType.Technology: 
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-technologyQuestAction"));
				case QuestTargetType.SimpleTroop:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-troopQuestAction"));
				case QuestTargetType.Hospital:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-resurrectionQuestAction"));
				case QuestTargetType.Help:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-openHelpQuestAction"));
				case QuestTargetType.BunkerSendTroops:
				case QuestTargetType.BunkerUpgrade:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-bunkerQuestAction"));
				case QuestTargetType.RadarMines:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-locationQuestAction"));
				case QuestTargetType.RadarRaidLocations:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-raidLocationQuestAction"));
				case QuestTargetType.BlackMarket:
				case QuestTargetType.CreateAlliance:
				case QuestTargetType.ViralityForm:
					return Localization.Localizer.Instance.Localize ("forms-questInfo-startQuest");
				case QuestTargetType.Mail:
					return Localization.Localizer.Instance.Localize ("forms-questInfo-startQuest");
				case QuestTargetType.UserProfile:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-profileQuestAction"));
				case QuestTargetType.Ratings:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-ratingQuestAction"));
				case QuestTargetType.UnitShopInfantry:
				case QuestTargetType.UnitShopArtillery:
				case QuestTargetType.UnitShopArmored:
				case QuestTargetType.UnitShopAeroSpace:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-troopsQuestAction"));
				case QuestTargetType.Map:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-globalMapQuestAction"));
				case QuestTargetType.ScientificCenter:
					return String.Format ("{0}{1}", result, Localization.Localizer.Instance.Localize ("controls-questActionButton-scientificCenterAction"));
				case QuestTargetType.Embassy:
				case QuestTargetType.SendResources:
				case QuestTargetType.ResourceClicker:
				case QuestTargetType.TutorialQuests:
				case QuestTargetType.Profile:
				case QuestTargetType.None:
					return Localization.Localizer.Instance.Localize ("forms-questInfo-startQuest");
				case QuestTargetType.ActivateGem:
				case QuestTargetType.CraftGem:
					return Localization.Localizer.Instance.Localize ("controls-questActionButton-gemsFormAction");
			}
			return string.Empty;
		}

		/// <summary>
		/// Resolves the quest from the state reference, then decides which screen the quest leads
		/// to. Fixed prototype ids are checked first and override everything else. Next, any first
		/// completion with a raid location gives RadarRaidLocations, whatever isAchieveQuest says.
		/// Non-achievement quests are then classed by their scene object type. Achievement quests
		/// are classed by their first completion's condition, in the order server, client, stats,
		/// battle, black-market item. Anything unmatched ends at None.
		/// </summary>
		public static QuestTargetType GetQuestTarget( UserReadContext user, bool isAchieveQuest,UserRef<QuestState> state, SceneObjectType type){
			var quest = state.Get (user);
			if ( quest.PrototypeId == 215000 ||
				quest.PrototypeId == 215001 ||
				quest.PrototypeId == 70759) {
				return QuestTargetType.Profile;
			}
			// For this prototype the target depends on the signed-in social user: a non-empty
			// Facebook id gives None, otherwise the profile screen.
			if ( quest.PrototypeId == 80394 ) {
				if ( !string.IsNullOrEmpty(AppModel.Settings.SocialUser.Data.FacebookId) )
					return QuestTargetType.None;
				return QuestTargetType.Profile;
			}
			if ( quest.PrototypeId == 70756 ) {
				return QuestTargetType.ViralityForm;
			}
			if (quest.PrototypeId == 200121) {
				return QuestTargetType.Embassy;
			}
			if (quest.PrototypeId == FluentQuestId.FinishAllTutorial) {
				return QuestTargetType.TutorialQuests;
			}
			if (quest.PrototypeId == 200181) {
				return QuestTargetType.Technology;
			}
			if (quest.PrototypeId == 200125) {
				return QuestTargetType.Mail;
			}
			if (quest.PrototypeId == 200182) {
				return QuestTargetType.UpgradeKeep;
			}
			// completeon is null when there are no completions, so every later use of it sits
			// behind completionExist.
			var completionExist = quest.Completions != null && quest.Completions.Count > 0;
			var completeon = completionExist ? quest.Completions [0] : null;
			if ( completionExist && completeon.RaidLocation != null ) {
				return QuestTargetType.RadarRaidLocations;
			}
			if (!isAchieveQuest) {
				// A null type gives None; a type that is none of building, technology or troop
				// drops to the final return of None.
				if ( type == null )
					return QuestTargetType.None;
				if ( type.IsBuilding ) {
					// The bunker is the one building type routed to its own upgrade target rather
					// than the generic building screen.
					if (type.Id == BuildingTypeId.BuildingIdBunker)
						return QuestTargetType.BunkerUpgrade;
					return QuestTargetType.Building;
				}
				if ( type.IsTechnology ) {
					return QuestTargetType.Technology;
				}
				if ( type.IsTroop ) {
					return QuestTargetType.SimpleTroop;
				}
			} else if ( completionExist ) {
				// A server condition always returns inside this block, so the client, stats,
				// battle and black-market checks below run only when ByServer is null; likewise a
				// client or stats condition always returns from its own block.
				if ( completeon.ByServer != null ) {
					var code = completeon.ByServer.Code;
					switch (code) {
						case QuestCompletionByServerCode.ResurrectUnit:
							return QuestTargetType.Hospital;
						case QuestCompletionByServerCode.SendTradingUnitWithResources:
							return QuestTargetType.SendResources;
						case QuestCompletionByServerCode.ChangeSectorName:
							return QuestTargetType.UserProfile;
						case QuestCompletionByServerCode.RetrievedTroopsFromBunker:
						case QuestCompletionByServerCode.SendTroopsToBunker:
							return QuestTargetType.BunkerSendTroops;
						case QuestCompletionByServerCode.CaptureMine:
						case QuestCompletionByServerCode.CollectResourcesFromMine:
							return QuestTargetType.RadarMines;
						case QuestCompletionByServerCode.CollectResourcesFromLocalStorage:
							return QuestTargetType.ResourceClicker;
						case QuestCompletionByServerCode.CreateAlliance:
							return QuestTargetType.CreateAlliance;
						case QuestCompletionByServerCode.CraftGem:
							return QuestTargetType.CraftGem;
						case QuestCompletionByServerCode.SendTradingUnitWithDrawing:
						case QuestCompletionByServerCode.SentUnitToBunker:
						case QuestCompletionByServerCode.CollectResourcesFromOccupiedSector:
						case QuestCompletionByServerCode.CreateAcademy:
						default:
							return QuestTargetType.None;
					}
				}
				if ( completeon.ByClient != null ) {
					switch (completeon.ByClient.Code ) {
						case QuestCompletionByClientCode.OpenBlackMarket:
							return QuestTargetType.BlackMarket;
						case QuestCompletionByClientCode.OpenMail:
						case QuestCompletionByClientCode.OpenAdviser:
						case QuestCompletionByClientCode.OpenBattle:
							return QuestTargetType.Mail;
						case QuestCompletionByClientCode.OpenProfile:
							return QuestTargetType.UserProfile;
						case QuestCompletionByClientCode.OpenRatings:
							return QuestTargetType.Ratings;
						case QuestCompletionByClientCode.OpenHelp:
							return QuestTargetType.Help;
						case QuestCompletionByClientCode.OpenTowersMap:
							return QuestTargetType.Map;
						default:
							return QuestTargetType.None;
					}
				}
				if ( completeon.ByStats != null ) {
					switch (completeon.ByStats.StatsTypeId) {
						case StatsTypeId.InfantryTroopsTraining:
							return QuestTargetType.UnitShopInfantry;
						case StatsTypeId.AerospaceTroopsTraining:
							return QuestTargetType.UnitShopAeroSpace;
						case StatsTypeId.ArmouredTroopsTraining:
							return QuestTargetType.UnitShopArmored;
						case StatsTypeId.ArtilleryTroopsTraining:
							return QuestTargetType.UnitShopArtillery;
						case StatsTypeId.AttackingTroopsTraining:
							return QuestTargetType.UnitShop;
						case StatsTypeId.SuccessfulIntelligence:
						case StatsTypeId.SuccessfulAttack:
							return QuestTargetType.Map;
						case StatsTypeId.TechnologiesLearning:
						case StatsTypeId.TechnologiesUpgrading:
							return QuestTargetType.ScientificCenter;
						default:
							return QuestTargetType.None;
					}
				}
				// A battle condition with the bunker order breaks out of the switch without
				// returning, so control continues to the black-market check. Any other order, or
				// no order at all, leads to the map.
				if ( completeon.ByBattle != null ) {
					if (completeon.ByBattle.OrderId != null) {
						switch ( completeon.ByBattle.OrderId.GetValueOrDefault()) {
							case TroopsOrderId.Bunker:
								break;
							default:
								return QuestTargetType.Map;
						}
					} else {
						return QuestTargetType.Map;
					}
				}
				// Only the first approved item is looked up. A missing static type gives None, and
				// a type without chest data falls through to the final None.
				if ( completeon.ByBlackMarketItem != null && 
					completeon.ByBlackMarketItem.ItemsApproved != null && completeon.ByBlackMarketItem.ItemsApproved.Count != 0) {
					var bmPrototypeId = quest.Completions [0].ByBlackMarketItem.ItemsApproved [0];
					var bmType = StaticData.Current.BlackMarketData.GetType(bmPrototypeId);
					if ( bmType == null )
						return QuestTargetType.None;
					if (bmType.ChestData != null ) {
						return QuestTargetType.ActivateGem;
					}
                }
			}
			return QuestTargetType.None;
		}

		/// <summary>
		/// Passes on GetQuestType's exception when the first completion has no recognised
		/// condition.
		/// </summary>
		public static string GetPrefabName (List<QuestCompletion> completeons, Quest quest) {
			return DescriptionPrefabs [(int)QuestsUtils.GetQuestType (completeons, quest)];
		}

		/// <summary>
		/// Picks the sector slot a build wizard should point at for a known build-quest prototype;
		/// an id that matches no case gives null.
		/// </summary>
		public static int? GetTargetSlot( UserReadContext user, int prototypeId, int sotId){
			switch((NordsBuildQuestPrototypes)prototypeId){
				// A brewery already at level 1 on its fixed slot keeps that slot; otherwise
				// SetSlotForWizard decides.
				case NordsBuildQuestPrototypes.Brewery1:
					var brew = user.Sector.GetBuildingOnSlot((int) NordsBuildingTargetSlots.Brewery1);
					return brew != null && brew.Level == 1 ? (int) NordsBuildingTargetSlots.Brewery1 : SetSlotForWizard(user, (int)NordsBuildingTargetSlots.Brewery1, sotId);
				case NordsBuildQuestPrototypes.Bank1:
					return SetSlotForWizard(user, (int)NordsBuildingTargetSlots.Bank1, sotId);
				case NordsBuildQuestPrototypes.Bank2:
					return SetSlotForWizard(user, (int)NordsBuildingTargetSlots.Bank2, sotId);
				case NordsBuildQuestPrototypes.Warehouse1:
					return SetSlotForWizard(user, (int)NordsBuildingTargetSlots.Warehouse1, sotId);
				case NordsBuildQuestPrototypes.Warehouse2:
					return SetSlotForWizard(user, (int)NordsBuildingTargetSlots.Warehouse2, sotId);
				case NordsBuildQuestPrototypes.Barracks:
					return SetSlotForWizard(user, (int)NordsBuildingTargetSlots.Barracks, sotId);
				case NordsBuildQuestPrototypes.Brewery2:
					var brewery = user.Sector.GetBuildingOnSlot((int) NordsBuildingTargetSlots.Brewery2);
					return brewery != null && brewery.Level == 1 ? (int) NordsBuildingTargetSlots.Brewery2 : SetSlotForWizard(user, (int)NordsBuildingTargetSlots.Brewery2, sotId);
				case NordsBuildQuestPrototypes.BuyTurretPromo:
				case NordsBuildQuestPrototypes.BuyTurret:
					return SetSlotForWizard(user, (int)NordsBuildingTargetSlots.Turret, sotId);
				case NordsBuildQuestPrototypes.BuyImmortalsPromo:
				case NordsBuildQuestPrototypes.BuyImmortals:
					return SetSlotForWizard(user, (int)NordsBuildingTargetSlots.Robots, sotId);
				// The dragon lair slot is returned as is, without checking what already stands
				// there.
				case NordsBuildQuestPrototypes.BuildDragonLair:
					return (int)NordsBuildingTargetSlots.BuildDragonLair;
			}
			return null;
		}

		/// <summary>
		/// Returns targetSlot when the slot is empty, or when it holds a building of type sotId
		/// that is still in progress. Any other occupant sends the lookup to
		/// user.Sector.GetTargetSlot(sotId). Example: a fixed slot holding a finished building of
		/// type sotId is not in progress, so the sector lookup's slot is returned instead.
		/// </summary>
		private static int? SetSlotForWizard (UserReadContext user, int targetSlot, int sotId) {
			var building = user.Sector.GetBuildingOnSlot (targetSlot);
			if (building != null) {
				if (building.InProgress == false || building.TypeId != sotId) {
					return user.Sector.GetTargetSlot(sotId);
				}
			}
			return targetSlot;
		}

		public enum BuildQuestPrototypes {
			BuildWareHouse = 200105,
			BuildBank = 200106,
			BuildBarraks = 200108,
			BuildWareHouses = 200126,
			BuildBanks = 200125,
			BuyTurret = 200162,
			BuyTurretPromo = 70760,
			BuyImmortals = 200163,
			BuyImmortalsPromo = 70631
		}

		/// <summary>
		/// Prototype ids that GetTargetSlot recognises, each mapped there to a slot in
		/// NordsBuildingTargetSlots.
		/// </summary>
		public enum NordsBuildQuestPrototypes {
			Brewery1 = 200102,
			Brewery2 = 200114,

			Warehouse1 = 200106,
			Warehouse2 = 200122,
			Bank1 = 200107,
			Bank2 = 200123,
			Barracks = 200109,

			BuyTurret = 200146,
			BuyTurretPromo = 70760,
			BuyImmortals = 200163,
			BuyImmortalsPromo = 70631,
			BuildDragonLair = 200156
		}

		public enum BuildingTargetSlots {
			FirstBank = 121,
			FirstWarehouse = 120,
			Barraks = 109,
			SecondBank = 108,
			SecondWarehouse = 118,
			Turret = 1003,
			Immortals = 2004
		}

		/// <summary>
		/// Slot numbers passed to user.Sector.GetBuildingOnSlot and returned by GetTargetSlot.
		/// </summary>
		public enum NordsBuildingTargetSlots {
			Brewery1 = 21,
			Brewery2 = 20,

			Warehouse1 = 124,
			Warehouse2 = 118,
			Bank1 = 125,
			Bank2 = 134,
			Barracks = 119,

			Turret = 1008,
			Robots = 3000,
			BuildDragonLair = 100
		}
		
		/// <summary>
		/// Returned by GetQuestTarget and consumed by SetGoToText; None is the fallback for
		/// anything unmatched.
		/// </summary>
		public enum QuestTargetType{
			Building,
			BlackMarket,
			BlackmarketTroop,
			BunkerSendTroops,
			BunkerUpgrade,
			Hospital,
			Help,
			Mail,
			Map,
			RadarMines,
			RadarRaidLocations,
			Ratings,
			SimpleTroop,
			Technology,
			UnitShop,
			UnitShopInfantry,
			UnitShopArtillery,
			UnitShopArmored,
			UnitShopAeroSpace,
			UserProfile,
			Settings,
			Embassy,
			SendResources,
			ResourceClicker,
			TutorialQuests,
			BuyDrawing,
			Profile,
			CreateAlliance,
			ViralityForm,
			ScientificCenter,
			ActivateGem,
			CraftGem,
			UpgradeKeep,
			None
		}

		/// <summary>
		/// Tells whether the user's recommended quest is a building quest for the given building
		/// type id, by comparing the first completion's SotId. Returns false when there is no
		/// recommended quest, when it has no completions, or when the first completion has no
		/// building condition.
		/// </summary>
		public static bool CheckTargetBuilding (UserReadContext user, int targetBuilding) {
			var quest = user.Quests.GetRecommendedQuest ();
			if (quest == null || quest.Completions == null || quest.Completions.Count == 0) 
				return false;
			var completion = quest.Completions [0].ByBuilding;
			return completion != null && completion.SotId == targetBuilding;
		}
	}
}
