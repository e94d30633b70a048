/*
 * Applies a UserPrize to the user's state piece by piece and can reverse it again. GivePrize
 * records in a RewardUndoState what cannot be recomputed from the prize alone: the level-up and
 * VIP outcomes and the exact black-market items it created. UndoGivePrize needs both that state
 * and the same prize. It subtracts resources, drawing parts, troops and skill points straight from
 * the prize amounts, while experience, VIP and black-market items are rolled back from the
 * recorded state.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop
{
    public class ShopWrapper : ShopWrapperReadOnly
    {
        public ShopWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
        {
        }

        /// <summary>
        /// Stores the given dictionary itself as ResurrectionPrices, so later changes to the
        /// caller's dictionary are visible through it.
        /// </summary>
        public void SerRessurectionPrices(Dictionary<int, double> prices)
        {
            ResurrectionPrices = prices;
        }

        /// <summary>
        /// Выдает игроку такие бонусы как ресурсы, очки, опыт, черный рынок, и тд.,
        /// то, чего нет в QuestRewardDistributor.GiveRewards
        /// </summary>
        public RewardUndoState GivePrize(UserPrize prize)
        {
            // Filled only by the experience, VIP and black-market rewards; UndoGivePrize reads
            // those parts back.
            var rewardState = new RewardUndoState();
            if (prize.Resources != null)
            {
                User.Resources.Add(prize.Resources);
            }
            if (prize.DrawingParts != null && prize.DrawingParts.Count > 0)
            {
                foreach (var drawingPart in prize.DrawingParts)
                {
                    User.Drawings.AddDrawingPart(drawingPart);
                }
            }
            if (prize.Troops != null)
            {
                // With MoveTroopsBonusToBunker the troops go into the bunker unit, which is
                // created when none exists, instead of into the user's general troops.
                if (!prize.MoveTroopsBonusToBunker)
                {
                    User.Troops.AddTroops(prize.Troops);
                }
                else
                {
                    var unit = User.Units.FindOrCreateInBunkerUnit();
                    unit.MergeTroopsPayload(prize.Troops);
                }
            }
            if (prize.Experience > 0)
            {
                // The result of adding points is kept because undoing experience needs it, not
                // just the amount.
                rewardState.LevelUpRewardState = User.Experience.AddPoints(prize.Experience);
            }
            if (prize.SkillPoints > 0)
            {
                User.Skills.Points += prize.SkillPoints;
            }
            if (prize.ArtifactTypes != null)
            {
            }
            if (prize.VipPoints > 0)
            {
                rewardState.VipState = User.Vip.AddPoints(prize.VipPoints);
            }
            if (prize.BlackMarketItems != null && prize.BlackMarketItems.Count > 0)
            {
                // Each key gets as many separate items as its value, e.g. {key: 3} calls AddItem
                // three times and records three items.
                foreach (var pair in prize.BlackMarketItems)
                    for (var i = 0; i < pair.Value; i++)
                    {
                        var bmItem = User.BlackMarket.AddItem(pair.Key);
                        rewardState.AddedItems.Add(bmItem);
                    }
            }
            return rewardState;
        }

        /// <summary>
        /// Откат полученной награды
        /// </summary>
        public void UndoGivePrize(RewardUndoState rewardState, UserPrize prize)
        {

            if (prize.Resources != null)
            {
                User.Resources.Substract(prize.Resources);
            }
            if (prize.DrawingParts != null && prize.DrawingParts.Count > 0)
            {
                foreach (var drawingPart in prize.DrawingParts)
                {
                    User.Drawings.RemoveDrawingPart(drawingPart);
                }
            }
            // Must follow the same branch as GivePrize, so the prize's MoveTroopsBonusToBunker
            // flag has to be unchanged between the two calls.
            if (prize.Troops != null)
            {
                if (!prize.MoveTroopsBonusToBunker)
                {
                    User.Troops.RemoveTroops(prize.Troops);
                }
                else
                {
                    var unit = User.Units.FindInBunkerUnit();
                    unit.TroopsPayload.Troops.RemoveTroops(prize.Troops);
                    // A bunker unit left with no troops after the removal is dropped from the
                    // user's units.
                    if (unit.TroopsPayload.Troops.IsEmpty)
                    {
                        User.Units.Remove(unit);
                    }
                }
            }
            if (prize.Experience > 0)
            {
                User.Experience.RemovePoints(rewardState.LevelUpRewardState, prize.Experience);
            }
            if (prize.SkillPoints > 0)
            {
                User.Skills.Points -= prize.SkillPoints;
            }
            if (prize.ArtifactTypes != null)
            {
            }
            if (prize.VipPoints > 0)
            {
                User.Vip.UndoAddPoints(rewardState.VipState, prize.VipPoints);
            }
            if (prize.BlackMarketItems != null && prize.BlackMarketItems.Count > 0)
            {
                // Removes exactly the item instances recorded by GivePrize rather than looking
                // them up by the prize's keys.
                foreach (var blackMarketItem in rewardState.AddedItems)
                    User.BlackMarket.RemoveItem(blackMarketItem);
            }
        }
    }
}
