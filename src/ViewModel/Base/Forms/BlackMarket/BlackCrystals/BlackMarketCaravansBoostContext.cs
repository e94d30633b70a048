/*
 * View model for one caravan capacity boost offer. Set copies the boost type's black-crystal price
 * and boost value into bindable properties, and keeps the type and callback for buying. OnBuy
 * checks the price against black crystals and sends the purchase command with the boost's type id.
 * Only if that command succeeds does it run the callback supplied by the parent tab.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals
{
    public class BlackMarketCaravansBoostContext : SimpleContext, ISettableContext<BlackMarketCaravansBoostContext.State>
    {
        private CaravansCapacityBoostType _caravanBoostType;
        private Action _callback;

        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
        public readonly StringProperty BoostValue = new StringProperty();

        public void Set(State state)
        {
            _caravanBoostType = state.Type;
            ItemPrice.Set(Resources.FromBlackCrystals(state.Type.Price.BlackCrystals));
            BoostValue.Set(state.Type.BoostValue);
            _callback = state.Callback;
        }

        public void OnBuy()
        {
            // Returns without sending any command when the price check fails.
            if (!BlackMarketItemHelper.CheckPrice(ResourceTypeId.BlackCrystals, ItemPrice.Price))
                return;
            var buyCommand = new BuyCaravansCapacityBoostCmd(_caravanBoostType.TypeId);
            buyCommand
                .IfOk(c =>
                {
                    // The callback is skipped on any non-OK outcome, and also when no callback was
                    // given.
                    if (_callback != null)
                    {
                        _callback();
                    }
                })
                .Execute();
        }

        public class State
        {
            public CaravansCapacityBoostType Type;
            public Action Callback;
        }
    }
}
