/*
 * Describes one black market offer as read from JSON: its id, a base price, name, icon, optional
 * lifetime, purchase limit, an optional pack and a set of optional payload objects. The item's
 * kind comes from which payloads are non-null. GetItemTypeId checks them in a fixed order and
 * returns the first match, and ItemTypeId caches that answer. The stored price can be read raw
 * through OriginalPrice, while GetPrice asks the user's shop for the price that applies to that
 * user.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class BlackMarketItem
    {
        [JsonAttribute("i")]
        public int Id;

        /// <summary>
        /// Private, and read only through OriginalPrice, HasPrice and the shop's price lookup; null
        /// means the offer carries no price.
        /// </summary>
        [JsonAttribute("p")]
        Resources _price;

        [JsonAttribute("l")]
        public LocalizedText Name;

        [JsonAttribute("u")]
        public string IconUrl;

        /// <summary>
        /// Null when the JSON gives no lifetime.
        /// </summary>
        [JsonAttribute("h")]
        public TimeSpan? LifeTime;

        [JsonAttribute("k")]
        public BlackMarketPackData PackData;

        [JsonAttribute("m")]
        public int PurchaseLimit;

        /// <summary>
        /// Read only by GetItemTypeId. An item holding both key data and inventory item data is
        /// InventoryChestItems only when this is set. Otherwise the key data decides and the item
        /// is InventoryKeyItems, unless a payload checked earlier is set.
        /// </summary>
        [JsonAttribute("j")]
        public bool IsComplex;

        #region complex data
        /// <summary>
        /// Each payload below stays null unless the JSON supplies it; the first non-null one in
        /// GetItemTypeId's order sets the item's kind.
        /// </summary>
        [JsonAttribute("r")]
        public ResourceData ResourcesData;

        [JsonAttribute("n")]
        public ResourceBoostData ResourcesBoostData;

        [JsonAttribute("z")]
        public ResourceConsumptionData ResourceConsumptionData;

        [JsonAttribute("b")]
        public BoostData BoostData;

        [JsonAttribute("c")]
        public ChestData ChestData;

        [JsonAttribute("g")]
        public GemRemovalData GemRemovalData;

        [JsonAttribute("a")]
        public VipActivatorData VipActivatorData;

        [JsonAttribute("v")]
        public VipPointsData VipPointsData;

        [JsonAttribute("s")]
        public UpdateSectorData UpdateSectorData;

        [JsonAttribute("d")]
        public DiscardSkillsData DiscardSkillsData;

        [JsonAttribute("o")]
        public AdditionalRobberyData AdditionalRobberyData;

        [JsonAttribute("t")]
        public SlotActivatorData SlotActivatorData;

        [JsonAttribute("q")]
        public ConstructionPointsData ConstructionPointsData;

        [JsonAttribute("w")]
        public ConstructionWorkerData ConstructionWorkersData;

        [JsonAttribute("e")]
        public InventoryKeyData InventoryKeyData;

        [JsonAttribute("f")]
        public StaticBonusPackData StaticBonusPackData;

        [JsonAttribute("x")]
        public SectorTeleportData SectorTeleportData;

        [JsonAttribute("y")]
        public InventoryItemData InventoryItemData;

        [JsonAttribute("ct")]
        public CancelUnitData CancelUnitData;

        [JsonAttribute("rd")]
        public ResetDailyData ResetDaily;

        [JsonAttribute("ed")]
        public BlackMarketEffectData EffectData;

        [JsonAttribute("bb")]
        public BluelightBonusData BluelightBonusData;

        /// <summary>
        /// Only null is tested, so a present but empty list still makes the item
        /// AdditionalRaidLocationsItems when no earlier payload is set.
        /// </summary>
        [JsonAttribute("rl")]
        public List<RaidLocationBonusData> RaidLocationsBonusData;
        #endregion

        /// <summary>
        /// Cached kind; ItemsWithoutData also serves as the not-yet-computed marker.
        /// </summary>
        BlackMarketItemTypeId _typeId = BlackMarketItemTypeId.ItemsWithoutData;

        [JsonSkip]
        public Resources OriginalPrice { get { return _price; } }

        /// <summary>
        /// The type id a user's item of this kind carries: this item's Id.
        /// </summary>
        public int TypeId
        {
            get { return Id; }
        }

        public BlackMarketItemTypeId ItemTypeId
        {
            get
            {
                // An item with no payload resolves to ItemsWithoutData again, so it is recomputed
                // on every read. Any other kind is computed once and does not follow later changes
                // to the public payload fields.
                if (_typeId == BlackMarketItemTypeId.ItemsWithoutData)
                    _typeId = GetItemTypeId();
                return _typeId;
            }
        }

        public bool HasPrice { get { return _price != null; } }

        public Resources GetPrice()
        {
            // Opens a read context only for this lookup and disposes it; a caller that already
            // holds a UserReadContext should pass it to the other overload.
            using (var user = AppModel.ReadUser()) { return GetPrice(user); }
        }

        public bool IsInventoryChestItem
        {
            get
            {
                // True whenever both payloads are set, whether or not IsComplex is.
                return InventoryKeyData != null && InventoryItemData != null;
            }
        }

        public Resources GetPrice(UserReadContext user)
        {
            // The price is looked up by the user's shop for this item rather than read from _price
            // directly.
            return user.Shop.GetBlackMarketItemPrice(this);
        }

        public override string ToString()
        {
            // E.g. Id 7 gives 7, a colon and space, then the name's string form.
            return string.Format("{0}: {1}", Id, Name);
        }

        BlackMarketItemTypeId GetItemTypeId()
        {
            // Order settles overlaps: an item with both PackData and ResourcesData is
            // UpgradePackItems, and one with both BoostData and ChestData is BoostItems. Only the
            // complex chest case is tested ahead of PackData.
            if (IsComplex && IsInventoryChestItem)
                return BlackMarketItemTypeId.InventoryChestItems;
            else if (PackData != null)
                return BlackMarketItemTypeId.UpgradePackItems;
            else if (ResourcesData != null)
                return BlackMarketItemTypeId.ResourceItems;
            else if (ResourcesBoostData != null)
                return BlackMarketItemTypeId.ResourceBoostItems;
            else if (ResourceConsumptionData != null)
                return BlackMarketItemTypeId.ResourceConsumptionItems;
            else if (BoostData != null)
                return BlackMarketItemTypeId.BoostItems;
            else if (ChestData != null)
                return BlackMarketItemTypeId.GemChestItems;
            else if (GemRemovalData != null)
                return BlackMarketItemTypeId.GemRemovalItems;
            else if (VipActivatorData != null)
                return BlackMarketItemTypeId.VipActivatorItems;
            else if (VipPointsData != null)
                return BlackMarketItemTypeId.VipPointItems;
            else if (UpdateSectorData != null)
                return BlackMarketItemTypeId.UpdateSectorItems;
            else if (DiscardSkillsData != null)
                return BlackMarketItemTypeId.DiscardSkillItems;
            else if (AdditionalRobberyData != null)
                return BlackMarketItemTypeId.AdditionalRobberyItems;
            else if (SlotActivatorData != null)
                return BlackMarketItemTypeId.SlotActivatorItems;
            else if (ConstructionPointsData != null)
                return BlackMarketItemTypeId.ConstructionPointItems;
            else if (ConstructionWorkersData != null)
                return BlackMarketItemTypeId.ConstructionWorkerItems;
            else if (InventoryKeyData != null)
                return BlackMarketItemTypeId.InventoryKeyItems;
            else if (StaticBonusPackData != null)
                return BlackMarketItemTypeId.StaticBonusPackItems;
            else if (SectorTeleportData != null)
                return BlackMarketItemTypeId.SectorTeleportItems;
            else if (InventoryItemData != null)
                return BlackMarketItemTypeId.InventoryItems;
            else if (CancelUnitData != null)
                return BlackMarketItemTypeId.CancelUnitItems;
            else if (ResetDaily != null)
                return BlackMarketItemTypeId.ResetDailyItems;
            else if (EffectData != null)
                return BlackMarketItemTypeId.EffectItems;
            else if (BluelightBonusData != null)
                return BlackMarketItemTypeId.BluelightBonusItems;
            else if (RaidLocationsBonusData != null)
                return BlackMarketItemTypeId.AdditionalRaidLocationsItems;
            else
                return BlackMarketItemTypeId.ItemsWithoutData;
        }
    }
}
