/*
 * Grants the item's bluelight prize through the shop and keeps the shop's reward state so that the
 * grant can be reversed.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    public class BluelightApplier : ItemApplier
    {
        public BluelightApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.BluelightBonusData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            // Undo passes this stored RewardState back together with the same prize, read from
            // state.Item. The count argument is ignored, so one prize is given per call.
            state.RewardState = User.Shop.GivePrize(item.BluelightBonusData.Prize);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            User.Shop.UndoGivePrize(state.RewardState, state.Item.BluelightBonusData.Prize);
        }
    }
}
