/*
 * Buys extra favorite-user slots. The boost type chosen by id is found in static data, and the
 * user must afford it and be below the static slot limit. PreEdit then raises the count, capped at
 * that limit, and charges the price. The count before the change is kept so Undo can restore it
 * and refund. Edit and EditOnFullUserRefresh only raise the purchase notification.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using System;
    using System.Linq;
    using Assets.Model.Base.Common.Analytics;
    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Network.GameServer;
    using Json;
    using Void = Assets.Model.Base.Network.GameServer.Void;

    public class BuyExtraFavoriteUsersCmd : UserEditCmd<BuyExtraFavoriteUsersCmd.Input, Void>
    {
        /// <summary>
        /// Cached by Validate; PreEdit and Undo depend on it, so Validate has to run first.
        /// </summary>
        private ExtraFavoriteUsersBoostType _boostType;
        private int _extraFavoriteUsersCount;

        public BuyExtraFavoriteUsersCmd(ExtraFavoriteUsersBoostTypeId typeId)
        {
            EventCategory = EventCategory.Shop;
            Init("BlackMarket.BuyExtraFavoriteUsers", new Input{BoostId = typeId});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // SingleOrDefault throws if two static entries share the id instead of picking one; no
            // match gives null and the error below.
            _boostType = StaticData.Current.BlackMarketData.ExtraFavoriteUsersBoosts.SingleOrDefault(type => type.TypeId == input.BoostId);
            if (_boostType == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_InvalidExtraFavoriteUsersBoostId, "Invalid favorites boost id");
            if (!user.Resources.IsEnough(_boostType.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy offer");

            // A user already at the limit is refused, even though PreEdit would cap the result
            // anyway.
            if (user.KnownUsers.ExtraFavoriteUsersCount >= StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit)
                throw new ClientLogicException(ErrorCode.BlackMarket_MaximumExtraFavoriteUsersReached, "Maximum extra favorite users reached");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            _extraFavoriteUsersCount = user.KnownUsers.ExtraFavoriteUsersCount;
            // With 8 slots, a boost of 5 and a limit of 10, the count becomes 10, not 13.
            user.KnownUsers.ExtraFavoriteUsersCount = Math.Min(user.KnownUsers.ExtraFavoriteUsersCount + _boostType.BoostValue, StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit);
            user.Resources.Substract(_boostType.Price);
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
            // Restores the exact count saved in PreEdit rather than the count minus the boost, so
            // a capped purchase is reversed correctly.
            user.KnownUsers.ExtraFavoriteUsersCount = _extraFavoriteUsersCount;
            user.Resources.Add(_boostType.Price);

            return false;
        }

        private void Notify(UserEditContext user)
        {
            user.Notifications.BlackMarketExtraUsersBought();
        }

        public class Input
        {
            [Json("i")]
            public ExtraFavoriteUsersBoostTypeId BoostId;
        }
    }
}
