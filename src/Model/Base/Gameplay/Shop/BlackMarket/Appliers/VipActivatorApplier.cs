/*
 * Activates or prolongs a VIP state item, but only for users whose VIP level is non-zero. The
 * resulting VIP state is stored and passed to the units so that they can refresh their
 * next-available dates. Undo reverses both steps in the same order.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    internal class VipActivatorApplier : ItemApplier
    {
        public VipActivatorApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.VipActivatorData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            int vipLevel = User.Vip.VipLevel;
            // At level 0 the method only logs a warning, and VipState stays unset.
            if (vipLevel == 0)
            {
                Log.Warn("Cannot activate item.");
                return;
            }

            state.VipState = User.Vip.ActivateOrProlongVipStateItem(item);
            User.Units.RefreshNextAvailableDateByVip(state.VipState);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            // Undo is also skipped at level 0, which matches an Apply that did nothing.
            if (User.Vip.VipLevel == 0)
            {
                return;
            }

            User.Vip.UndoActivateOrProlongVipStateItem(state.VipState, state.Item);
            User.Units.UndoRefreshNextAvailableDateByVip(state.VipState);
        }
    }
}
