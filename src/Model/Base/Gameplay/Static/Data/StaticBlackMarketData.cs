/*
 * Static black market settings read from JSON: purchase limits and minimum levels, prices, troop
 * and building tables, boosts on sale, the item list and bonus packs. Cache must run once Items is
 * set. It builds the id map, the key map by technology and rareness, the chest lists by technology
 * and the list of worker item ids. BlackMarketItemsByTypeId and ArtefactPacksByTechnology are
 * built on first read and then kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Model.Base.Gameplay.Static.Data
{
	public class StaticBlackMarketData
	{
		[Json.Json("l")] public Dictionary<int, int> TotalLimitByDefensiveBuildingTypeId;
		[Json.Json("sc")] public int StrategyTroopsPurchasesDailyLimit;
		[Json.Json("tc")] public int TroopsPurchasesDailyLimit = 20;
		[Json.Json("bc")] public int BuildingsPurchasesDailyLimit;
		[Json.Json("dc")] public int DrawingsPurchasesDailyLimit = 20;
		[Json.Json("ls")] public int StrategyTroopsMinimalUserLevel;
		[Json.Json("lt")] public int TroopsMinimalUserLevel;
		[Json.Json("ld")] public int DrawingsMinimalUserLevel;
		[Json.Json("lb")] public int BuildingsMinimalUserLevel;
		[Json.Json("lm")] public int MissilesMinimalUserLevel;
		[Json.Json("t")] public Dictionary<int, int> PriceByTechnologyId;
		[Json.Json("a")] public BlackMarketTroopsType[] TroopTypes;
		[Json.Json("b")] public int[][] DefensiveBuildingTypeIdsByLevel;
		[Json.Json("cd")] public List<int> ClosedDrawingsTechnologyIds;
		[Json.Json("cc")] public List<CaravansCapacityBoostType> CaravansCapacityBoosts;
		[Json.Json("eu")] public List<ExtraFavoriteUsersBoostType> ExtraFavoriteUsersBoosts;
		[Json.Json("rc")] public List<ResourceConsumptionBonusBoostType> ResourceConsumptionBoosts;
		[Json.Json("s")] public int SkillPointBlackCrystalPrice;
		[Json.Json("i")] public List<BlackMarketItem> Items;
		[Json.Json("il")] public Dictionary<int, int> ItemsPerLevel;
		[Json.Json("fp")] public Dictionary<int, UserPrize> StaticBonusPacks;
		[Json.Json("dp")] public double DiscountPercent;

		/// <summary>
		/// Filled only by Cache, so GetType and the indexer need Cache to have run.
		/// </summary>
		[Json.JsonSkip] private Dictionary<int, BlackMarketItem> _itemById;
		[Json.JsonSkip] public List<int> AdditionalWorkersIds;
		/// <summary>
		/// Maps a key's required technology, then its rareness, to the key item; filled by Cache.
		/// </summary>
		[Json.JsonSkip] public Dictionary<int, Dictionary<InventoryItemRareness, BlackMarketItem>> InventoryKeyByTierAndRareness;
		/// <summary>
		/// Maps a required technology id to the chest items that need it; filled by Cache.
		/// </summary>
		[Json.JsonSkip] public Dictionary<int, List<BlackMarketItem>> InventoryChestsByTechnology;

		[Json.JsonSkip] private Dictionary<int, List<BlackMarketItem>> _blackMarketItemsByTypeId;
		[Json.JsonSkip] private Dictionary<int, List<BlackMarketItem>> _artefactPacksByTechnology;

		/// <summary>
		/// An unknown id yields null, the default out value of TryGetValue.
		/// </summary>
		public BlackMarketItem GetType(int typeId) {
			BlackMarketItem itemType;
			_itemById.TryGetValue(typeId, out itemType);
			return itemType;
		}

		/// <summary>
		/// The goods of the hero's inventory: the keys and the chests, the items that carry key data.
		/// </summary>
		public List<BlackMarketItem> GetGeneralBlackMarket() {
			// Returns a new list on each call, in the order of Items; complex keys are included
			// here, unlike in the key map.
			return Items.FindAll(i => i.InventoryKeyData != null);
		}

		public BlackMarketItem this[int typeId] {
			get { return GetType(typeId); }
		}

		/// <summary>
		/// Built once and kept, so later changes to Items are not reflected.
		/// </summary>
		public Dictionary<int, List<BlackMarketItem>> BlackMarketItemsByTypeId {
			get { return _blackMarketItemsByTypeId ?? (_blackMarketItemsByTypeId = CreateTypeIdsDictionary()); }
		}

		/// <summary>
		/// For each technology that has inventory chests, its artefact pack, which goes by the
		/// technology's id. Built once on first read, after Cache.
		/// </summary>
		public Dictionary<int, List<BlackMarketItem>> ArtefactPacksByTechnology {
			get {
				// Each list holds one built item whose Id is the technology id and whose pack data
				// is marked as artifact.
				return _artefactPacksByTechnology ?? (_artefactPacksByTechnology = InventoryChestsByTechnology.ToDictionary(p => p.Key,
					p => new List<BlackMarketItem> { new BlackMarketItem { Id = p.Key, PackData = new BlackMarketPackData { IsArtifact = true } } }));
			}
		}

		/// <summary>
		/// All three rarenesses of a tier need the same technology; any id outside the twelve chest
		/// cases throws.
		/// </summary>
		private int GetInventoryChestRequiredTechnology(BlackMarketItemId typeId) {
			switch (typeId) {
			case BlackMarketItemId.InventoryChestTier1Uncommon:
			case BlackMarketItemId.InventoryChestTier1Rare:
			case BlackMarketItemId.InventoryChestTier1Epic:
				return 1058;
			case BlackMarketItemId.InventoryChestTier2Uncommon:
			case BlackMarketItemId.InventoryChestTier2Rare:
			case BlackMarketItemId.InventoryChestTier2Epic:
				return 1062;
			case BlackMarketItemId.InventoryChestTier3Uncommon:
			case BlackMarketItemId.InventoryChestTier3Rare:
			case BlackMarketItemId.InventoryChestTier3Epic:
				return 1065;
			case BlackMarketItemId.InventoryChestTier4Uncommon:
			case BlackMarketItemId.InventoryChestTier4Rare:
			case BlackMarketItemId.InventoryChestTier4Epic:
				return 1070;
			}
			throw new ArgumentException("Unknown tier for inventory chest");
		}

		/// <summary>
		/// Replaces every map Cache fills with fresh ones built from Items, but leaves the two
		/// lazily built dictionaries as they are.
		/// </summary>
		public void Cache() {
			_itemById = new Dictionary<int, BlackMarketItem>();
			InventoryKeyByTierAndRareness = new Dictionary<int, Dictionary<InventoryItemRareness, BlackMarketItem>>();
			InventoryChestsByTechnology = new Dictionary<int, List<BlackMarketItem>>();
			AdditionalWorkersIds = new List<int>();

			foreach (var itemType in Items) {
				// Add throws on a repeated id, so item ids must be unique.
				_itemById.Add(itemType.Id, itemType);
				if (itemType.ConstructionWorkersData != null) {
					AdditionalWorkersIds.Add(itemType.Id);
				}

				// Only non-complex key items enter the key map; a complex key falls through to the
				// chest check.
				if (itemType.InventoryKeyData != null && !itemType.IsComplex) {
					var requiredTier = itemType.InventoryKeyData.RequiredTechnology;
					var rareness = itemType.InventoryKeyData.Rareness;
					if (!InventoryKeyByTierAndRareness.ContainsKey(requiredTier)) {
						InventoryKeyByTierAndRareness.Add(requiredTier, new Dictionary<InventoryItemRareness, BlackMarketItem> {{rareness, itemType}});
					} else {
						// A second key with the same technology and rareness makes Add throw.
						InventoryKeyByTierAndRareness[requiredTier].Add(rareness, itemType);
					}
				} else if (itemType.IsInventoryChestItem) {
					var requiredTechnology = GetInventoryChestRequiredTechnology((BlackMarketItemId)itemType.Id);
					if (!InventoryChestsByTechnology.ContainsKey(requiredTechnology)) {
						InventoryChestsByTechnology.Add(requiredTechnology, new List<BlackMarketItem>() {itemType});
					} else {
						InventoryChestsByTechnology[requiredTechnology].Add(itemType);
					}
				}
			}
		}

		/// <summary>
		/// One empty list per BlackMarketItemTypeId value gives every type an entry even when it
		/// has no items; an item whose ItemTypeId is not an enum value throws KeyNotFoundException.
		/// </summary>
		private Dictionary<int, List<BlackMarketItem>> CreateTypeIdsDictionary() {
			var dictionary = new Dictionary<int, List<BlackMarketItem>>();
			var typeIds = (int[]) Enum.GetValues(typeof (BlackMarketItemTypeId));
			foreach (var typeId in typeIds) {
				dictionary.Add(typeId, new List<BlackMarketItem>());
			}
			foreach (var itemType in Items) {
				dictionary[(int) itemType.ItemTypeId].Add(itemType);
			}
			return dictionary;
		}
	}
}
