/*
 * Adds the item's VIP points and keeps the returned VIP state so that the addition can be
 * reversed.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    internal class VipPointsApplier : ItemApplier
    {
        public VipPointsApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.VipPointsData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            // The count argument is ignored, so points are added once per call; Undo subtracts the
            // same amount read from state.Item.
            state.VipState = User.Vip.AddPoints(item.VipPointsData.Points);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            User.Vip.UndoAddPoints(state.VipState, state.Item.VipPointsData.Points);
        }
    }
}
