/*
 * Shows a black-market auto-hide item with its effect duration and icon, and handles buying and
 * activating it. Buying and buy-and-use pass through the same guard. It stops when
 * BlackMarketItemHelper.CheckIfActive() is true, and otherwise opens the buy confirmation only
 * when CheckIfHasItem() is false. Buy-and-use chains into UseItem after a successful purchase, so
 * the active check runs again before activation.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Effects.Commands;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ForArmy
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class BlackMarketAutoHideItemContext : BlackMarketItemBaseContext 
    {
         #region Fields
        
        public readonly IntProperty AutoHideIconId = new IntProperty();
        public readonly StringProperty TimeValue = new StringProperty();

        #endregion
        
        #region Init
        
        #endregion

        #region Public methods

        #endregion

        #region Protected and Private methods

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            SetParameters(user);
        }

        protected virtual void SetParameters(UserReadContext user)
        {
            // TimeSeconds is turned into a TimeSpan (for example, 7200 seconds becomes two hours)
            // and formatted by the helper.
            TimeValue.Set(BlackMarketItemHelper.GetUsualPeriodString(TimeSpan.FromSeconds(BaseItem.EffectData.TimeSeconds)));
            AutoHideIconId.Set(BlackMarketItemHelper.GetAutoHideIconId(BaseItem));
        }

        protected override void UseItem()
        {
            // Activation does nothing while CheckIfActive() is true. Otherwise any open
            // prolongation popup is closed first, and MarkAsDirty runs when the command finishes.
            if (BlackMarketItemHelper.CheckIfActive()) return;
            AppViewModel.Popups.Close(PopupType.EffectProlongationPopup);
            ActivateEffectItemCmd cmd = new ActivateEffectItemCmd(ItemId, AppModel.UserId);
            cmd.BlockUi().IfFinished(x => MarkAsDirty()).Execute();
        }

        protected override void BuyItem()
        {
            CheckAndOpenConfirmationPopup(ExcecuteBuyCommand);
        }

        protected override void BuyAndUseItem()
        {
            CheckAndOpenConfirmationPopup(ExecuteBuyAndUse);
        }

        private void CheckAndOpenConfirmationPopup(Action callBack)
        {
            if (BlackMarketItemHelper.CheckIfActive()) return;
            // When CheckIfHasItem() is true, no popup opens and the callback is never called.
            if (!BlackMarketItemHelper.CheckIfHasItem())
            {
                OpenBuyingConfirmationPopup(callBack);
            }
        }

        private void ExcecuteBuyCommand()
        {
            var cmd = new BuyBlackMarketItemCmd(BaseItem.Id);
            cmd.BlockUi().IfFinished(x => MarkAsDirty()).Execute();
        }

        private void ExecuteBuyAndUse()
        {
            var cmd = new BuyBlackMarketItemCmd(BaseItem.Id);
            cmd.BlockUi().IfFinished(x => MarkAsDirty()).IfOk(UseItem).Execute();
        }

        #endregion
    }
}
