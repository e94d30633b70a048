/*
 * Adds construction blocks for black-market items carrying construction-point data, scaled by the
 * purchased count and capped by the static maximum.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    public class ConstructionPointsApplier : ItemApplier
    {
        public ConstructionPointsApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.ConstructionPointsData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            // Example: 5 points per item with count 3 gives 15 blocks to add.
            int toAdd = item.ConstructionPointsData.ConstructionPoints*count;

            // With 90 current blocks and a maximum of 100, 15 + 90 > 100, so nothing is added and
            // ItemsChanged is not enqueued; the purchase is skipped rather than clamped.
            if (toAdd + User.Invitation.ConstructionBlocks > StaticData.Current.MaxConstructionBlocks)
            {
                return;
            }

            User.Invitation.ConstructionBlocks += toAdd;
            User.BlackMarket.ItemsChanged.Enqueue();
        }

        public override void Undo(ItemUndoState state, int count)
        {
            // Recomputes the same amount from the item recorded in the undo state, so count must
            // match the value used for Apply.
            int toAdd = state.Item.ConstructionPointsData.ConstructionPoints*count;

            if (User.Invitation.ConstructionBlocks <= StaticData.Current.MaxConstructionBlocks)
            {
                User.Invitation.ConstructionBlocks -= toAdd;
            }
        }
    }
}
