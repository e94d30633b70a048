/*
 * Shows and acts on a black-market item that reduces resource consumption for a set duration.
 * Refresh fills in the count plus the title, value, duration and icon from the item's consumption
 * data. Use and buy-and-use first pass through CheckAndExecute, which asks for confirmation when a
 * different consumption boost is already active for the same resource. Plain buying skips that
 * check. Each command blocks the UI and marks the context dirty once it finishes.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Common;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
    public class BlackMarketConsumptionBoostItemContext : BlackMarketItemBaseContext
    {
        #region Properties

        public readonly IntProperty AccelerationIconId = new IntProperty();
        public readonly StringProperty AccelerationTitle = new StringProperty();
        public readonly StringProperty AccelerationValue = new StringProperty();
        public readonly StringProperty BoostTime = new StringProperty();

        #endregion

        #region Init/Subscribe

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);

            SetParameters(user);
        }

        protected virtual void SetParameters(UserReadContext user)
        {
            // Assumes the item has consumption data; every shown field is read from it.
            AccelerationTitle.Set(BlackMarketItemHelper.GetBoostTitle(BaseItem.ResourceConsumptionData.DurationSeconds));
            AccelerationValue.Set(BaseItem.ResourceConsumptionData.Resources.GetAny());
            BoostTime.Set(BlackMarketItemHelper.GetUsualPeriodString(TimeSpan.FromSeconds(BaseItem.ResourceConsumptionData.DurationSeconds)));

            AccelerationIconId.Set(BlackMarketItemHelper.GetConsumptionBoostIconId(BaseItem));
        }

        #endregion

        #region Buying and using

        protected override void BuyItem()
        {
            // Buying without using only adds the item, so it skips the active-boost check.
            OpenBuyingConfirmationPopup(() => ExcecuteBuyCommand());
            }

        protected override void UseItem()
        {
            CheckAndExecute(() =>
            {
                ExecuteUse();
            });
        }

        protected override void BuyAndUseItem()
        {
            CheckAndExecute(() =>
            {
                OpenBuyingConfirmationPopup(() =>
                {
                    ExecuteBuyAndUse();
                });
            });
        }

        private void CheckAndExecute(Action callback)
        {
            ResourceConsumptionBonusBoost bonusBoost;

            // The active boost is read inside the using block, so the decision below relies on a
            // snapshot taken before the user context is disposed.
            using (var user = AppModel.ReadUserOrUseCurrent())
                bonusBoost = user.ConstructionData.GetActiveConsumptionBonusBoost();
            if (bonusBoost != null)
            {
                // Matches the resource this item reduces against the type of the active boost. A
                // boost for a different resource never triggers a prompt.
                var isCorrectBoost =
                    BaseItem.ResourceConsumptionData.Resources.Money > 0 &&
                    bonusBoost.TypeId == BoostTypeId.ResourcesConsumptionMoney
                    ||
                    BaseItem.ResourceConsumptionData.Resources.Titanite > 0 &&
                    bonusBoost.TypeId == BoostTypeId.ResourcesConsumptionTitanite
                    ||
                    BaseItem.ResourceConsumptionData.Resources.Uranium > 0 &&
                    bonusBoost.TypeId == BoostTypeId.ResourcesConsumptionUranium;

                // The values count as different when they differ by more than 0.001. For example,
                // an active boost of 30 and an item value of 50 differ by 20, so the user is asked
                // before continuing.
                var lessIsActiveConsumptionBoost = isCorrectBoost && Math.Abs(bonusBoost.BoostPercentage -
                    BaseItem.ResourceConsumptionData.Resources.GetAny()) > 0.001;

                if (lessIsActiveConsumptionBoost)
                {
                    // Closes the prolongation popup so that the confirmation alert opens on its
                    // own.
                    AppViewModel.Popups.Close(PopupType.EffectProlongationPopup);

                    AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
                    {
                        Buttons = DialogResult.Yes | DialogResult.No,
                        IsCancellable = true,
                        Message = Localizer.Instance.Localize("popup-resourcesConsumptionReduce-confirmation"),
                        OnDialogResult = result =>
                        {
                            // Only Yes runs the action; No or cancelling drops it silently.
                            if (result == DialogResult.Yes)
                                callback();
                        }
                    });
                }
                else
                    callback();
            }
            else
                callback();
        }

        /// <summary>
        /// Differs from ExecuteBuyAndUse only in passing false instead of true as the second
        /// command argument.
        /// </summary>
        private void ExcecuteBuyCommand()
        {
            new BuyBlackMarketItemCmd(BaseItem.Id, false, 1)

                .BlockUi()
                
                .IfFinished(cmd => MarkAsDirty())
                
                .Execute();
        }

        private void ExecuteBuyAndUse()
        {
            new BuyBlackMarketItemCmd(BaseItem.Id, true, 1)

                .BlockUi()
                
                .IfFinished(cmd => MarkAsDirty())
                
                .Execute();
        }
        /// <summary>
        /// Activates the stored item by its item id, not by its type id.
        /// </summary>
        private void ExecuteUse()
        {
            new ActivateBlackMarketItemCmd(ItemId)

                .BlockUi()
                
                .IfFinished(cmd => MarkAsDirty())
                
                .Execute();
        }

        #endregion
    }
}
