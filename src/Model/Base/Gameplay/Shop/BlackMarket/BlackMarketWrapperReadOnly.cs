using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket {
    
    /// <summary>
    /// Read only
    /// </summary>
    public abstract class BlackMarketWrapperReadOnly {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int StrategyTroopsPurchasesCount { 
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.StrategyTroopsPurchasesCount : 0; } 
        }
        public int TroopsPurchasesCount { 
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.TroopsPurchasesCount : 0; } 
        }
        public int DrawingsPurchasesCount { 
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.DrawingsPurchasesCount : 0; } 
        }
        public int BoughtResourceItemsCount {
            get { return CommonData.BoughtResourceKitIds != null ? CommonData.BoughtResourceKitIds.Count : 0; }
        }

        public int BoughtLimitedResourceItemsCount {
            get { return CommonData.BoughtResourceKitIds == null ? 0 : CommonData.BoughtResourceKitIds.Count(i => {
                var type = StaticData.Current.BlackMarketData.GetType(i);
                if (type == null) return false;
                // Kits with no positive construction item amount are the limited ones; kit ids
                // with no static type are not counted.
                return type.ResourcesData.Resources.ConstructionItems <= 0;
            }); } 
        }

        public long LastItemId { 
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.LastItemId : 0; } 
        }

        public int ResetDailyQuestCount {
            get {
                if (GameData.QuestData == null) return 0;
                if (GameData.QuestData.DailyData == null) return 0;
                return GameData.QuestData.DailyData.UsedBlackMarketItemResetDailyCount;
            }
        }

        public UserEvent ItemsChanged = new UserEvent("BlackMarketWrapper.ItemsChanged");
        public UserEvent ResourcePacksLimitChanged = new UserEvent("BlackMarketWrapper.ResourcePacksLimitChanged");

        /// <summary>
        /// This wrapper read only, with the caravan capacity and extra favourite users boosts on
        /// sale (static data).
        /// </summary>
        public BlackMarketWrapperReadOnly ReadOnly { get { return this; } }
        public IEnumerable<Static.Data.CaravansCapacityBoostType> CaravanBoostAmounts { get { return StaticData.Current.BlackMarketData.CaravansCapacityBoosts; } }
        public IEnumerable<ExtraFavoriteUsersBoostType> ExtraFavoriteUsersBoostAmounts { get { return StaticData.Current.BlackMarketData.ExtraFavoriteUsersBoosts; } }

        /// <summary>
        /// The goods by technology: for each technology that has inventory chests, its artefact
        /// pack, which goes by the technology's id.
        /// </summary>
        public Dictionary<int, List<BlackMarketItem>> BlackMarketGoods
        {
            get { return StaticData.Current.BlackMarketData.ArtefactPacksByTechnology; }
        }

        /// <summary>
        /// Unlike the counters above, this dereferences BlackMarketData without a null check, and
        /// it yields null rather than an empty collection when no items are loaded.
        /// </summary>
        public ICollection<UserBlackMarketItem> BoughtItems { get { return GameData.BlackMarketData.BlackMarketItemsById == null ? null : GameData.BlackMarketData.BlackMarketItemsById.Values; } }

        /// <summary>
        /// The items the user holds; empty, never null.
        /// </summary>
        public IEnumerable<UserBlackMarketItem> Items { get { return (IEnumerable<UserBlackMarketItem>)BoughtItems ?? new UserBlackMarketItem[0]; } }
        
        protected readonly ItemApplier[] Appliers;
        protected readonly UserGameData GameData;
        protected readonly UserCommonData CommonData;
        protected readonly UserWrapper User;
        
        protected Dictionary<int, int> CountById = new Dictionary<int, int>(); 

        protected BlackMarketWrapperReadOnly(User user, UserWrapper wrapper) {
            // Both data objects must be updatable because the constructor rewrites the item
            // storage below.
            GameData = user.GameData.MustBeUpdatable();
            CommonData = user.GameData.CommonData.MustBeUpdatable();
            User = wrapper;
            
            if (GameData.BlackMarketData != null && GameData.BlackMarketData.BlackMarketItems != null) {
                // The list is turned into an id-keyed map once and the list field is cleared, so
                // later code reads only BlackMarketItemsById; a duplicate Id makes ToDictionary
                // throw here.
                GameData.BlackMarketData.BlackMarketItemsById = GameData.BlackMarketData.BlackMarketItems
                    .ToDictionary(i => i.Id);
                GameData.BlackMarketData.BlackMarketItems = null;
            }
                
            
            // One applier per item effect type, each built on the same user wrapper and game data.
            Appliers = new ItemApplier[] {
                new ConstructionPointsApplier(User, GameData),
                new ConstructionWorkersApplier(User, GameData),
                new ResourceConsumptionApplier(User, GameData),
                new ResourcesApplier(User, GameData),
                new ResourcesBoostApplier(User, GameData),
                new StaticBonusPackApplier(User, GameData),
                new VipActivatorApplier(User, GameData),
                new VipPointsApplier(User, GameData),
                new BluelightApplier(User, GameData),
                new AdditionalRaidLocationsApplier(User, GameData)
            };
        }

        public int GetPurchasedItemsCount(int id)
        {
            if (GameData.BlackMarketData == null)
                return 0;
            
            int result;
            // An id that was never bought, or a missing counter map, reads as 0.
            return GameData.BlackMarketData.PurchaseCountById == null || !GameData.BlackMarketData.PurchaseCountById.TryGetValue(id, out result) ? 0 : result;
        }

        public bool HasItems(int typeId) {
            var itemType = StaticData.Current.BlackMarketData.GetType(typeId);
            if (itemType == null) return false;
            return HasItems(itemType);
        }

        public bool HasItems(BlackMarketItem item) {
            if (GameData.BlackMarketData == null || GameData.BlackMarketData.BlackMarketItemsById == null) {
                return false;
            }
            // Matches bought items by type id and counts only those not yet expired, passing the
            // type along to skip a second static lookup.
            return GameData.BlackMarketData.BlackMarketItemsById.Values.Any(i => (int)i.TypeId == item.Id && !IsItemExpired(i, item));
        }

        public int GetItemsCount(int typeId)
        {
            var itemType = StaticData.Current.BlackMarketData.GetType(typeId);
            if (itemType == null) return 0;
            return GetItemsCount(itemType);
        }

        public int GetItemsCount(BlackMarketItem item)
        {
            var result = 0;

            if (item == null) return result;
            // Timed types are counted live from the bought items so expired ones drop out; untimed
            // types are read from CountById instead.
            if (item.LifeTime != null) {
                return GetExpirableItemsCount(item);
            }

            // An id absent from CountById leaves result at 0.
            CountById.TryGetValue(item.Id, out result);
            return result;
        }

        public int GetAllItemsCount() {
            // Expects BlackMarketData and its item map to be present; there is no null guard here.
            return GameData.BlackMarketData.BlackMarketItemsById.Values.Count(item => !IsItemExpired(item));
        }

        public bool IsItemExpired(UserBlackMarketItem item, BlackMarketItem itemType = null) {
            if (item == null) throw new ArgumentNullException("item");
            if (itemType == null) itemType = StaticData.Current.BlackMarketData.GetType((int)item.TypeId);
            // A type id missing from static data is logged and treated as not expired, so such
            // items still count as owned.
            if (itemType == null) {
                Log.ErrorFormat("Unknown itemType [Type = {0}]", item.TypeId);
                return false;
            }
            // A missing lifetime on the type or a missing add time on the item counts as never
            // expiring.
            if (itemType.LifeTime == null || item.TimeAdded == null) return false;
            // An item is expired when its add time plus the type's lifetime has reached normalized
            // time, e.g. added at 1000 with lifetime 300 it is expired from 1300 on; items not
            // flagged as expirable never expire.
            return item.IsExpirable && (item.TimeAdded + itemType.LifeTime <= User.Normalization.Time);
        }

        public bool BoughtVipActivatorExist() {
            if (GameData.BlackMarketData == null) {
                return false;
            }
            if (GameData.BlackMarketData.BlackMarketItemsById == null) {
                return false;
            }
            // Returns on the first bought item whose type carries VIP activator data, whether or
            // not that item has expired.
            foreach (var item in GameData.BlackMarketData.BlackMarketItemsById.Values) {
                var type = StaticData.Current.BlackMarketData.GetType((int)item.TypeId);
                if (type != null) {
                    if (type.VipActivatorData != null) {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool BoughtVipPointsExist() {
            if (GameData.BlackMarketData == null) {
                return false;
            }
            if (GameData.BlackMarketData.BlackMarketItemsById == null) {
                return false;
            }
            foreach (var item in GameData.BlackMarketData.BlackMarketItemsById.Values) {
                var type = StaticData.Current.BlackMarketData.GetType((int)item.TypeId);
                if (type != null) {
                    if (type.VipPointsData != null) {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool BoughtSendingTroopsBoostExist() {
            if (GameData.BlackMarketData == null) {
                return false;
            }
            if (GameData.BlackMarketData.BlackMarketItemsById == null) {
                return false;
            }
            foreach (var item in GameData.BlackMarketData.BlackMarketItemsById.Values) {
                var type = StaticData.Current.BlackMarketData.GetType((int)item.TypeId);
                if (type != null) {
                    if (type.BoostData != null) {
                        // Only boosts with a positive speed-up coefficient count; other boost
                        // types are ignored.
                        if (type.BoostData.SpeedUpCoeficient > 0) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A null requirement map means nothing is required, so it passes; otherwise every pack
        /// type must be owned in at least the given count.
        /// </summary>
        public bool HasPackItems(Dictionary<int, int> packsItems) {
            if (packsItems == null) {
                return true;
            }
            var strategyPackIds = GameData.BlackMarketData;
            if (strategyPackIds == null) {
                return false;
            }
            foreach (var kvp in packsItems) {
                // Keys are pack type values stored as ints and cast back for the per-type check.
                var typeId = (BlackMarketPackType)kvp.Key;
                var count = kvp.Value;
                if (!HasPackItems(typeId, count)) {
                    return false;
                }
            }
            return true;
        }

        public int GetPackItemsCount(BlackMarketPackType typeId) {
            var strategyPackIds = GameData.BlackMarketData;
            if (strategyPackIds == null || strategyPackIds.CountByBlackMarketPackType == null) {
                return 0;
            }
            int count;
            // A pack type with no entry leaves count at 0.
            strategyPackIds.CountByBlackMarketPackType.TryGetValue((int) typeId, out count);
            return count;
        }

        public bool HasPackItems(BlackMarketPackType typeId, int count) {
            var packCount = GetPackItemsCount(typeId);
            // A required count of 0 or less is always met.
            return packCount >= count;
        }
        
        private int GetExpirableItemsCount(BlackMarketItem itemType) {
            // Only valid for types with a lifetime; callers route untimed types through CountById.
            if (itemType == null || itemType.LifeTime == null) throw new ArgumentException("itemType");
            return GameData.BlackMarketData == null || BoughtItems == null ? 0 : BoughtItems.Count(item => (int)item.TypeId == itemType.Id && !IsItemExpired(item));
        }
    }
}
