/*
 * Holds the game's static configuration: prices, limits, per-feature data blocks and the full list
 * of scene object types, each field tagged with a short JsonAttribute key. Assigning Current
 * stores the instance and then builds lookup tables and derived values from the raw lists: ids to
 * types, skill and troop dependencies, caravan maxima and paid technologies. It also triggers the
 * caches of the black market, inventory and slot data. The static helpers read everything through
 * Current, so they need it set, and most of them assume it is non-null. Technologies and their
 * drawings are paired by an id offset of 100, a convention used throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Stats;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Static.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Static
{
	public class StaticData
	{
		public const int DailyQuestsMinPrototypeId = 180000;
		public const int QuestGroupDisplayLimit = 4;
		public const int CompletedQuestsDisplayLimit = 10;
		public const int QuestsPrototypeIdCorrectionValue = 200000;
		public const int BlackMarketVipItemIdOffset = 900;
		public const int BlackMarketVipActivatorsIdOffset = 500;
		public const int BlackMarketVipPointsIdOffset = 600;
		public const int UserLevelRange = 20;
		public const int MaxCompletedDailyQuests = 10;
		public const int TroopsMovementSecondsMinRange = 60;
		public const string BraredexAllianceName = "Braredex";
		public const string BraredexAllianceLogoName = "alliance_emblem_logo_pl";
		public const string BraredexAllianceBackgroundName = "alliance_emblem_background_pl";
		public const int AllianceAchievementRate = 45;
		public const int RaidNoviceMaxWonLevel = 4;

		/// <summary>
		/// Each JsonAttribute string is the short key the Json library associates with the field
		/// below it; renaming a field leaves its key unchanged.
		/// </summary>
		[JsonAttribute("sot")]
		public List<SceneObjectType> SceneObjectTypes;
		[JsonAttribute("se")]
		public SectorExtension[] Extensions;
		[JsonAttribute("ss")]
		public SectorSkinType[] SectorSkinTypes;
		[JsonAttribute("rl")]
		public ResourcesKitLimit[] ResourcesKitsLimits;
		[JsonAttribute("rmt")]
		public ResourceMiningBoostType[] ResourceMiningBoostTypes;
		[JsonAttribute("ip15m")]
		public Resources InstantObjectPrice15Minutes;
		[JsonAttribute("ip30m")]
		public Resources InstantObjectPrice30Minutes;
		[JsonAttribute("ip1")]
		public Resources InstantObjectPrice1Hour;
		[JsonAttribute("ip5")]
		public Resources InstantObjectPrice5Hours;
		[JsonAttribute("ip10")]
		public Resources InstantObjectPrice10Hours;
		[JsonAttribute("ip")]
		public Resources InstantObjectPrice10PlusHours;
		[JsonAttribute("io")]
		public Resources InstantTroopsOrderPrice;
		[JsonAttribute("ir")]
		public Resources InstantUnitReturnPricePerHour;
		[JsonAttribute("ih")]
		public double[] InstantObjectHours;
		[JsonAttribute("mp")]
		public double InstantObjectMinPrice;
		[JsonAttribute("xp")]
		public double InstantObjectMaxPrice;
		[JsonAttribute("bmx")]
		public int BoostMaxLimit;

		[JsonAttribute("ph")]
		public double[] InstantObjectPricePerHour;
		[JsonAttribute("it")]
		public int InstantTroopsOrderPricePerHour;
		[JsonAttribute("zp")]
		public int InstantTroopsOrderMinPrice;

		[JsonAttribute("al")]
		public double AdditionalStorage;

		[JsonAttribute("trb")]
		public Resources FreeTechnologiesReseachedMiningBonusPercent;

		[JsonAttribute("cs")]
		public double CaravanSpeed;
		[JsonAttribute("cc")]
		public double CaravanCapacity;

		[JsonAttribute("ft")]
		public int FreeTroopsMaxOrderSize;
		[JsonAttribute("tps")]
		public int TroopsPerSceneObject;
		[JsonAttribute("lpd")]
		public int LoaltyProgramDays;

		[JsonAttribute("lpb")]
		public int LoaltyProgramGoldMoneyBonus = 50;

		[JsonAttribute("lb")]
		public int[] LoyaltyEveryDayBonuses;
		[JsonAttribute("sud")]
		public int SkilledUserDays;
		[JsonAttribute("sul")]
		public int SkilledUserLevel;
		[JsonAttribute("nul")]
		public int NoviceUserLevel;
		[JsonAttribute("nud")]
		public int NoviceUserDays;
		[JsonAttribute("sad")]
		public StaticAchievementData AchievementData;
		[JsonAttribute("smd")]
		public StaticMineData MineData;
		[JsonAttribute("sod")]
		public StaticSpecialOfferData SpecialOfferData;
		[JsonAttribute("scd")]
		public StaticCyborgData CyborgData;
		[JsonAttribute("ad")]
		public StaticArtifactData ArtifactData;
		[JsonAttribute("sdd")]
		public StaticDrawingData DrawingData;
		[JsonAttribute("yd")]
		public StaticAllianceData AllianceData;
		[JsonAttribute("td")]
		public StaticTowerData TowerData;
		[JsonAttribute("bd")]
		public StaticBonusData BonusData;
		[JsonAttribute("bk")]
		public StaticBlackMarketData BlackMarketData;
		[JsonAttribute("rd")]
		public StaticRaidData RaidData;
		[JsonAttribute("sx")]
		public StaticResurrectionData ResurrectionData;
		[JsonAttribute("md")]
		public StaticMobileData MobileData;
		[JsonAttribute("sa")]
		public StaticSkillData SkillData;
		[JsonAttribute("bc")]
		public StaticResourcesConversionData ResourcesConversionData;
		[JsonAttribute("sc")]
		public StaticConstructionData ConstructionData;
		[JsonAttribute("ld")]
		public StaticUserLevelData UserLevelData;
		[JsonAttribute("ku")]
		public StaticKnownUsersData KnownUsersData;
		[JsonAttribute("vd")]
		public StaticVipData VipData;
		[JsonAttribute("dd")]
		public StaticDailyQuestData DailyQuestData;
		[JsonAttribute("lp")]
		public StaticLoyalityProgramData LoyaltyProgramData;
		[JsonAttribute("sqd")]
		public StaticQuestData QuestData;
		[JsonAttribute("snd")]
		public StaticNotificationData NotificationsData;
		[JsonAttribute("id")]
		public StaticInventoryData InventoryData;
		[JsonAttribute("shd")]
		public StaticCharacterData CharacterData;
		[JsonAttribute("ais")]
		public List<AvatarInfo> AvatarInfosData;

		/// <summary>
		/// The scene object types by kind, read from SceneObjectTypes.
		/// </summary>
		public StaticObjectTypesData ObjectTypesData
		{
			// A new StaticObjectTypesData is constructed from SceneObjectTypes on every read, so
			// callers that use it repeatedly should keep the result in a local.
			get { return new StaticObjectTypesData(SceneObjectTypes); }
		}

		[JsonAttribute("uml")]
		public int UserMessagesPerDayLimit;

		[JsonAttribute("bt")]
		public int MaximumBattleReportLossesThreshold;

		[JsonAttribute("mla")]
		public long MaxLevelAttack;
		[JsonAttribute("mlr")]
		public long MaxLevelRobbery;
		[JsonAttribute("mlf")]
		public long MaxLevelReinforcement;
		[JsonAttribute("mlo")]
		public long MaxLevelOccupation;

		[JsonAttribute("rlmax")]
		public int RaidLevelupLocationMaxLevel;

		[JsonAttribute("mw")]
		public int MaxWallsPerSector;
		[JsonAttribute("mt")]
		public int MaxTowersPerSector;
		[JsonAttribute("mg")]
		public int MaxGatesPerSector;
		[JsonAttribute("dpg")]
		public int DefenseObjectsPerGates;
		[JsonAttribute("mdo")]
		public int MaxDefenseObjects;
		[JsonAttribute("mmb")]
		public long MinimalMoneyBalance;
		[JsonAttribute("bw")]
		public double BankAndWarehousePriceAndTimeCoef;
		[JsonAttribute("dmin")]
		public long MinDegradationMiningValue;
		[JsonAttribute("dmax")]
		public long MaxDegradationMiningValue;
		[JsonAttribute("bts")]
		public TimeSpan BunkerUnitTime;
		[JsonAttribute("utmin")]
		public double TroopsMovementMinTimeMinutes;
		[JsonAttribute("utmax")]
		public double TroopsMovementMaxTimeMinutes;
		[JsonAttribute("utacc")]
		public double TroopsMovementAccelerationCoef;

		[JsonAttribute("blc")]
		public Dictionary<DepositType, double> BluelightCurrencies;
		[JsonAttribute("blc2")]
		public Dictionary<DepositType, double> BluelightCurrencies2;
		[JsonAttribute("blp")]
		public double BluelightPointsPerUsd;
		[JsonAttribute("cbp")]
		public double CrystalsPerBluelightPoint;
		[JsonAttribute("cl")]
		public Dictionary<string, string> ClientLocalization;

		[JsonAttribute("rst")]
		public List<RaidLocationStoryType> RaidLocationStoryTypes;

		[JsonAttribute("tt")]
		public StaticSlotData SlotData;
		[JsonAttribute("sse")]
		public SectorSlotExtension[] SectorSlotExtensions;
		[JsonAttribute("sep")]
		public SlotExtensionPrice[] SlotExtensionPrices;

		[JsonAttribute("drl")]
		public Resources DailyIncomingResourcesLimit;

		[JsonAttribute("ttd")]
		public List<TreeElement> TechnologyTreeData;

		[JsonAttribute("std")]
		public List<TreeElement> SkillTreeData;

		[JsonAttribute("ru")]
		public int[] RobotUpgradeList;

		[JsonAttribute("wr")]
		public UserPrize[] WeeklyRatingPrizes;

		[JsonAttribute("rla")]
		public int MaxActiveLocations;

		[JsonAttribute("rlr")]
		public int MaxNewLocationsPerRefresh;

		[JsonAttribute("brl")]
		public int BonusRefreshesMaxCount;

		[JsonAttribute("lkd")]
		public int MaxLocationLevelNovice;

		[JsonAttribute("pti")]
		public long[] BraredexTowerIds;

		[JsonAttribute("pai")]
		public long? BraredexAllianceId;

		[JsonAttribute("blhs")]
		public double BoostLimitHours;

		/// <summary>
		/// This and the following private-set members are filled only by Cache, so they stay at
		/// their defaults until this instance is assigned to Current.
		/// </summary>
		public HashSet<int> PaidTechnologyIds { get; private set; }

		public double MaxCaravanCapacity { get; private set; }
		public int MaxCaravanQuantity { get; private set; }
		public int MaxConstructionBlocks { get; private set; }
		public List<int> ProtoCrystalsTechnologiesIds { get; private set; }

		/// <summary>
		/// Built from SceneObjectTypes by Cache; GetObjectType always reads the table of Current,
		/// not of the instance it is called on.
		/// </summary>
		private Dictionary<int, SceneObjectType> _scneneObjectTypeById;
		/// <summary>
		/// Maps raid location type ids found inside story types; stays null when
		/// RaidLocationStoryTypes is null, which GetRaidLocationType checks before using it.
		/// </summary>
		private Dictionary<int, RaidLocationType> _storyLocationTypeById;

		/// <summary>
		/// Keyed by a prerequisite skill id; each entry lists the skills that require it, with the
		/// level of the prerequisite they need.
		/// </summary>
		public Dictionary<int, List<SkillDependecy>> SkillsDependencies { get; private set; }

		//Troops dependencies
		public Dictionary<int, int> TroopsUpgradeTechnologiesIds { get; private set; }
		/// <summary>
		/// Each list is indexed by building level minus one and holds the troops type produced at
		/// that level, or 0 when that level produces none.
		/// </summary>
		public Dictionary<int, List<int>> BuildingTypeIdToTroopsTypeIds { get; private set; }
		public Dictionary<int, List<int>> TroopsTypeIdToBuildingTypeIds { get; private set; }

		/// <summary>
		/// Id is the dependent skill and Level the prerequisite level it needs; the prerequisite
		/// itself is the dictionary key.
		/// </summary>
		public class SkillDependecy
		{
			public int Id;
			public int Level;
		}

		static StaticData _current;
		public static StaticData Current
		{
			get { return _current; }
			set
			{
				// Current must be stored before Cache runs, because Cache and the caravan helpers
				// it calls read Current.SceneObjectTypes rather than this instance. Assigning null
				// clears Current and builds nothing.
				_current = value;
				if (_current != null)
				{
					_current.Cache();
					if (_current.BlackMarketData != null)
						_current.BlackMarketData.Cache();
					if (_current.InventoryData != null)
						_current.InventoryData.Cache();
					if (_current.SlotData != null)
						_current.SlotData.Cache();
				}
			}
		}

		/// <summary>
		/// Every table here is rebuilt from the raw lists, so it runs again on each assignment to
		/// Current.
		/// </summary>
		void Cache()
		{
			// ToDictionary throws if two scene object types share an Id, so the data must keep ids
			// unique.
			_scneneObjectTypeById = SceneObjectTypes.ToDictionary((SceneObjectType sot) => sot.Id, (SceneObjectType sot) => sot);
			MaxCaravanCapacity = GetMaxCaravanCapacity();
			MaxCaravanQuantity = GetMaxCaravanQuantity();
			// Technology tree entries whose drawing, found at the technology id plus 100, costs
			// black crystals per part. Entries with no drawing or no drawing info are dropped.
			ProtoCrystalsTechnologiesIds = TechnologyTreeData.Where(element =>
				{
					var type = GetDrawingForTechnology(element.TypeId);
					if (type == null || type.DrawingInfo == null)
					{
						return false;
					}
					return type.DrawingInfo.PricePerPart.BlackCrystals > 0;
				}).Select(element => element.TypeId).ToList();
			// For each skill, scans all skills for those listing it in RequiredSkills. Example: if
			// skill 7 requires skill 3 at level 2, entry 3 gets {Id 7, Level 2}. A skill nothing
			// depends on maps to an empty list.
			SkillsDependencies = SkillData.SkillTypes.ToDictionary(
				(SkillType type) => type.Id,
				(SkillType type) => SkillData.SkillTypes.Where(skillType => skillType.RequiredSkills != null && skillType.RequiredSkills.Any(skill => skill.SkillTypeId == type.Id)).Select(skillType =>
					{
						var requiredSkill = skillType.RequiredSkills.FirstOrDefault(skill => skill.SkillTypeId == type.Id);
						if (requiredSkill != null)
						{
							return new SkillDependecy { Id = skillType.Id, Level = requiredSkill.RequiredLevel };
						}
						return null;
					}).ToList());
			TroopsUpgradeTechnologiesIds = new Dictionary<int, int>();
			foreach (var sot in SceneObjectTypes)
			{
				if (!sot.IsTechnology)
					continue;
				// Only the first level's TroopsBonus keys are read; technologies without levels or
				// without that bonus are skipped.
				if (sot.TechnologyInfo.LevelInfos == null || sot.TechnologyInfo.LevelInfos.Length == 0)
					continue;
				if (sot.TechnologyInfo.LevelInfos[0].TroopsBonus == null)
					continue;

				foreach (var troopsTypeId in sot.TechnologyInfo.LevelInfos[0].TroopsBonus.Keys)
				{
					// Dictionary.Add throws if a troops type id already has an entry, so each
					// troop may appear in the first-level bonus of only one technology.
					TroopsUpgradeTechnologiesIds.Add(troopsTypeId, sot.Id);
				}
			}

			if (RaidLocationStoryTypes != null)
			{
				// Flattens the location types of every story type into one table keyed by id;
				// duplicate ids across stories would make ToDictionary throw.
				_storyLocationTypeById =
					RaidLocationStoryTypes.Where(type => type.RaidLocationTypes != null && type.RaidLocationTypes.Count > 0)
											.SelectMany(type => type.RaidLocationTypes)
											.ToDictionary(type => (int)type.Id, type => type);
			}

			// MaxConstructionBlocks is computed only when virality is enabled and the logistics
			// center type exists; otherwise it keeps its default of 0.
			if (AppModel.Settings.Features.ViralityEnabled)
			{
				SceneObjectType logisticsCenterType;
				_scneneObjectTypeById.TryGetValue(BuildingTypeId.BuildingIdLogisticsCenter, out logisticsCenterType);
				if (logisticsCenterType != null)
				{
					MaxConstructionBlocks = 0;
					for (int i = 0; i < logisticsCenterType.SaleableInfo.LevelInfos.Length; i++)
					{
						// The maximum is the sum of ConstructionBlockPrice over every level of the
						// logistics center. Example: prices 2, 3 and 5 give 10.
						MaxConstructionBlocks += logisticsCenterType.SaleableInfo.LevelInfos[i].ConstructionBlockPrice;
					}
				}
			}

			// Selects drawings priced in black crystals and subtracts 100 from each id to reach
			// its technology. Example: drawing 1150 yields technology 1050.
			var inProgessCrystalsTypeIds = Current.SceneObjectTypes.Where(t => t.DrawingInfo != null && t.DrawingInfo.PricePerPart != null && t.DrawingInfo.PricePerPart.BlackCrystals > 0).Select(type => type.Id - 100);
			PaidTechnologyIds = new HashSet<int>(inProgessCrystalsTypeIds);

			//Troops dependencies
			BuildingTypeIdToTroopsTypeIds = new Dictionary<int, List<int>>();
			foreach (var sot in SceneObjectTypes.Where(type => type.BuildingInfo != null))
			{
				if (sot.BuildingInfo != null && sot.BuildingInfo.LevelInfos != null)
				{
					var isTroopGenerator = false;
					var troopsIDs = new List<int>();
					foreach (var buildingLevelInfo in sot.BuildingInfo.LevelInfos)
					{
						// A building counts as a troop generator if any one of its levels names a
						// troops type; levels without one still take a 0 slot, so the list stays
						// aligned with levels.
						isTroopGenerator |= buildingLevelInfo.TroopsTypeId != null;
						troopsIDs.Add(buildingLevelInfo.TroopsTypeId ?? 0);
					}
					if (isTroopGenerator)
					{
						// Example: levels naming no troop, troop 5 and troop 5 are stored as [0,
						// 5, 5].
						BuildingTypeIdToTroopsTypeIds[sot.Id] = troopsIDs;
					}
				}
			}
			TroopsTypeIdToBuildingTypeIds = new Dictionary<int, List<int>>();
			foreach (var item in BuildingTypeIdToTroopsTypeIds)
			{
				// Zero slots are skipped, and the Contains check keeps each building at most once
				// per troop. For [0, 5, 5] under building 12, the reverse map gets 5 -> [12].
				foreach (var troopId in item.Value.Where(v => v > 0))
				{
					List<int> list;
					if (!TroopsTypeIdToBuildingTypeIds.TryGetValue(troopId, out list))
					{
						list = new List<int>();
						TroopsTypeIdToBuildingTypeIds.Add(troopId, list);
					}
					if (list.Contains(item.Key))
					{
						continue;
					}
					else
					{
						list.Add(item.Key);
					}
				}
			}
		}

		/// <summary>
		/// placeId is a zero-based index into WeeklyRatingPrizes. It returns null when Current or
		/// the prize list is missing, or when the index is outside the array.
		/// </summary>
		public static UserPrize GetWeeklyRatingGoldMoneyPrize(int placeId)
		{
			if (Current == null)
			{
				return null;
			}
			if (Current.WeeklyRatingPrizes == null || placeId < 0 || placeId >= Current.WeeklyRatingPrizes.Length)
			{
				return null;
			}
			var prize = Current.WeeklyRatingPrizes[placeId];
			return prize;
		}

		/// <summary>
		/// The inventory item power with the given id; an id the data lacks throws.
		/// </summary>
		public InventoryItemPowerInfo GetInventoryItemPowerInfo(int id)
		{
			return InventoryData.PowerInfos[id];
		}

		/// <summary>
		/// Needs Current to be set; an unknown id yields null rather than throwing.
		/// </summary>
		public static SceneObjectType GetObjectType(int id)
		{
			SceneObjectType type;
			Current._scneneObjectTypeById.TryGetValue(id, out type);
			return type;
		}

		/// <summary>
		/// The static info of that kind with that id: a technology is its scene object type. Null
		/// for an unknown id.
		/// </summary>
		public static T GetInfo<T>(DatabaseEntities.StaticDataType type, int id, object[] args) where T : class
		{
			return GetObjectType(id) as T;
		}

		/// <summary>
		/// A type with no saleable info whose first troops level has Antigen 0 falls back to its
		/// regular variant from ToRegular. If that variant has the same id there is nothing to fall
		/// back to, and the result is null. Only the level 1 saleable info is returned.
		/// </summary>
		public static SaleableLevelInfo GetTroopsSaleableLevelInfo(SceneObjectType sot)
		{
			if (sot.SaleableInfo == null && (int)sot.TroopsInfo.LevelInfos[0].Antigen == 0)
			{
				var regularId = (int)((TroopsTypeId)sot.Id).ToRegular();
				if (regularId == sot.Id)
				{
					return null;
				}
				sot = GetObjectType(regularId);
			}

			return sot.SaleableInfo == null ? null : sot.SaleableInfo.GetLevelInfo(1);
		}

		/// <summary>
		/// Drawings always count as a single level. Other saleable types count their levels that
		/// are not additional ones, and types without saleable info give 0.
		/// </summary>
		public static int GetMaxNonAdditionalLevel(SceneObjectType sot)
		{
			if (sot.DrawingInfo != null)
			{
				return 1;
			}
			var type = sot.SaleableInfo;
			return type != null ? type.LevelInfos.Count(l => !l.IsAdditionalLevel) : 0;
		}

		public static ResourceMiningBoostType GetResourceMiningBoostType(BoostTypeId id, int percentage)
		{
			// Matches on both the boost id and the exact percentage; returns null when no entry
			// matches.
			return Current.ResourceMiningBoostTypes.FirstOrDefault(type => type.BoostTypeId == id && type.Percentage == percentage);
		}

		/// <summary>
		/// Only the boost list is guarded; BlackMarketData itself must be non-null.
		/// </summary>
		public static ResourceConsumptionBonusBoostType GetResourceConsumptionBonusBoostType(BoostTypeId id, int percentage)
		{
			var boosts = Current.BlackMarketData.ResourceConsumptionBoosts;
			if (boosts == null || boosts.Count == 0)
			{
				return null;
			}

			return Current.BlackMarketData.ResourceConsumptionBoosts.FirstOrDefault(type => type.BoostTypeId == id && type.Percentage == percentage);
		}

		/// <summary>
		/// Finds every saleable type that requires the given type, recording the level at which it
		/// first needs it.
		/// </summary>
		public static IEnumerable<RequiredObject> GetDepenedRequireds(SceneObjectType type, bool ignoreDuplicates = true)
		{
			var requireds = new List<RequiredObject>();
			foreach (var sot in Current.SceneObjectTypes)
			{
				if (sot.SaleableInfo == null)
				{
					continue;
				}
				// If any level has its own RequiredObjects, the per-level lists are used and the
				// type-wide list is ignored.
				if (sot.SaleableInfo.LevelInfos.FirstOrDefault(li => li.RequiredObjects != null) != null)
				{
					for (int i = 0; i < sot.SaleableInfo.LevelInfos.Length; i++)
					{
						var li = sot.SaleableInfo.LevelInfos[i];
						if (li.RequiredObjects != null && li.RequiredObjects.Any(ro => ro.TypeId == type.Id))
						{
							// With ignoreDuplicates, only the lowest level of each type is kept.
							// Example: if levels 2 and 4 both need the type, one entry with Level
							// 2 is added. Without it, both are added.
							if (requireds.TrueForAll(o => !(o.TypeId == sot.Id)) || !ignoreDuplicates)
							{
								requireds.Add(new RequiredObject
								{
									Level = i + 1,
									RequiredType = RequiredType.SceneObject,
									TypeId = sot.Id
								});
							}
						}
					}
				}
				else
				{
					var requiredObjects = sot.SaleableInfo.RequiredObjects;
					// Types with no type-wide required objects are skipped.
					if (requiredObjects != null && requiredObjects.Any(ro => ro.TypeId == type.Id))
					{
						requireds.Add(new RequiredObject
						{
							Level = 1,
							RequiredType = RequiredType.SceneObject,
							TypeId = sot.Id
						});
					}
				}
			}
			return requireds;
		}

		/// <summary>
		/// Returns a lazy query, so the filter runs against the data of Current at the time it is
		/// enumerated, not when it is called. It returns null when Current or its type list is
		/// missing.
		/// </summary>
		public static IEnumerable<SceneObjectType> GetDependedTypes(SceneObjectType type)
		{
			if (Current == null || Current.SceneObjectTypes == null)
			{
				return null;
			}

			return Current.SceneObjectTypes.Where(sot =>
				{
					if (sot.SaleableInfo == null)
					{
						return false;
					}
					// Uses the same rule as GetDepenedRequireds: per-level requirements, when any
					// exist, replace the type-wide list.
					if (sot.SaleableInfo.LevelInfos.FirstOrDefault(li => li.RequiredObjects != null) != null)
					{
						foreach (var li in sot.SaleableInfo.LevelInfos)
						{
							if (li.RequiredObjects != null && li.RequiredObjects.FirstOrDefault(ro => ro.TypeId == type.Id) != null)
							{
								return true;
							}
						}
						return false;
					}
					return sot.SaleableInfo.RequiredObjects != null && sot.SaleableInfo.RequiredObjects.FirstOrDefault(ro => ro.TypeId == type.Id) != null;
				});
		}

		public static IEnumerable<SceneObjectType> GetDependentBuildings(SceneObjectType type, int level)
		{
			if (Current == null || Current.SceneObjectTypes == null)
			{
				return null;
			}
			// Narrows GetDependedTypes to buildings; the null guard repeats because
			// GetDependedTypes returns null in the same case.
			return GetDependedTypes(type).Where(sot => sot.IsBuilding);
		}

		public static IEnumerable<SceneObjectType> GetDependentTroops(SceneObjectType type, int level)
		{
			if (Current == null || Current.SceneObjectTypes == null)
			{
				return null;
			}
			return GetDependedTypes(type).Where(sot => sot.IsTroop);
		}

		public static SectorSkinType GetSectorSkinType(int id)
		{
			// SingleOrDefault throws if two skins share the id, and returns null if none has it.
			return Current.SectorSkinTypes.SingleOrDefault(s => s.Id == id);
		}

		public static SceneObjectType GetDrawingForTechnology(int typeId)
		{
			// A drawing's id is its technology's id plus 100; this method and the next two apply
			// that offset in opposite directions.
			return GetObjectType(typeId + 100);
		}

		public static SceneObjectType GetTechnologyForDrawing(int drawingTypeId)
		{
			return GetObjectType(drawingTypeId - 100);
		}

		public static bool IsDrawingForTechnology(int typeId, int technologyTypeId)
		{
			return typeId == technologyTypeId + 100;
		}

		/// <summary>
		/// The range is inclusive at both ends. If either bound is missing, no quest counts as a
		/// tutorial.
		/// </summary>
		public bool CheckIfQuestIsTutorial(int questId)
		{
			if (!QuestData.TutotialQuestMinPrototypeId.HasValue || !QuestData.TutotialQuestMaxPrototypeId.HasValue)
				return false;
			return
				QuestData.TutotialQuestMaxPrototypeId.HasValue && questId <= QuestData.TutotialQuestMaxPrototypeId.Value
				&& QuestData.TutotialQuestMinPrototypeId.HasValue && questId >= QuestData.TutotialQuestMinPrototypeId.Value;
		}

		/// <summary>
		/// Sums boost percentages from the last level of each building, multiplied by how many of
		/// it may be built. Types with an int.MaxValue limit are excluded from the building part.
		/// To that it adds each technology's last level, the known-users boost and, when VIP is on,
		/// the top VIP level. Example: base 1000 with 10% times a limit of 2, plus 5, 5 and 10
		/// gives 40%, so 1400.
		/// </summary>
		private double GetMaxCaravanCapacity()
		{
			double boostPercent = 0;
			foreach (var sot in Current.SceneObjectTypes)
			{
				if (sot.SaleableInfo == null)
				{
					continue;
				}
				if (sot.BuildingInfo != null && sot.BuildingInfo.LevelInfos.Length > 0 && sot.SaleableInfo.Limit != int.MaxValue)
				{
					boostPercent += (sot.BuildingInfo.LevelInfos.Last().CaravanCapacityPercent ?? 0) * sot.SaleableInfo.Limit;
				}
				if (sot.TechnologyInfo != null && sot.TechnologyInfo.LevelInfos.Length > 0)
				{
					boostPercent += sot.TechnologyInfo.LevelInfos.Last().CaravanCapacityPercent ?? 0;
				}
			}
			boostPercent += KnownUsersData.MaxCaravansCapacityBoost;
				
			if (AppModel.Settings.Features.VipEnabled)
			{
				var vipLevels = VipData.VipLevels;
				if (vipLevels != null && vipLevels.Count > 0)
				{
					boostPercent += vipLevels.Last().CaravanCapacityBonus;
				}
			}
			return CaravanCapacity + (CaravanCapacity * (boostPercent / 100));
		}

		/// <summary>
		/// Counts caravans the same way as GetMaxCaravanCapacity, without a base value, known-users
		/// or VIP terms. Building quantities are multiplied by the building's limit, and
		/// technologies add their last level's quantity once.
		/// </summary>
		private int GetMaxCaravanQuantity()
		{
			int boostQuantity = 0;
			foreach (var sot in Current.SceneObjectTypes)
			{
				if (sot.SaleableInfo == null)
				{
					continue;
				}
				if (sot.BuildingInfo != null && sot.BuildingInfo.LevelInfos.Length > 0 && sot.SaleableInfo.Limit != int.MaxValue)
				{
					boostQuantity += (sot.BuildingInfo.LevelInfos.Last().CaravanQuantity ?? 0) * sot.SaleableInfo.Limit;
				}
				if (sot.TechnologyInfo != null && sot.TechnologyInfo.LevelInfos.Length > 0)
				{
					boostQuantity += sot.TechnologyInfo.LevelInfos.Last().CaravanQuantity ?? 0;
				}
			}
			return boostQuantity;
		}

		/// <summary>
		/// Looks up RaidData first and falls back to the story location table built in Cache.
		/// </summary>
		public static RaidLocationType GetRaidLocationType(RaidLocationTypeId typeId)
		{
			var type = Current.RaidData.GetLocationType(typeId);
			if (type == null && Current._storyLocationTypeById != null)
			{
				Current._storyLocationTypeById.TryGetValue((int)typeId, out type);
			}
			return type;
		}

		/// <summary>
		/// Computed on every call and independent of the virality setting, unlike
		/// MaxConstructionBlocks. It returns 0 when the logistics center type is unknown.
		/// </summary>
		public int GetMaxConstructionBlocksQuantity()
		{
			var fort = GetObjectType(BuildingTypeId.BuildingIdLogisticsCenter);
			if (fort == null)
			{
				return 0;
			}
			int quantity = 0;
			foreach (var level in fort.SaleableInfo.LevelInfos)
			{
				quantity += level.ConstructionBlockPrice;
			}
			return quantity;
		}

		/// <summary>
		/// True only when the user has a logistics center and has not reached the maximum. The -1
		/// returned without a center fails the first test.
		/// </summary>
		public bool CheckCurrentConstructionBlocksQuantity(UserReadContext user)
		{
			var maxCbQuantity = GetMaxConstructionBlocksQuantity();
			var currentCbQuantity = GetCurrentConstructionBlocksQuantity(user);
			return currentCbQuantity >= 0 && currentCbQuantity < maxCbQuantity;
		}

		/// <summary>
		/// Differences below zero are clamped to 0.
		/// </summary>
		public int GetAvailableForBuyingConstructionBlocksQuantity(UserReadContext user)
		{
			var maxCbQuantity = GetMaxConstructionBlocksQuantity();
			var currentCbQuantity = GetCurrentConstructionBlocksQuantity(user);
			var availableCbQuantity = maxCbQuantity - currentCbQuantity;
			return availableCbQuantity >= 0 ? availableCbQuantity : 0;
		}

		/// <summary>
		/// Starts from the blocks held through the invitation and adds the price of each level
		/// already paid for. A level under construction counts as paid. Example: level 2 in
		/// progress sums the first 3 level prices.
		/// </summary>
		private int GetCurrentConstructionBlocksQuantity(UserReadContext user)
		{
			var fort = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == BuildingTypeId.BuildingIdLogisticsCenter);
			int quantity = user.Invitation.ConstructionBlocks;
			if (fort == null)
			{
				return -1;
			}

			int level = fort.InProgress ? fort.Level + 1 : fort.Level;
			for (int i = 0; i < level; i++)
			{
				quantity += fort.Type.SaleableInfo.LevelInfos[i].ConstructionBlockPrice;
			}
			return quantity;
		}

		/// <summary>
		/// The group enum's integer value is the dictionary key. It returns null when the settings
		/// are missing or the group has no entry.
		/// </summary>
		public NotificationSettingsGroupData GetNotificationGroupData(NotificationSettingsGroup group)
		{
			if (NotificationsData == null || NotificationsData.NotificationSettings == null)
			{
				return null;
			}
			NotificationSettingsGroupData notification;
			NotificationsData.NotificationSettings.TryGetValue((int)group, out notification);
			return notification;
		}

		public Dictionary<int, NotificationSettingsGroupData> GetNotificationsSettings()
		{
			return NotificationsData != null ? NotificationsData.NotificationSettings : null;
		}

		/// <summary>
		/// Every notification settings group, each with the id it is keyed by.
		/// </summary>
		public IEnumerable<NotificationSettingsGroupData> GetNotificationGroupsData()
		{
			// GroupId is written on the shared settings objects only as the sequence is
			// enumerated, so nothing is set until a caller iterates it.
			foreach (var pair in NotificationsData.NotificationSettings)
			{
				pair.Value.GroupId = pair.Key;
				yield return pair.Value;
			}
		}
	}
}
