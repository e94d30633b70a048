/*
 * Backs a Black Market resource-boost item. Refresh shows the owned count, then fills the boost
 * title, value, duration and icon from the item's ResourcesBoostData. Buying opens the base
 * class's confirmation popup and sends a buy command. Buy-and-use and plain use first run
 * CanUseItem, which asks the user model whether each boost type the item touches can be activated
 * now, and shows an error box when any cannot. Each command here is wrapped with BlockUi before
 * Execute.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
    public class BlackMarketResourceBoostContext : BlackMarketItemBaseContext
    {
        public readonly IntProperty AccelerationIconId = new IntProperty();
        public readonly StringProperty AccelerationTitle = new StringProperty();
        public readonly StringProperty AccelerationValue = new StringProperty();

        public readonly StringProperty ActiveBoostText = new StringProperty();
        public readonly StringProperty BoostTime = new StringProperty();

        /// <summary>
        /// Sets the count first, then the boost fields; user is only passed through to
        /// SetParameters.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            SetParameters(user);
        }

        protected virtual void SetParameters(UserReadContext user)
        {
            // resType comes from which resources the boost contains, and only the icon lookup uses
            // it.
            var resType = BlackMarketItemHelper.GetResourceBoostTypeId(BaseItem.ResourcesBoostData.Resources);

            AccelerationTitle.Set(BlackMarketItemHelper.GetBoostTitle(BaseItem.ResourcesBoostData.DurationSeconds));
            AccelerationValue.Set(BlackMarketItemHelper.GetResourceBoostTitle(BaseItem));
            // DurationSeconds becomes a TimeSpan so the helper can format it; for example, 3600
            // becomes a one-hour period.
            BoostTime.Set(BlackMarketItemHelper.GetUsualPeriodString(TimeSpan.FromSeconds(BaseItem.ResourcesBoostData.DurationSeconds)));
            AccelerationIconId.Set(BlackMarketItemHelper.GetResourceAccelerationIconId(resType, BaseItem));
        }


        protected override void BuyItem()
        {
            OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
        }

        protected override void BuyAndUseItem()
        {
            // The check runs before the popup, so a boost the model rejects never reaches the
            // purchase step.
            if (!CanUseItem())
            {
                return;
            }

            OpenBuyingConfirmationPopup(ExcecuteBuyAndUserCommand);
        }

        protected override void UseItem()
        {
            if (!CanUseItem())
            {
                return;
            }

            ExecuteUse();
        }

        /// <summary>
        /// Joins the per-type results with &amp;=, so one rejected boost type blocks use. An item
        /// with no positive resource yields no types and passes. For example, a uranium and money
        /// boost needs both ValidateBoostActivation calls to return true.
        /// </summary>
        private bool CanUseItem()
        {
            var isCanBoost = true;
            var totalBoostTime = (int)BaseItem.ResourcesBoostData.Resources.GetAny();
            var durationTime = TimeSpan.FromSeconds(BaseItem.ResourcesBoostData.DurationSeconds);

            // The read context is disposed at the end of this block, before the error dialog can
            // open.
            using (var user = AppModel.ReadUser())
            {
                var boostTypes = GetBoostTypeIds();
                foreach (var type in boostTypes)
                {
                    isCanBoost &= user.ConstructionData.ValidateBoostActivation(user.Normalization.Time, type, totalBoostTime, durationTime);
                }
            }

            if (!isCanBoost)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("items-blackMarketResourceBoostContext-boostError"));
            }

            return isCanBoost;
        }

        /// <summary>
        /// A lazy iterator that yields one boost type for each positive resource, in the fixed
        /// order titanite, uranium, money. For example, titanite 0, uranium 10 and money 5 yield
        /// ResourcesUranium, then ResourcesMoney.
        /// </summary>
        private IEnumerable<BoostTypeId> GetBoostTypeIds()
        {
            var res = BaseItem.ResourcesBoostData.Resources;

            if (res.Titanite > 0)
            {
                yield return BoostTypeId.ResourcesTitanite;
            }

            if (res.Uranium > 0)
            {
                yield return BoostTypeId.ResourcesUranium;
            }

            if (res.Money > 0)
            {
                yield return BoostTypeId.ResourcesMoney;
            }
        }

        private void ExecuteUse()
        {
            // Activates the owned item by ItemId, while the buy commands use BaseItem.Id.
            var updateBoosterCmd = new ActivateBlackMarketItemCmd(ItemId);
            updateBoosterCmd.BlockUi().Execute();
        }

        private void ExcecuteBuyCommand()
        {
            // The false flag buys without activating; the quantity is 1.
            var buyBoosterCmd = new BuyBlackMarketItemCmd(BaseItem.Id, false, 1);
            buyBoosterCmd.BlockUi().Execute();
        }

        private void ExcecuteBuyAndUserCommand()
        {
            // The same purchase with the activation flag set to true, so one command buys and uses
            // the item.
            var buyBlackMarketItemCmd = new BuyBlackMarketItemCmd(BaseItem.Id, true, 1);
            buyBlackMarketItemCmd.BlockUi().Execute();
        }
    }
}
