/*
 * Offers to buy more inventory storage slots. Refresh shows the price of the locked slots and a
 * slot count taken from the app's inventory feature settings. OnBuy closes this popup and opens a
 * purchase confirmation with that price, handing it a callback that runs the buy command.
 */
namespace Assets.ViewModel.Nords.Popups
{
    using Assets.Model.Base;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Inventory.Commands;
    using Assets.ViewModel.Base;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Navigation;
    using Assets.ViewModel.Base.Controls;
    using Assets.ViewModel.Base.Popups;

    public class InventorySlotsUnlockPopupContext : PopupContextRefreshable
    {
        public readonly ResourcesContext Price = new ResourcesContext();
        public readonly StringProperty UnlockText = new StringProperty();
        public readonly StringProperty UnlockQuantity = new StringProperty();

        protected override void Refresh(UserReadContext user)
        {
            var slotCount = AppModel.Settings.Features.Inventory.PurchaseStorageSlotCount;
            this.Price.Set(user.Inventory.GetLockedSlotsPrice(), string.Empty);
            this.UnlockText.Set(Localizer.Instance.Localize("forms-formHero_openSlotsDescription"));
            // The slot count is passed as a format argument to the localized text.
            this.UnlockQuantity.Set(Localizer.Instance.Localize("popups-inventorySlotsUnlockPopup-slots", slotCount));
        }

        public void OnClose()
        {
            this.Close(false);
        }

        public void OnBuy()
        {
            // Closes first, so only the confirmation popup remains open.
            this.OnClose();

            var cmd = new BuyInventoryStorageSlotsCmd();
            // Execute is taken as a delegate, not called here. When it is invoked, the waiting
            // view blocks user input while the command starts and unblocks it when the command
            // finishes.
            System.Action action = cmd.IfStarting(x => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                            .IfFinished(x => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)).Execute;
            // Price.Resources is the price set by the last Refresh.
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(this.Price.Resources, action));
        }
    }
}
