/*
 * Bundles the BlackMarketItem being undone with optional saved states: boost, VIP, reward and
 * additional construction worker. Item is fixed at construction, and each of the other states
 * stays null until something sets it.
 */
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Vip;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket
{
    public class ItemUndoState
    {
        public ItemUndoState(BlackMarketItem item)
        {
            Item = item;
        }

        public BlackMarketItem Item { get; private set; }

        public BoostUndoState BoostState { get; set; }

        public VipUndoState VipState { get; set; }

        public RewardUndoState RewardState { get; set; }

        public ConstructionWorkerUndoState AdditionalWorkerState { get; set; }
    }
}
