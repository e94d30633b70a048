/*
 * Per-user black market state: purchase counters, bought counts per scene object type and per pack
 * type, purchase counts per id, and the owned items. Update copies a newer copy into this one and
 * merges the owned items by id into BlackMarketItemsById. It then refreshes the user's cached
 * black market data and queues ItemsChanged. CalcHash combines the counters and collections into
 * one int.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket
{
    public class UserBlackMarketData : IUpdatable<UserBlackMarketData>
    {
        [JsonAttribute("l")]
        public long LastItemId;

        [JsonAttribute("sc")]
        public int StrategyTroopsPurchasesCount;

        [JsonAttribute("tc")]
        public int TroopsPurchasesCount;

        [JsonAttribute("dc")]
        public int DrawingsPurchasesCount;

        [JsonAttribute("bc")]
        public int BuildingsPurchasesCount;

        [JsonAttribute("cc")]
        public int CaravansCapacityPurchasesCount;

        [JsonAttribute("a")]
        public Dictionary<int, int> BoughtCountBySceneObjectTypeId;

        [JsonAttribute("by")]
        public List<UserBlackMarketItem> BlackMarketItems;

        [JsonAttribute("pt")]
        public Dictionary<int, int> CountByBlackMarketPackType;

        [JsonAttribute("c")]
        public Dictionary<int, int> PurchaseCountById;

        [JsonSkip]
        public Dictionary<long, UserBlackMarketItem> BlackMarketItemsById;

        public void Update(UserEditContext user, UserBlackMarketData other)
        {
            LastItemId = other.LastItemId;
            StrategyTroopsPurchasesCount = other.StrategyTroopsPurchasesCount;
            TroopsPurchasesCount = other.TroopsPurchasesCount;
            DrawingsPurchasesCount = other.DrawingsPurchasesCount;
            BuildingsPurchasesCount = other.BuildingsPurchasesCount;
            CaravansCapacityPurchasesCount = other.CaravansCapacityPurchasesCount;
            BoughtCountBySceneObjectTypeId = other.BoughtCountBySceneObjectTypeId;
            CountByBlackMarketPackType = other.CountByBlackMarketPackType;

            // ToDictionary throws if the list is null or if two entries share an Id.
            var items = other.BlackMarketItems.ToDictionary(i => i.Id);
            // UpdatableUtils.UpdateAll merges the keyed items into BlackMarketItemsById through
            // the ref field. The callback gets the edit context and an item, and reports the type
            // id to notifications when the item's static type carries StaticBonusPackData.
            UpdatableUtils.UpdateAll(user, ref BlackMarketItemsById, items, (u, i) =>
                {                    
                    var type = StaticData.Current.BlackMarketData.GetType((int)i.TypeId);
                    if (type.StaticBonusPackData != null)
                    {
                        u.Notifications.StaticBonusItemReceived(type.Id);
                    }
                });

            // Runs after the merge, so the refreshed cache and the ItemsChanged listeners see the
            // new item set.
            user.BlackMarket.UpdateCachedData();
            user.BlackMarket.ItemsChanged.Enqueue();
        }

        public int CalcHash()
        {
            // Counters are folded in by multiplying by 397 and xoring; e.g. counts 1 and 2 give
            // (1*397)^2 = 399 after the second step.
            int hash = StrategyTroopsPurchasesCount;
            hash = (hash * 397) ^ TroopsPurchasesCount;
            hash = (hash * 397) ^ DrawingsPurchasesCount;
            hash = (hash * 397) ^ BuildingsPurchasesCount;
            hash = (hash * 397) ^ CaravansCapacityPurchasesCount;
            // Each pair is hashed as (Key*397)^Value, since * binds tighter than ^.
            hash = (hash * 397) ^ UpdatableUtils.CalcHash(BoughtCountBySceneObjectTypeId, kvp => kvp.Key * 397 ^ kvp.Value);
            // A null map contributes 0; otherwise each item contributes its GetHashCode value.
            hash = (hash * 397) ^ (BlackMarketItemsById == null
                                       ? 0
                                       : UpdatableUtils.CalcHash(BlackMarketItemsById, item => item.GetHashCode()));
            hash = (hash * 397) ^ (CountByBlackMarketPackType == null
                                           ? 0
                                           : CountByBlackMarketPackType.GetHashCode());
            return hash;
        }
    }
}
