/*
 * Backs a Black Market resource-kit item. Refresh shows the count, name, amount and icon from
 * ResourcesData. Buying first checks the daily kit limit for the player's level tier. It then
 * opens the resource-pack popup, whose confirmation checks funds through MiniBankHelper and sends
 * the buy command. Using a kit warns with a Yes/No dialog when storage capacity would lose
 * resources; construction-point kits skip that check.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
    public class BlackMarketResourcesItemsContext : BlackMarketItemBaseContext
    {
        public readonly IntProperty ResourceId = new IntProperty();
        public readonly IntProperty ResourceIconId = new IntProperty();
        public readonly DoubleProperty ResourceValue = new DoubleProperty();
        public readonly StringProperty ResourceKitTitle = new StringProperty();

        protected virtual void SetParameters(UserReadContext user)
        {
            ResourceKitTitle.Set(BaseItem.Name);
            ResourceValue.Set(BaseItem.ResourcesData.Resources.GetAny());

            var resType = BlackMarketItemHelper.GetResourceTypeId(BaseItem.ResourcesData.Resources);
            ResourceIconId.Set(BlackMarketItemHelper.GetResourceItemIconId(resType, BaseItem));
        }

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            SetParameters(user);
        }

        /// <summary>
        /// Returns true when the limit is reached. Takes the first tier in list order whose
        /// UpperUserLevel is at or above the player's level, so the list order decides the tier;
        /// LINQ First throws InvalidOperationException when no tier matches. Example:
        /// MaxKitsBoughtPerDay 5 with 5 bought leaves 0 and returns true; with 3 bought, 2 remain
        /// and it returns false.
        /// </summary>
        private static bool CheckResoursPackDayLimit(UserReadContext user)
        {
            var limit = StaticData.Current.ResourcesKitsLimits.First(l => user.Experience.Level <= l.UpperUserLevel);
            var raminingDayKits = limit.MaxKitsBoughtPerDay - user.BlackMarket.BoughtResourceItemsCount;
            return raminingDayKits <= 0;
        }

        protected override void BuyItem()
        {
            var isDayLimitReached = false;
            // The user snapshot is released before any dialog or popup opens.
            using (var user = AppModel.ReadUser())
            {
                isDayLimitReached = CheckResoursPackDayLimit(user);
            }

            if (isDayLimitReached)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-blackMarket-items-boughtResourceItemsLimitWasReached"));
                return;
            }

            ExcecuteBuyCommand();
        }

        private void ExcecuteBuyCommand()
        {
            AppViewModel.Popups.Open(PopupType.ResourcePackBuyingPopup, PurchaseConfirmationContext.State.
                MakeResourcePackBuying(BaseItem, OnPurchaseConfirmed));
        }

        /// <summary>
        /// useItem comes from the popup's choice. The method stops when MiniBankHelper.CheckAndOpen
        /// returns false for the price. Kits with ConstructionPointsData are always bought with the
        /// use flag set. IfStarting marks this context dirty once the command starts, so it
        /// refreshes.
        /// </summary>
        private void OnPurchaseConfirmed(bool useItem)
        {
            if (!MiniBankHelper.CheckAndOpen(BaseItemPrice))
            {
                return;
            }

            var buyCommand = new BuyBlackMarketItemCmd(BaseItem.Id, useItem || BaseItem.ConstructionPointsData != null, 1);
            buyCommand.IfStarting(cmd => MarkAsDirty()).Execute();
        }

        /// <summary>
        /// Construction-point kits go straight to activation. Other kits first go through
        /// CheckStoreCapacity, and any positive lost amount asks the player before activating.
        /// </summary>
        protected override void UseItem()
        {
            if (BaseItem.ConstructionPointsData != null)
            {
                ExecuteUseCommand();
                return;
            }

            var lostResources = BlackMarketItemHelper.CheckStoreCapacity(BaseItem, true);

            if (lostResources.Res.GetAny() > 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-blackMarket-resource-loss", lostResources.Message, lostResources.BuildingName), DialogResult.Yes | DialogResult.No,
                    callback: dialogResult =>
                    {
                        // Any answer other than Yes drops the activation.
                        if (dialogResult == DialogResult.Yes)
                        {
                            ExecuteUseCommand();
                        }
                    });
            }
            else
            {
                ExecuteUseCommand();
            }
        }

        private void ExecuteUseCommand()
        {
            var useCmd = new ActivateBlackMarketItemCmd(ItemId);
            useCmd.Execute();
        }
    }
}
