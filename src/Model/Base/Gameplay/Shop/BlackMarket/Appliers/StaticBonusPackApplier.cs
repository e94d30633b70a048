/*
 * Grants a predefined prize pack looked up by the item's Id in the static black-market data, and
 * reverses it using the same lookup.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    public class StaticBonusPackApplier : ItemApplier
    {
        public StaticBonusPackApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.StaticBonusPackData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            UserPrize bonusPack;
            // When the Id is missing, the method logs a warning, gives nothing, and leaves
            // RewardState unset; the count argument is never used.
            if (!StaticData.Current.BlackMarketData.StaticBonusPacks.TryGetValue(item.Id, out bonusPack))
            {
                Log.Warn("No such bonus pack");
                return;
            }

            state.RewardState = User.Shop.GivePrize(bonusPack);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            UserPrize bonusPack;
            // The pack is looked up again by Id rather than stored, so Undo depends on the static
            // data still containing the same entry. If the entry is missing, only a warning is
            // logged.
            if (!StaticData.Current.BlackMarketData.StaticBonusPacks.TryGetValue(state.Item.Id, out bonusPack))
            {
                Log.Warn("No such bonus pack");
                return;
            }

            User.Shop.UndoGivePrize(state.RewardState, bonusPack);
        }
    }
}
