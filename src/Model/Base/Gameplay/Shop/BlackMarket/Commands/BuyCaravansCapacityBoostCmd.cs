/*
 * Buys a black-market boost to caravan capacity. The boost type chosen by id is looked up in
 * static data and checked against the user's resources and the capacity cap; it is then paid for
 * and applied to the user's construction data. Validate must run before PreEdit and Undo, because
 * it caches the boost type that both of them read. PreEdit records the old percentage so Undo can
 * restore it and refund the price. Edit and EditOnFullUserRefresh only raise the purchase
 * notification.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using Assets.Model.Base.Common.Analytics;
    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Network.GameServer;
    using Json;
    using System;
    using System.Linq;
    using Void = Assets.Model.Base.Network.GameServer.Void;

    public class BuyCaravansCapacityBoostCmd : UserEditCmd<BuyCaravansCapacityBoostCmd.Input, Void>
    {
        /// <summary>
        /// Set by Validate from the static boost list; PreEdit and Undo use its Price and
        /// BoostValue.
        /// </summary>
        private CaravansCapacityBoostType _boostType;
        /// <summary>
        /// Percentage before the purchase, possibly null, written back unchanged by Undo.
        /// </summary>
        private int? _caravanCapacityPercent;

        public BuyCaravansCapacityBoostCmd(CaravansCapacityBoostTypeId typeId)
        {
            EventCategory = EventCategory.Shop;
            Init("BlackMarket.BuyCaravansCapacity", new Input{CaravansBoostId = typeId});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _boostType = StaticData.Current.BlackMarketData.CaravansCapacityBoosts.FirstOrDefault(b => b.TypeId == input.CaravansBoostId);
            if (_boostType == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_InvalidCaravansCapacityBoostId, "Invalid caravans boost id");

            if (!user.Resources.IsEnough(_boostType.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy offer");

            int? capacityBoost = user.ConstructionData.CaravanCapacityPercentBoost;
            // A null boost counts as no boost yet, so only a value at or above the static maximum
            // blocks the purchase.
            if (capacityBoost != null && capacityBoost >= StaticData.Current.KnownUsersData.MaxCaravansCapacityBoost)
                throw new ClientLogicException(ErrorCode.BlackMarket_CaravansCapacityBoostLimitReached, "Maximum boost reached");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(_boostType.Price);

            _caravanCapacityPercent = user.ConstructionData.CaravanCapacityPercentBoost;
            // The sum is null when no boost exists yet, so ?? falls back to the boost value alone,
            // and the result is then capped. For example, 20 plus 15 with a maximum of 30 gives
            // 30, and null plus 15 gives 15.
            user.ConstructionData.CaravanCapacityPercentBoost = Math.Min(
                user.ConstructionData.CaravanCapacityPercentBoost + _boostType.BoostValue ?? _boostType.BoostValue,
                StaticData.Current.KnownUsersData.MaxCaravansCapacityBoost);

            // Acceleration is recomputed at the normalized time after the percentage changes; Undo
            // does the same after restoring it.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
        }

        protected override void Edit(UserEditContext user, Input input, Void output)
        {
            Notify(user);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
        {
            Notify(user);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(_boostType.Price);
            user.ConstructionData.CaravanCapacityPercentBoost = _caravanCapacityPercent;
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);

            return false;
        }
        
        private void Notify(UserEditContext user)
        {
            user.Notifications.BlackMarketCaravanBoostBought();
        }

        public class Input
        {
            [Json("i")] // TypeId
            public CaravansCapacityBoostTypeId CaravansBoostId;
        }
    }
}
