/*
 * Records what a quest reward changed so it can be undone. QuestWrapper.AddReward fills AddedItems
 * and LevelUpRewardState, and RemoveReward reads them back. AddedItems starts as an empty list.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Vip;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class RewardUndoState
    {
        public List<UserBlackMarketItem> AddedItems { get; private set; }
        public RewardUndoState LevelUpRewardState { get; set; }
        public VipUndoState VipState { get; set; }
        public BoostUndoState BoostState { get; set; }
        public bool LevelUp { get; set; }

        public RewardUndoState()
        {
            AddedItems = new List<UserBlackMarketItem>();
        }
    }
}
