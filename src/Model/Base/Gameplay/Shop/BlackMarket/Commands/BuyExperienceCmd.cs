/*
 * Buys enough experience for the next level with black-market resources. Validate fixes the
 * amount, capped by the feature settings, and takes the price from the shop. PreEdit charges that
 * price and adds the points. Undo refunds the price and removes the same amount, using the state
 * that AddPoints returned.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using Assets.Model.Base.Common.Analytics;
    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Common.Settings;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Quests;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Network.GameServer;
    using Json;

    public class BuyExperienceCmd : UserEditCmd<int, BuyExperienceCmd.Output>
    {
        private Resources _price;
        private long _experience;
        private RewardUndoState _undoState;


        public BuyExperienceCmd()
        {
            using (UserReadContext user = AppModel.ReadUser())
            {
                // The input is the level after the current one, read once at construction inside a
                // read context that the using block disposes.
                Init("BlackMarket.BuyExperience", user.Experience.Level + 1);
            }
        }

        protected override void Validate(UserReadContext user, int nextLevel)
        {
            BlackMarketSettings blackMarketSettings = AppModel.Settings.Features.BlackMarket;
            _experience = user.Experience.GetNeededExperience();

            // The needed amount is cut to the saleable maximum; for example, 5000 needed with a
            // maximum of 3000 buys 3000.
            bool overflow = _experience > blackMarketSettings.SaleableExperienceMaxCount;
            if (overflow)
                _experience = blackMarketSettings.SaleableExperienceMaxCount;

            _price = user.Shop.GetExperiencePrice();
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy experience");

            // A maximum level of zero or less turns this check off. Otherwise a user at or above
            // it, for example level 20 with a maximum of 20, is rejected.
            if (blackMarketSettings.SaleableExperienceMaxLevel > 0 && blackMarketSettings.SaleableExperienceMaxLevel <= user.Experience.Level)
                throw new ClientLogicException(ErrorCode.BlackMarket_SaleableExperienceMaxLevelReached, "Saleable experience max level reached");
        }

        protected override void PreEdit(UserEditContext user, int input)
        {
            user.Resources.Substract(_price);
            // The returned state is kept for Undo, which hands it back to RemovePoints.
            _undoState = user.Experience.AddPoints(_experience, false);
        }

        protected override bool Undo(UserEditContext user, int input)
        {
            user.Resources.Add(_price);
            // Removes the same point count that PreEdit added, together with the state that
            // PreEdit saved.
            user.Experience.RemovePoints(_undoState, _experience);
            return false;
        }

        public class Output
        {
            [Json("Item1")]
            public double GoldMoney;

            [Json("Item2")]
            public long Experience;
        }
    }
}
