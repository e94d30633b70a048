/*
 * View model for the additional-robbery item, built on the shared black-market item context.
 * Refresh shows the name and held amount, plus a buy label that reads as buy-and-use when the item
 * has VIP activator data. It shows the storage-use button only while at least one item is held.
 * Buying goes through a confirmation popup before the purchase command runs. Using first validates
 * the user, then shows how many extra locations are available before activating the item.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketAdditionalRobberyItemContext : BlackMarketItemBaseContext
    {
        public readonly StringProperty BuyButtonText = new StringProperty();

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            Name.Set(BaseItem.Name);
            BuyButtonText.SetLocalizedValue(BaseItem.VipActivatorData != null ? "forms-blackMarket-items-buttonBuyAndUse" : "forms-blackMarket-items-buttonBuy");
            StorageUseButtonVisibility.Set(Count > 0);
            if (BaseItem.ConstructionWorkersData != null)
            {
                StorageUseButtonVisibility.Set(Count > 0);                
            }
        }

        protected override void BuyItem()
        {
            // The purchase command runs only from the confirmation popup's callback.
            OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
        }

        private void ExcecuteBuyCommand()
        {
            var buyCommand = new BuyBlackMarketItemCmd(BaseItem.Id, false, 1);
            buyCommand
                .IfStarting(cmd => MarkAsDirty())
                .Execute();
        }

        private void ActivateItem()
        {
            var command = new ActivateBlackMarketItemCmd(ItemId);
            command
                .IfOk(cmd => MarkAsDirty())
                .Execute();
        }

        protected override void UseItem()
        {
            int availableLocationsCount;
            // The location count is copied out so the popup message can use it after the user read
            // is disposed.
            using (var user = AppModel.ReadUser())
            {
                if (!BlackMarketItemHelper.ValidateAdditionalRobberyItemUsage(user))
                {
                    // Nothing opens when validation fails.
                    return;
                }
                availableLocationsCount = BlackMarketItemHelper.GetAvailableAdditionalLocationsAmount(user);
            }
            AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContext.State
            {
                Buttons = DialogResult.Ok | DialogResult.Cancel,
                FirstButtonText = Localizer.Instance.Localize("forms-blackMarket-items-buttonUse"),
                SecondButtonText = Localizer.Instance.Localize("global-app_cancel"),
                IsCancellable = false,
                Message = Localizer.Instance.Localize("forms-blackMarket-additionalRoberyItem-availableAmountInfo", availableLocationsCount),
                OnDialogResult = result =>
                {
                    // Cancel or any other result leaves the item unused.
                    if (result != DialogResult.Ok)
                        return;
                    ActivateItem();
                }
            });
        }
    }
}
