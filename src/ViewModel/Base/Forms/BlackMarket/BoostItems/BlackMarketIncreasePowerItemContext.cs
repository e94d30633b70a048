/*
 * Shows a black-market item that grants a temporary attack or defense power effect, and handles
 * buying and activating it. Refresh sets the amount and calls SetParameters, which fills the name,
 * icon, power and duration and stores the effect type in _typeId. UseItem and BuyAndUseItem both
 * go through CheckAndExecute. It reads the user's active effect of that type and asks for
 * confirmation before replacing an effect of a different power. _typeId is only written by
 * SetParameters, so the check relies on a refresh having run with effect data present.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Effects.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BoostItems
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class BlackMarketIncreasePowerItemContext : BlackMarketItemBaseContext
    {
        #region Fields

        /// <summary>
        /// Effect type of the item, cached by SetParameters for the active-effect lookup in
        /// CheckAndExecute; it keeps its default value until then.
        /// </summary>
        private EffectTypeId _typeId;

        public readonly IntProperty IconIndex = new IntProperty();
        public readonly StringProperty Power = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        #endregion

        #region Init

        protected virtual void SetParameters(UserReadContext user)
        {
            // The raw item name is set first; only the two power-bonus effect types replace it
            // with a localized name, and other types keep it.
            Name.Set(BaseItem.Name);
            IconIndex.Set(BlackMarketItemHelper.GetIncreasePowerIconIndex((BlackMarketItemId)BaseItem.Id));
            var effectData = BaseItem.EffectData;
            // Without effect data the method stops here, leaving _typeId, Power and Time at their
            // previous values.
            if (effectData == null) return;
            _typeId = effectData.TypeId;
            switch (_typeId)
            {
                case EffectTypeId.UserAttackPowerBonus:
                    Name.SetLocalizedValue("forms-blackMarket-items-userAttackPowerBonus");
                    break;
                case EffectTypeId.UserDefensePowerBonus:
                    Name.SetLocalizedValue("forms-blackMarket-items-userDefensePowerBonus");
                    break;
            }
            // A missing power is shown as "0". A duration of 3600 seconds becomes a one-hour
            // TimeSpan before formatting.
            Power.Set((BaseItem.EffectData.Power ?? 0).ToString());
            Time.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(BaseItem.EffectData.TimeSeconds)));

        }

        private void CheckAndExecute(Action callback)
        {
            if (callback == null) return;
            EffectItem effectItem;
            // The read context is disposed right after the lookup, before any popup opens.
            using (var readUser = AppModel.ReadUser())
                effectItem = readUser.Effect.GetActiveEffect(_typeId, AppModel.UserId);
            // The callback runs at once when there is no active effect or its power equals the
            // item's. For example, an active power of 20 against an item power of 30 opens a
            // Yes/No alert, and the callback runs only on Yes.
            if (effectItem == null || effectItem.ActiveState == null
                || effectItem.ActiveState.Power == BaseItem.EffectData.Power)
                callback.Invoke();
            else
                AppViewModel.Alerts.Open(PopupType.AlertPopup,
                                         new AlertPopupContext.State
                                             {
                                                 Buttons = DialogResult.Yes | DialogResult.No,
                                                 IsCancellable = true,
                                                 Message =
                                                     Localizer.Instance.Localize(
                                                         "popup-resourcesConsumptionReduce-confirmation"),
                                                 OnDialogResult = result =>
                                                                      {
                                                                          if (
                                                                              result ==
                                                                              DialogResult.Yes)
                                                                              callback.Invoke();
                                                                      }
                                             });
            
        }

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            SetParameters(user);
        }

        #endregion
        
        #region Protected and Private methods

        protected override  void UseItem()
        {
            CheckAndExecute(ActivateItem);
           
        }

        protected override void BuyItem()
        {
            OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
        }

        protected override void BuyAndUseItem()
        {
            // The active-effect check comes before the purchase confirmation. Activation runs only
            // after the buy command, sent with the UI blocked, reports success.
            CheckAndExecute(() =>
                                OpenBuyingConfirmationPopup(
                                    () =>
                                        new BuyBlackMarketItemCmd(BaseItem.Id).BlockUi().IfOk(
                                            cmd => ActivateItem()).Execute()));
        }

        private void ExcecuteBuyCommand()
        {
            var cmd = new BuyBlackMarketItemCmd(BaseItem.Id);
            cmd.Execute();
        }

        private void ActivateItem()
        {
            var cmd = new ActivateEffectItemCmd(ItemId, AppModel.UserId);
            cmd.BlockUi().Execute();
        }

        #endregion
    }
}
