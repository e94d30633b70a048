/*
 * View model for one extra-favourite-users boost offer. Set stores the boost type and callback,
 * and shows the boost value, the black-crystal price and the global maximum of extra favourite
 * users from static data. OnBuy checks the price and sends the purchase for the boost's type id.
 * It calls the parent's callback only when the command reports success.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals
{
    public class ExtraFavouriteUsersItemContext : SimpleContext, ISettableContext<ExtraFavouriteUsersItemContext.State>
    {
        private ExtraFavoriteUsersBoostType _extraFavouriteUsersType;
        private Action _callback;

        public readonly IntProperty MaxExtraFavoriteUsersLimit = new IntProperty();
        public readonly IntProperty BoostValue = new IntProperty();
        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();

        public void Set(State state)
        {
            _extraFavouriteUsersType = state.BoostType;
            // The limit comes from static data, so every boost entry shows the same number.
            MaxExtraFavoriteUsersLimit.Set(StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit);
            ItemPrice.Set(Resources.FromBlackCrystals(_extraFavouriteUsersType.Price.BlackCrystals));
            _callback = state.Callback;
            BoostValue.Set(state.BoostType.BoostValue);
        }

        public void OnBuy()
        {
            if (!BlackMarketItemHelper.CheckPrice(ResourceTypeId.BlackCrystals, ItemPrice.Price))
                return;
            var buyCommand = new BuyExtraFavoriteUsersCmd(_extraFavouriteUsersType.TypeId);
            buyCommand
                .IfOk(c =>
                {
                    // A null callback is allowed; the purchase still completes, just without a
                    // follow-up.
                    if (_callback != null) 
                        _callback();
                })
                .Execute();
        }

        public class State
        {
            public ExtraFavoriteUsersBoostType BoostType;
            public Action Callback;
        }
    }
}
